using System;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// A bill is jammed in the validator or in the cassette.
    /// </summary>
    public class BillJammedEventArgs : EventArgs
    {
        public BillJammedEventArgs(bool inValidator, bool inCassette)
        {
            InValidator = inValidator;
            InCassette = inCassette;
        }

        public bool InValidator { get; }

        public bool InCassette { get; }
    }
}
