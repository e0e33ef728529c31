using System;
using System.Collections.Generic;
using Interfaces.CashValidator.Objects;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// Bills being paid out, floated or emptied.
    /// </summary>
    public class DispensingBillEventArgs : EventArgs
    {
        public DispensingBillEventArgs(List<BillInfo> bills)
        {
            Bills = bills;
        }

        public List<BillInfo> Bills { get; }
    }
}
