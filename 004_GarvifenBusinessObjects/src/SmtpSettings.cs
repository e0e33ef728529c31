/*
 * Holds SMTP connection settings for DataContract serialization; a null Host, Username or Password
 * is left out of the output.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "SmtpSettings", Namespace = "")]
    public class SmtpSettings
    {
        [DataMember(EmitDefaultValue = false)]
        public string Host { get; set; }

        /// <summary>
        /// Port and Ssl are always written, even as 0 or false.
        /// </summary>
        [DataMember]
        public int Port { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Username { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Password { get; set; }

        [DataMember]
        public bool Ssl { get; set; }
    }
}
