/*
 * Read-only event data for a payout error: a denomination and the PaidInBills dictionary, kept by
 * reference as passed, so later changes by the caller show through.
 */
using System;
using System.Collections.Generic;

namespace Interfaces.PaymentReceiver.Event
{
    public class ErrorPayoutEventArgs : EventArgs
    {
        public int Denomination { get; private set; }
        public Dictionary<int, int> PaidInBills { get; private set; }

        public ErrorPayoutEventArgs(int denomination, Dictionary<int, int> paidInBills)
        {
            Denomination = denomination;
            PaidInBills = paidInBills;
        }
    }
}
