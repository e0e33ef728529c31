/*
 * Carries the outcome of a POS validation call: a success flag, an error text and a separate
 * display message.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "OutPosValidateArgs", Namespace = "")]
    public class OutPosValidateArgs
    {
        /// <summary>
        /// With EmitDefaultValue false, a false Result and null strings are dropped from data
        /// contract output. On reading, missing members keep their defaults, so false still
        /// round-trips.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool Result { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Error { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ErrorDislplayMessage { get; set; }

        public OutPosValidateArgs()
        {
        }

        public OutPosValidateArgs(bool result, string error = null, string errorDislplayMessage = null)
        {
            this.Result = result;
            this.Error = error;
            this.ErrorDislplayMessage = errorDislplayMessage;
        }

    }
}
