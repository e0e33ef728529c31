/*
 * Push response for a QR cash-out confirmation: whether payout is allowed, plus a message and
 * whether it is an error.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Payout.City24Qr
{
    using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base;

    public class QrConfirmCashoutResponse : BasePushResponse
    {
        public bool PayoutAllowed { get; set; }
        public string Message { get; set; }
        public bool IsErrorMessage { get; set; }
    }
}
