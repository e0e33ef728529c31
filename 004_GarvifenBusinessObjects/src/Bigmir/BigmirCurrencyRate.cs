using System;

namespace Garvifen.BusinessObjects.Bigmir
{
    /// <summary>
    /// A currency rate shown on the idle screen.
    /// </summary>
    public class BigmirCurrencyRate
    {
        public DateTime Date { get; set; }

        public int CurrencyId { get; set; }

        public string CurrencyName { get; set; }

        /// <summary>
        /// Rates are decimal so the shown digits are kept exactly.
        /// </summary>
        public decimal CashBuy { get; set; }

        public decimal CashBuyDynamic { get; set; }

        public decimal CashSale { get; set; }

        public decimal CashSaleDynamic { get; set; }

        public decimal Nbu { get; set; }

        public decimal NbuDynamic { get; set; }
    }
}
