/*
 * Login request contract carrying credentials, client IP address and kiosk id.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkAuthArgs", Namespace = "")]
    public class BnkAuthArgs
    {
        public BnkAuthArgs() {}

        /// <summary>
        /// Sets all four members; the empty constructor leaves strings null and KioskId zero.
        /// </summary>
        public BnkAuthArgs(string login, string password, string ipAddress, int kioskId)
        {
            Login = login;
            Password = password;
            IpAddress = ipAddress;
            KioskId = kioskId;
        }

        
        [DataMember]
        public string Login { get; set; }

        
        [DataMember]
        public string Password { get; set; }

        
        [DataMember]
        public string IpAddress { get; set; }

        
        /// <summary>
        /// Always emitted, so zero is sent when unset.
        /// </summary>
        [DataMember]
        public int KioskId { get; set; }
    }
}
