/*
 * Event data set by the constructor and read-only from outside: an unsigned Amount, which cannot
 * be negative, and an int Denomination.
 */
using System;

namespace Interfaces.PaymentReceiver.Event
{
    public class PayoutAmountEventArgs : EventArgs
    {
        public uint Amount { get; private set; }

        public int Denomination { get; private set; }

        public PayoutAmountEventArgs(uint amount, int denomination)
        {
            Amount = amount;
            Denomination = denomination;
        }
    }
}
