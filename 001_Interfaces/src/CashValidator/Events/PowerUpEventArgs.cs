using System;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// Power-up of the validator, with or without a bill left in it.
    /// </summary>
    public class PowerUpEventArgs : EventArgs
    {
        public PowerUpEventArgs(bool billInValidator, bool billInStacker)
        {
            BillInValidator = billInValidator;
            BillInStacker = billInStacker;
        }

        public bool BillInValidator { get; }

        public bool BillInStacker { get; }
    }
}
