using System;
using Garvifen.BusinessObjects.Payments;

namespace Interfaces.PaymentReceiver
{
    /// <summary>
    /// A payment started or a bill accepted, with the sums and commission of the current payment.
    /// </summary>
    public class PaymentEventArgs : EventArgs
    {
        public PaymentEventArgs(PaymentInfo paymentInfo)
        {
            PaymentInfo = paymentInfo;
        }

        public PaymentInfo PaymentInfo { get; }
    }
}
