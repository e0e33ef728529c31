using System;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Sends the terminal's payments to the server. When payments cannot be delivered for too
    /// long it stops the receiving of payments, and allows it again once they go through.
    /// </summary>
    public interface IPaymentsSender
    {
        event EventHandler DisableReceivePayments;

        event EventHandler EnableReceivePayments;

        bool ReceivePaymentsEnabled { get; }

        /// <summary>
        /// Sends every payment not delivered yet; returns how many went through.
        /// </summary>
        int DeliverUndeliveredPayments();
    }
}
