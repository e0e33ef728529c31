/*
 * Event data holding only a settable int Denomination, 0 by default.
 */
using System;

namespace Interfaces.PaymentReceiver.Event
{
    public class NominalEventArgs:EventArgs
    {
        public int Denomination { get; set; }
    }
}
