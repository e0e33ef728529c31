using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// A saved batch of payments read back from the server by its code (GetPaymentBatch).
    /// </summary>
    public class PaymentsBatch
    {
        public List<Payment> Payments { get; set; }

        /// <summary>
        /// Main payment id of the batch's last payment, when the server has one.
        /// </summary>
        public long? LastMainPayId { get; set; }

        /// <summary>
        /// The customer is asked for an email before the payments list opens.
        /// </summary>
        public bool NeedEnterEmail { get; set; }
    }
}
