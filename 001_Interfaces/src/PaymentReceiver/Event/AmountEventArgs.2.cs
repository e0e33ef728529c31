/*
 * Event data with an int Amount and an NcpPrint flag; the two-argument constructor sets both, and
 * the empty one leaves false and 0.
 */
using System;

namespace Interfaces.PaymentReceiver.Event
{
    public class AmountEventArgs : EventArgs
    {
        public bool NcpPrint { get; set; }
        public int Amount { get; set; }

        public AmountEventArgs()
        {
        }

        public AmountEventArgs(bool require, int amount)
        {
            NcpPrint = require;
            Amount = amount;
        }
    }
}
