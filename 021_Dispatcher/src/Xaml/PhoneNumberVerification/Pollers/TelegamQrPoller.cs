/*
 * Telegram QR identification poller. Its requests also carry the cached cns id. After the base
 * response handling, a code sent through Telegram moves the client to the messenger code entry
 * page.
 */
using Dispatcher.Helpers;
using Interfaces.Network.Clients;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification;
using Utilities;
using Utilities.ExtensionHelpers;
using log4net;

namespace Dispatcher.Xaml.PhoneNumberVerification.Pollers
{
    public class TelegamQrPoller : ClientIdentificationPollerBase<TelegramIdentifcationRequest, TelegramIdentifcationResponse>
    {
        /// <summary>
        /// Static logger named TelegamQrPoller; it hides any inherited Logger, so this class's log
        /// calls go through it.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger("TelegamQrPoller");

        public TelegamQrPoller(int interval, IPollerService<TelegramIdentifcationRequest, TelegramIdentifcationResponse> pollerService) : base(interval, pollerService)
        {
        }

        protected override void ReceivePollResponse(TelegramIdentifcationResponse response)
        {
            base.ReceivePollResponse(response);
            // Base handling runs first, so the variables, confirmation and cns id from this
            // response are applied before any page change. The code sender is then saved in global
            // variables.
            if (response.CodeSender == CodeSender.SenderTelegram)
            {
                Logger.Info("Клієнту надіслано код підтвердження в Telegram, переходимо на сторінку введення коду.");
                ClientServiceManager.GlobalVariables.SetValue("CodeSender", response.CodeSender);
                UIDispatcher.LoadMessengerSmsConfirmAfterCallPage();
                return;
            }
        }

        protected override TelegramIdentifcationRequest GetPollRequest()
        {
            var request = base.GetPollRequest();
            request.CnsId = CnsId;
            return request;
        }
    }
}
