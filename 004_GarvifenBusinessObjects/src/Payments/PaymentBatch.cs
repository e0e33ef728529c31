using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// A batch of payments saved on the server together (SavePaymentBatch).
    /// </summary>
    public class PaymentBatch
    {
        public List<Payment> Payments { get; set; }
    }
}
