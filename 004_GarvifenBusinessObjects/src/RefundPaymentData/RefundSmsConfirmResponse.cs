using System.Collections.Generic;

namespace Garvifen.BusinessObjects.RefundPaymentData
{
    public class RefundSmsConfirmResponse : BaseRefundResponse
    {
        /// <summary>
        /// Null unless set; no empty list is created here.
        /// </summary>
        public List<RefundedPayment> RefundedPayments { get; set; }
    }
}
