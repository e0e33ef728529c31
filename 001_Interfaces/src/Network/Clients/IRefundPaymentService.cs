/*
 * Refund requests and their SMS confirmations, each method with its own request and response
 * types.
 */
using Garvifen.BusinessObjects.RefundPaymentData;

namespace Interfaces.Network.Clients
{
    public interface IRefundPaymentService
    {
        RefundPaymentsResponse RefundPayment(RefundPaymentsRequest request);
        RefundSmsConfirmResponse RefundPaymentSmsConfirm(RefundSmsConfirmRequest request);
    }
}
