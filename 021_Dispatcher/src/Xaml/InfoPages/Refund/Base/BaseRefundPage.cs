/*
 * This is the shared base for refund pages. It gives lazily resolved access to kiosk data, the
 * refund context and the connection manager, and it provides one helper for sending a refund
 * request. The helper shows a validation popup, starts a timer and runs the request on a
 * background thread. A response whose Result is true goes to the caller's completion callback. A
 * failed or null response, or an exception, shows an error popup instead. In those cases the
 * caller's error callback decides whether the validation popup is closed afterwards.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Modules;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.RefundPaymentData;
using System;
using System.Threading;
using Utilities;

namespace Dispatcher.Xaml.InfoPages.Refund.Base
{
    public class BaseRefundPage : Page
    {
        #region Services
        private IDBKioskData kioskData;
        public IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());

        private IRefundContext _refundContext;
        public IRefundContext RefundContext => _refundContext ?? (_refundContext = DependencyManager.Resolve<IRefundContext>());

        private IConnectionManager _connectionManager;
        public IConnectionManager ConnectionManager => _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>());
        #endregion

        #region Constructors
        public BaseRefundPage()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// sendRequest, complete and error all run on the background thread. error receives the
        /// failed response, or null after a null response or an exception. It returns whether to
        /// close the validation popup, and a null return or a missing callback skips the close.
        /// </summary>
        protected void SendRefundRequest<TResponse>(Func<TResponse> sendRequest, Action<TResponse> complete, Func<TResponse, bool?> error = null)
            where TResponse : BaseRefundResponse
        {
            UIDispatcher.ShowValidationWindowForPopUp();
            UIDispatcher.StartTimer();

            Run.OnBackgroundThread(() =>
            {
                // Success never changes this flag, so the popup is closed in finally. Each failure
                // branch replaces it with the error callback's answer, which defaults to false.
                var forceCloseValidationPopUp = true;

                try
                {
                    var result = sendRequest();
                    if (result != null)
                    {
                        if (result.Result)
                        {
                            complete?.Invoke(result);
                        }
                        else
                        {
                            // Logs the server's error text, or a fixed text when the server gave
                            // none.
                            Logger.Error(result.Error ?? "Помилка під час запиту на відкликання платежу");
                            if (!string.IsNullOrEmpty(result.ErrorMessage))
                            {
                                // The action passed last calls Unload with this response, which
                                // ends the whole refund dialog only when the server asked for
                                // that.
                                Helpers.UIDispatcher.ShowInfoMessageBoxForPopupWithTryTranslate(result.ErrorMessage, 15, true, true, false, true, null, () => Unload(result));
                                forceCloseValidationPopUp = error?.Invoke(result) ?? false;
                            }
                            else
                            {
                                UIDispatcher.ShowInfoMessageBoxForPopupWithTryTranslate(((int)Terminal1LangMessage.ErrorWhenSendingRequestRefundPayment).ToString(), 15, true, true, false, true, null, () => Unload(result));
                                forceCloseValidationPopUp = error?.Invoke(result) ?? false;
                            }
                        }
                    }
                    else
                    {
                        // With no response there is no NeedEndRefund flag to check, so no Unload
                        // action is passed.
                        UIDispatcher.ShowInfoMessageBoxForPopupWithTryTranslate(((int)Terminal1LangMessage.ErrorWhenSendingRequestRefundPayment).ToString(), 15, true, true, false, true);
                        forceCloseValidationPopUp = error?.Invoke(result) ?? false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);

                    UIDispatcher.ShowInfoMessageBoxForPopupWithTryTranslate(((int)Terminal1LangMessage.ErrorWhenSendingRequestRefundPayment).ToString(), 15, true, true, false, true);
                    // An exception thrown inside complete also lands here, after which error is
                    // called with null.
                    forceCloseValidationPopUp = error?.Invoke(null) ?? false;
                }
                finally
                {
                    // Runs after every branch, including exceptions.
                    if (forceCloseValidationPopUp)
                        UIDispatcher.CloseDialogWindowForPopup(true);
                }
            },
            2,
            ThreadPriority.Normal);
        }

        private void Unload(BaseRefundResponse response)
        {
            // NeedEndRefund is compared with true, so a null or false value keeps the dialog open.
            if (response.NeedEndRefund == true)
                UIDispatcher.CloseDialogWindow();
        }
        #endregion Methods
    }
}
