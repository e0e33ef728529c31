/*
 * Registration confirmation with the login and the SMS password; either member is left out of the
 * serialized output while null.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkRegisterConfirmArgs", Namespace = "")]
    public class BnkRegisterConfirmArgs
    {
        /// <summary>
        /// Логин.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Login { get; set; }

        /// <summary>
        /// СМС Пароль.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string SmsPassword { get; set; }
    }
}
