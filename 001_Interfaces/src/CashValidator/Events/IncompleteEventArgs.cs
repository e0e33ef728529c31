using System;
using System.Collections.Generic;
using Interfaces.CashValidator.Objects;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// A payout or float that ended before the requested value was reached.
    /// </summary>
    public class IncompleteEventArgs : EventArgs
    {
        public List<IncompletePayout> Incompletes { get; set; }
    }
}
