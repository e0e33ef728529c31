using System;

namespace Interfaces
{
    /// <summary>
    /// Plain holder: nothing here checks Number, ValidTill or Balance.
    /// </summary>
    public class CardData
    {
        public string Number { get; set; }
        public DateTime ValidTill { get; set; }

        public decimal Balance { get; set; }
        public string Issuer { get; set; }
        public bool IsToken { get; set; }
        public string TokenRequestor { get; set; }
    }
}
