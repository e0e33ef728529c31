/*
 * Polls for permission to pay out a QR cash-out. The constructor hands the base poller a request
 * builder, which uses the current pay id and NCP id, and a response handler. An allowed payout
 * opens the cash-out page; otherwise a new server message or an end-of-polling signal is shown in
 * a message box.
 */
namespace Dispatcher.Xaml.Cashout.QrCashout
{
    using Context;
    using Helpers;
    using Interfaces.Network.Clients;
    using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Payout.City24Qr;
    using Network.Poll;
    using PaymentModules;

    public class QrConfirmCashoutPoller : BasePoller<QrConfirmCashoutRequest, QrConfirmCashoutResponse>
    {
        /// <summary>
        /// Remembers the last message shown, so the same text returned by consecutive polls is
        /// displayed only once.
        /// </summary>
        private string _lastMessage;

        public QrConfirmCashoutPoller(int interval, IPollerService<QrConfirmCashoutRequest, QrConfirmCashoutResponse> pollerService)
            : base(interval, pollerService)
        {

            GetRequest = this.GetQrConfirmCashoutRequest;
            ReceiveMessage = this.QrConfirmCashoutResponse;
        }

        private QrConfirmCashoutRequest GetQrConfirmCashoutRequest()
        {
            return new QrConfirmCashoutRequest
            {
                PayId = this.ClientServiceManager.CurrentItem.GetPayId(),
                NcpId = ClientServiceContext?.NCPContext?.NCPId
            };         
        }

        private void QrConfirmCashoutResponse(QrConfirmCashoutResponse response)
        {
            // An allowed payout is checked first, so any message in that same response is ignored.
            if (response?.PayoutAllowed == true)
            {
                UIDispatcher.LoadPage("Cashout/CashoutPage");
            }                   

            else if (!string.IsNullOrEmpty(response?.Message) && this._lastMessage != response.Message)
            {
                // A new non-empty message is stored and shown translated, falling back to its own
                // text; the response decides whether it is an error and whether polling ends.
                this._lastMessage = response.Message;

                UIDispatcher.ShowInfoMessageBox(ModuleContext.LanguageContext.Translate(this._lastMessage, this._lastMessage), 30, true,
                    response.IsErrorMessage, response.NeedEndPoll);
            }

            else if (response?.NeedEndPoll == true)
            {
                // Polling ended with no message to show, so a generic translated error with a
                // fallback text is shown.
                UIDispatcher.ShowInfoMessageBox(
                    ModuleContext.LanguageContext.Translate(2827.ToString(), "Невідома помилка"),
                    30, true, true, response.NeedEndPoll);
            }                
        }
    }
}
