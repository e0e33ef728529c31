/*
 * Registration request with login, email and password; none of the three is session-bound, and
 * null members are still emitted since EmitDefaultValue keeps its default.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkRegisterArgs", Namespace = "")]
    public class BnkRegisterArgs
    {

        [DataMember]
        public string Login { get; set; }

        /// <summary>
        /// Адрес электронной почты.
        /// </summary>
        [DataMember]
        public string EMail { get; set; }

        /// <summary>
        /// Пароль.
        /// </summary>
        [DataMember]
        public string Password { get; set; }
    }
}
