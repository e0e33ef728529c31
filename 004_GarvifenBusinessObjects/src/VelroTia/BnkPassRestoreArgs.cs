/*
 * Password restore request that carries only the login.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkPassRestoreArgs", Namespace = "")]
    public class BnkPassRestoreArgs
    {
        public BnkPassRestoreArgs() { }

        /// <summary>
        /// The parameterless constructor serves serializers; this one fills the login.
        /// </summary>
        public BnkPassRestoreArgs(string login)
        {
            Login = login;
        }
        
        /// <summary>
        /// Логин.
        /// </summary>
        [DataMember]
        public string Login { get; set; }
    }
}
