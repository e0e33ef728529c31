using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Валюта.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Currency", Namespace = "")]
    public class Currency
    {
        [DataMember]
        public int CurrencyID { get; set; }

        [DataMember]
        public string CurrencyName { get; set; }

        [DataMember]
        public string CurrencyShortName { get; set; }

        /// <summary>
        /// Shows only the short name, and returns null when it is unset.
        /// </summary>
        public override string ToString()
        {
            return CurrencyShortName;
        }
    }
}
