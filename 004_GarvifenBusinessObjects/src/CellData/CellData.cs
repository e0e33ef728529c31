namespace Garvifen.BusinessObjects.CellData
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Объект, содержащий в себе информацию о том, что вытащить из интернетика.
    /// </summary>
    [DataContract(Name = "CellData", Namespace = "")]
    public class CellData
    {
        /// <summary>
        /// Номер телефона.
        /// </summary>
        [DataMember]
        private string _data;

        /// <summary>
        /// Номер телефона.
        /// </summary>
        public string Data
        {
            // The DataMember attribute is on the _data field, so serialization reads and writes
            // the field directly, bypassing this property.
            get { return this._data; }
            set { this._data = value; }
        }
    }
}
