using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.MelsaTia;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Payout.City24Qr;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen;

namespace Interfaces.Network.Clients
{
    /// <summary>
    /// Every push poll the kiosk runs, served by one client.
    /// </summary>
    public interface IPollerServices :
        IPollerService<MonoPushRequest, MonoPushResponse>,
        IPollerService<TelriRenPushRequest, TelriRenPushResponse>,
        IPollerService<MelsaTiaPushRequest, MelsaTiaPushResponse>,
        IPollerService<BankPushRequest, BankPushResponse>,
        IPollerService<QrConfirmCashoutRequest, QrConfirmCashoutResponse>,
        IPollerService<TelegramIdentifcationRequest, TelegramIdentifcationResponse>
    {
    }
}
