using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// A bill is held in escrow, waiting to be stacked or returned.
    /// </summary>
    public class EscrowBillEventArgs : EventArgs
    {
        public EscrowBillEventArgs(ulong denomination, ValidatorCurrency validatorCurrency)
        {
            Denomination = denomination;
            ValidatorCurrency = validatorCurrency;
        }

        public ulong Denomination { get; }

        public ValidatorCurrency ValidatorCurrency { get; }
    }
}
