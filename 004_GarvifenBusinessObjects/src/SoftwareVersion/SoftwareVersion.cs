namespace Garvifen.BusinessObjects.SoftwareVersion
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Объект, содержащий в себе требуемую версию ПО.
    /// </summary>
    [DataContract(Name = "SoftwareVersion", Namespace = "")]
    public class SoftwareVersion
    {
        /// <summary>
        /// Текущая версия ПО
        /// </summary>
        [DataMember] private string _version;

        /// <summary>
        /// Текущая версия ПО
        /// </summary>
        public string Version
        {
            // The DataMember attribute is on the _version field, so serialization reads and writes
            // the field directly, bypassing this property.
            get { return this._version; }
            set { this._version = value; }
        }
    }
}
