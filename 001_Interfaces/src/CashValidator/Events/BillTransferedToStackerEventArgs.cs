using System;
using Garvifen.BusinessObjects;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// A bill has been moved from the payout store to the stacker.
    /// </summary>
    public class BillTransferedToStackerEventArgs : EventArgs
    {
        public BillTransferedToStackerEventArgs(decimal denomination, ValidatorCurrency validatorCurrency, BillType billType)
        {
            Denomination = denomination;
            ValidatorCurrency = validatorCurrency;
            BillType = billType;
        }

        public decimal Denomination { get; }

        public ValidatorCurrency ValidatorCurrency { get; }

        public BillType BillType { get; }
    }
}
