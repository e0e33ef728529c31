using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// A paid-out note is held in the bezel for the customer to take.
    /// </summary>
    public class NoteHeldInBezelEventArgs : EventArgs
    {
        public NoteHeldInBezelEventArgs(ulong denomination, ValidatorCurrency validatorCurrency)
        {
            Denomination = denomination;
            ValidatorCurrency = validatorCurrency;
        }

        public ulong Denomination { get; }

        public ValidatorCurrency ValidatorCurrency { get; }
    }
}
