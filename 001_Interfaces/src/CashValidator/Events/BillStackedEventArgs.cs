using System;
using Garvifen.BusinessObjects;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// A bill (or coin) has been put into the cassette.
    /// </summary>
    public class BillStackedEventArgs : EventArgs
    {
        public BillStackedEventArgs(decimal denomination, ValidatorCurrency validatorCurrency, BillType billType, bool fake)
        {
            Denomination = denomination;
            ValidatorCurrency = validatorCurrency;
            BillType = billType;
            Fake = fake;
        }

        public decimal Denomination { get; }

        public ValidatorCurrency ValidatorCurrency { get; }

        public BillType BillType { get; }

        public bool Fake { get; }

        /// <summary>
        /// Turnover reported for the stacked bill; empty unless a sender sets it.
        /// </summary>
        public decimal? TrTurnover { get; set; }
    }
}
