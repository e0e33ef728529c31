using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// The validator was blocked on State, or unblocked when State is null.
    /// </summary>
    public class VlaidatorBlockedEventArgs : EventArgs
    {
        public VlaidatorBlockedEventArgs(ValidatorState? state)
        {
            State = state;
        }

        public ValidatorState? State { get; }
    }
}
