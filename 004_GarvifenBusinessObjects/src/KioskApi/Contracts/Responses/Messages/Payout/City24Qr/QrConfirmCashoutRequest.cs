/*
 * Push request for confirming a QR cash-out, adding an optional NcpId to the base request.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Payout.City24Qr
{
    using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base;

    public class QrConfirmCashoutRequest : BasePushRequest
    {
        public int? NcpId { get; set; }
    }
}
