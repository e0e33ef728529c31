using System;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// The validator is busy for the given time.
    /// </summary>
    public class BusyEventArgs : EventArgs
    {
        public BusyEventArgs(ulong milliSec)
        {
            MilliSec = milliSec;
        }

        public ulong MilliSec { get; }
    }
}
