/*
 * Holds the client data filled in at authorization and serializes it through data-contract
 * attributes placed on the private fields, so the wire member names come from those field
 * identifiers as written and the public properties only pass values through. Login, password hash
 * and client code are always written; the other members are dropped when null.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.BncObjects
{
    /// <summary>
    /// Данные клиента заполняемые при авторизации.
    /// </summary>
    [DataContract(Name = "BncUser", Namespace = "")]
    public class BncUser
    {
        /// <summary>
        /// Copies every argument into its field unchanged; the class has no parameterless
        /// constructor, so code that builds it directly must supply all eight values.
        /// </summary>
        public BncUser(int clientCod, string clientName, string сlientMFO, string сlientOKPO, string sessionCod, string clientFIO, string login, string passwordMD5)
        {
            this.clientCod = clientCod;
            this.clientName = clientName;
            this.сlientMFO = сlientMFO;
            this.сlientOKPO = сlientOKPO;
            this.sessionCod = sessionCod;
            this.clientFIO = clientFIO;
            this.login = login;
            this.passwordMD5 = passwordMD5;
        }

        [DataMember]
        private string login;

        [DataMember]
        private string passwordMD5;

        /// <summary>
        /// Always emitted, so a zero code still appears in serialized output.
        /// </summary>
        [DataMember]
        private int clientCod;

        [DataMember(EmitDefaultValue = false)]
        private string clientName;

        /// <summary>
        /// This field and the next begin with a non-Latin letter that looks like c; their
        /// serialized names follow that spelling, and the constructor parameters use the same
        /// spelling.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string сlientMFO;

        [DataMember(EmitDefaultValue = false)]
        private string сlientOKPO;

        [DataMember(EmitDefaultValue = false)]
        private string sessionCod;

        [DataMember(EmitDefaultValue = false)]
        private string clientFIO;

        /// <summary>
        /// User identifier.
        /// </summary>
        public int ClientCod
        {
            get { return clientCod; }
            set { clientCod = value; }
        }

        public string ClientName
        {
            get { return clientName; }
            set { clientName = value; }
        }

        public string ClientMFO
        {
            get { return сlientMFO; }
            set { сlientMFO = value; }
        }

        public string ClientOKPO
        {
            get { return сlientOKPO; }
            set { сlientOKPO = value; }
        }

        /// <summary>
        /// Server session id.
        /// </summary>
        public string SessionCod
        {
            get { return sessionCod; }
            set { sessionCod = value; }
        }

        /// <summary>
        /// User name.
        /// </summary>
        public string ClientFIO
        {
            get { return clientFIO; }
            set { clientFIO = value; }
        }

        /// <summary>
        /// API user login.
        /// </summary>
        public string Login
        {
            get { return login; }
            set { login = value; }
        }

        /// <summary>
        /// API user password md5 hash.
        /// </summary>
        public string PasswordMD5
        {
            get { return passwordMD5; }
            set { passwordMD5 = value; }
        }
    }
}
