/*
 * Decides which verification page a payment flow must visit next (holder full name, recipient full
 * name, client verification), loads the phone-verification, amount and account-entry pages and
 * attaches their commands, opens a chosen service while recording where the payment came from,
 * delivers finished payments and shows the receipt page, and handles card reads from the NFC
 * reader. The checks read per-service variables from ClientServiceManager.ClientServices. When a
 * page is needed they load it, remove the verification areas from page history and return true so
 * the caller stops. The page loaders call LoadPage or ShowDialogWindow first and only then cast
 * ScreenContent, so the commands go to the page just shown. Card reads are serialized through the
 * _onCardInserted wait handle, which is set again in a finally block.
 */
using AutoMapper;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.MessageBoxes;
using Dispatcher.PageContext;
using Dispatcher.Xaml;
using Dispatcher.Xaml.Communal;
using Dispatcher.Xaml.Generic;
using Dispatcher.Xaml.MiddlewarePages;
using Dispatcher.Xaml.MoneyTransfers;
using Dispatcher.Xaml.MultiplyServices;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Dispatcher.Xaml.NCP;
using Dispatcher.Xaml.PhoneNumberVerification;
using TheArtOfDev.HtmlRenderer.WPF;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.PaymentReceiver;
using log4net;
using Newtonsoft.Json;
using PaymentModules;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Data;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Statistic;
using Polly;
using GenericSkin.Skins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Utilities;
using static Utilities.ExtensionHelpers.VariablesListExtentions;
using AppConfigurator;
using System.Security.Cryptography.X509Certificates;
using Dispatcher.Xaml.Verification;

using System.Printing;

namespace Dispatcher.Helpers
{
    public static partial class UIDispatcher
    {
        public static bool CheckIfYouNeedConfirmFullName(Action onNeedConfirmFullName = null)
        {
            // The value "2" turns the holder-name check off, and because it returns here before
            // the last line, the recipient-name check is skipped as well.
            if (CheckNeedConfirmFullNameAlg == "2")
            {
                return false;
            }
            
            // With "1" the check is opt-in: a service must set need_confirm_full_name to "1". With
            // any other value it is opt-out, and every value except "0" counts. For example,
            // services with values "0" and "" need no page under "1", but under the opt-out rule
            // the "" service triggers one.
            var getFirstChecked = CheckNeedConfirmFullNameAlg == "1";

            // During change-service validation the holder check is skipped and control falls
            // through to the recipient check, which returns false for the same flag.
            bool validationForChangeService = Context.ModuleContext.ClientServiceContext.IsValidationForChangeService;

            if (!validationForChangeService)
            {
                // Якщо послуга не грається
                if (!ClientServiceManager.CurrentItem.Service.Service.IsChewed.GetValueOrDefault())
                {
                    // Та потрібно перевіряти ПІБ власника (для хоча б одного сервісу)
                    if ((!getFirstChecked && ClientServiceManager.ClientServices.Any(x => x.Variables.ValueFor<string>("need_confirm_full_name") != "0")) ||
                        (getFirstChecked && ClientServiceManager.ClientServices.Any(x => x.Variables.ValueFor<string>("need_confirm_full_name") == "1")))
                    {
                        // Але для всіх послуг ПІБ ще НЕ перевіряли
                        if (ClientServiceManager.ClientServices.All(x => x.Variables.ValueFor<string>("full_name_comfirmed") != "1"))
                        {
                            // То переходимо до форми його введення
                            if (onNeedConfirmFullName != null)
                            {
                                // The callback runs before the confirmation page is loaded.
                                onNeedConfirmFullName();
                            }
                            // The page is loaded first, and only then are the verification areas
                            // removed from page history.
                            LoadFullNameConfirmPage();
                            RemovePageHistoryAreas(Areas.VerificationsAreas);
                            // True tells the caller the flow has been redirected to the
                            // confirmation page, so it must not go on to payment.
                            return true;
                        }
                    }
                }
            }
            // The recipient check runs only when no holder-name page was shown, and its result
            // becomes the result of this method.
            return CheckIfYouNeedConfirmRecipientFullName(onNeedConfirmFullName);
        }

        /// <summary>
        /// Has the same shape as the holder check but is always opt-in: a service must set
        /// need_confirm_recipient_full_name to "1". Once any one service has
        /// recipient_full_name_comfirmed set to "1", the page is no longer shown for any of them.
        /// </summary>
        public static bool CheckIfYouNeedConfirmRecipientFullName(Action onNeedConfirmRecipientFullName = null)
        {
            bool validationForChangeService = Context.ModuleContext.ClientServiceContext.IsValidationForChangeService;

            if (!validationForChangeService)
            {
                // Якщо послуга не грається
                if (!ClientServiceManager.CurrentItem.Service.Service.IsChewed.GetValueOrDefault())
                {
                    // Та потрібно перевіряти ПІБ одержувача (для хоча б одного сервісу)
                    if (ClientServiceManager.ClientServices.Any(x => x.Variables.ValueFor<string>("need_confirm_recipient_full_name") == "1"))
                    {
                        // Але для всіх послуг ПІБ ще НЕ перевіряли
                        if (ClientServiceManager.ClientServices.All(x => x.Variables.ValueFor<string>("recipient_full_name_comfirmed") != "1"))
                        {
                            // То переходимо до форми його введення
                            if (onNeedConfirmRecipientFullName != null)
                            {
                                onNeedConfirmRecipientFullName();
                            }
                            LoadConfirmRecipientFullNamePage();
                            RemovePageHistoryAreas(Areas.VerificationsAreas);
                            return true;
                        }
                    }
                }
            }
            // False means no page was loaded and the caller may continue.
            return false;
        }        

        /// <summary>
        /// Chooses between client verification and full-name confirmation from the current
        /// PayMethod. Both callbacks are passed to whichever check runs.
        /// </summary>
        public static void NcpCheckIfYouNeedToVerifyClient(Action isVerified, Action onNeedVerification = null)
        {
            if (NcpPaymentMethodsWithClientIdentification.Contains(Context.ModuleContext.ClientServiceContext.PayMethod))
            {
                CheckIfYouNeedToVerifyClient(isVerified, onNeedVerification);
            }
            else
            {
                CheckIfYouNeedConfirmFullName(isVerified, onNeedVerification);
            }
        }

        public static bool CheckIfYouNeedToVerifyClientForChangeService(IClientService clientService, Action addService)
        {
            // The first clause exempts small change amounts. With UseMaxWithoutClientConfirmation
            // true and a limit of 500, a change amount of 300 skips verification, while 600 does
            // not. Only the given service's need_confirm_client is read, but the client_confirmed
            // flag is checked across all services.
            if (!(clientService.UseMaxWithoutClientConfirmation &&
                 Context.ModuleContext.PaymentsReceiver.ChangeAmount <= clientService.PayMaxWithoutClientConfirmation) &&
                // Якщо послуга вимагає верифікації
                clientService.Variables.ValueFor<string>("need_confirm_client") == "1" &&
                // І верифікація ще не проводилася
                ClientServiceManager.ClientServices.All(x => x.Variables.ValueFor<string>("client_confirmed") != "1"))
            {
                // The popup is posted through Run.OnUiThread with normal priority, so true can be
                // returned before the popup is on screen. needStartTimer is false.
                Run.OnUiThread(null, new Action(() =>
                    {
                        ShowMessageBox(new NeedClientConfirmationForChangeServicePopup(addService), needStartTimer: false);
                    }), DispatcherPriority.Normal);

                return true;
            }

            return false;
        }

        public static void LoadFinTelNumberSmsConfirmPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false)
        {
            // isBackProcess is passed on unchanged to LoadPage.
            LoadPage("PhoneNumberVerification/SmsConfirm", isBackProcess, overrideUids: overrideUids);
        }

        /// <param name="isUsePhone">Switched to from another confirmation page, not from the phone entry: that page is not kept in the history, so Back leads to the phone entry</param>
        public static void LoadFinTelNumberSmsConfirmAfterCallPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool isUsePhone = false)
        {
            // isUsePhone is folded into the same LoadPage argument as isBackProcess, so either
            // flag on its own gives the same load.
            LoadPage("PhoneNumberVerification/SmsConfirmAfterCall", isBackProcess || isUsePhone, overrideUids: overrideUids);
        }
        
        /// <param name="isUsePhone">Switched to from another confirmation page, not from the phone entry: that page is not kept in the history, so Back leads to the phone entry</param>
        public static void LoadMessengerSmsConfirmAfterCallPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool isUsePhone = false)
        {
            (ScreenContent as PhoneEnter)?.DoNotSaveFinTelNumber();

            // This is the only phone-verification loader that passes loadInNextPageStack.
            LoadPage("PhoneNumberVerification/MessengerSmsConfirmAfterCall", isBackProcess || isUsePhone, loadInNextPageStack: true, overrideUids: overrideUids);
        }

        /// <param name="isUsePhone">Switched to from another confirmation page, not from the phone entry: that page is not kept in the history, so Back leads to the phone entry</param>
        public static void LoadUseIvrCodeEnterPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool isUsePhone = false)
        {
            // Like the other confirmation loaders, isUsePhone and isBackProcess both map to the
            // one LoadPage flag.
            LoadPage("PhoneNumberVerification/IvrCodeEnter", isBackProcess || isUsePhone, overrideUids: overrideUids);
        }

        /// <param name="isUsePhone">Switched to from another confirmation page, not from the phone entry: that page is not kept in the history, so Back leads to the phone entry</param>
        public static void LoadCallYourselfEnterCodePage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool isUsePhone = false)
        {
            // Same history handling as the IVR code page: either flag marks the load.
            LoadPage("PhoneNumberVerification/CallYourselfEnterCodePage", isBackProcess || isUsePhone, overrideUids: overrideUids);
        }

        public static void LoadFinTelNumberEnterLastDigitsOfСallingNumberPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false)
        {
            // Unlike the after-call variants, this loader has no isUsePhone flag, so only
            // isBackProcess affects history.
            LoadPage("PhoneNumberVerification/EnterLastDigitsOfСallingNumber", isBackProcess, overrideUids: overrideUids);
        }

        public static void LoadChooseNumberVerificationMethodPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false)
        {
            // Loads the method-choice page with the caller's overrideUids.
            LoadPage("PhoneNumberVerification/ChooseNumberVerificationMethod", isBackProcess, overrideUids: overrideUids);
        }

        public static void ShowEnterCardValidUntilPage(Action next = null)
        {
            // The next action is handed to the popup's constructor, not attached after it is
            // shown.
            var popup = new EnterCardValidUntil(next);
            ShowMessageBox(popup);
        }

        public static void ShowSmsEnterWindow(ICommand nextCommand = null, ICommand backCommand = null)
        {
            // ScreenContent is read after the window is shown. If it is not a Generic.SmsConfirm,
            // the commands are left as they are and nothing is reported.
            ShowDialogWindow("Generic/PhoneEnter");

            var smsEnter = ScreenContent as Dispatcher.Xaml.Generic.SmsConfirm;
            if (smsEnter == null)
            {
                return;
            }

            // A null argument keeps the command the page already has, and only non-null commands
            // replace it.
            if (nextCommand != null)
            {
                smsEnter.NextCommand = nextCommand;
            }
            if (backCommand != null)
            {
                smsEnter.BackCommand = backCommand;
            }
        }

        public static void LoadCustomPhoneEnterPage(ICommand nextCommand = null, ICommand backCommand = null)
        {
            // Same pattern as the dialog variant, but the page is loaded into the main screen
            // instead of a dialog window.
            LoadPage("Generic/CustomPhoneEnter");

            var smsEnter = ScreenContent as CustomPhoneEnter;
            if (smsEnter == null)
            {
                return;
            }

            if (nextCommand != null)
            {
                smsEnter.NextCommand = nextCommand;
            }
            if (backCommand != null)
            {
                smsEnter.BackCommand = backCommand;
            }
        }

        public static void LoadServiceAmountEnterPage(Action<object> nextAction = null, ICommand backCommand = null, bool isBackProcess = false)
        {
            // ServiceAmountEnter takes an Action<object> for its next step, not an ICommand.
            LoadPage("MultiplyServices/ServiceAmountEnter", isBackProcess);

            var amountEnter = ScreenContent as ServiceAmountEnter;
            if (amountEnter == null)
            {
                return;
            }

            if (nextAction != null)
            {
                amountEnter.NextAction = nextAction;
            }
            if (backCommand != null)
            {
                amountEnter.BackCommand = backCommand;
            }
        }

        public static void LoadEnterCashOutAmountPage(Action<object> nextAction = null, ICommand backCommand = null, bool isBackProcess = false)
        {
            LoadPage("NCP/EnterCashOutAmountPage", isBackProcess);

            // A pattern match both tests the type and binds the page, and returns when the loaded
            // content is something else.
            if (!(ScreenContent is EnterCashOutAmountPage amountEnter))
            {
                return;
            }

            if (nextAction != null)
            {
                amountEnter.NextAction = nextAction;
            }
            if (backCommand != null)
            {
                amountEnter.BackCommand = backCommand;
            }
        }

        public static void ShowCustomPhoneEnterWindow(ICommand nextCommand = null, ICommand backCommand = null)
        {
            // After the dialog opens, the content is cast to PhoneEnterPage, and the commands are
            // set only when that cast succeeds.
            ShowDialogWindow("Generic/CustomPhoneEnter");

            var smsEnter = ScreenContent as PhoneEnterPage;
            if (smsEnter == null)
            {
                return;
            }

            if (nextCommand != null)
            {
                smsEnter.NextCommand = nextCommand;
            }
            if (backCommand != null)
            {
                smsEnter.BackCommand = backCommand;
            }
        }


        public static void LoadAccountEnterPage(ICommand nextCommand = null)
        {
            // Only a next command is supported here; AccountEnter keeps its own back behaviour.
            LoadPage("MiddlewarePages/AccountEnter");

            var amountEnter = ScreenContent as AccountEnter;
            if (amountEnter == null)
            {
                return;
            }

            if (nextCommand != null)
            {
                amountEnter.NextCommand = nextCommand;
            }
        }

        public static void LoadCommunalAccountEnterPage(ICommand nextCommand = null, ICommand backCommand = null)
        {
            // Both commands are optional, and a null one keeps the page's default.
            LoadPage("Communal/CommunalAccountEnter");

            var amountEnter = ScreenContent as CommunalAccountEnter;
            if (amountEnter == null)
            {
                return;
            }

            if (nextCommand != null)
            {
                amountEnter.NextCommand = nextCommand;
            }
            if (backCommand != null)
            {
                amountEnter.BackCommand = backCommand;
            }
        }

        public static void LoadCommunalTextAccountEnterPage(ICommand nextCommand = null, ICommand backCommand = null)
        {
            LoadPage("Communal/CommunalTextAccountEnter");

            // Only BackCommand is assigned on this page.
            var amountEnter = ScreenContent as CommunalTextAccountEnter;
            if (amountEnter == null)
            {
                return;
            }

            if (backCommand != null)
            {
                amountEnter.BackCommand = backCommand;
            }
        }

        public static void LoadGroup(int groupID)
        {
            // GroupId is written to the single-service context before LoadServicesPage runs.
            ServiceContext.ServicesContext.GroupId = groupID;
            LoadServicesPage();
        }

        public static void StartTimer(int? timeout = null)
        {
            // A null timeout is passed through unchanged to TimerControl.
            TimerControl.StartTimer(timeout);
        }

        public static void StopTimer()
        {
            TimerControl.StopTimer();
        }

        public static void ShowServiceDisabledMessage()
        {
            // The popup is posted through Run.OnUiThread with needStartTimer false, like the
            // change-service confirmation popup.
            Run.OnUiThread(null, new Action(() =>
                {
                    ShowMessageBox(new ServiceDisabledPopup(), needStartTimer: false);
                }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Routes a tapped button. Without ServiceInfo it does nothing. A grouping button (no
        /// Service but a ButtonInfo) shows the disabled message when the button is disabled and
        /// otherwise goes to ShowServiceOrButton. Every other button goes straight to the
        /// ServiceInfo overload of ShowService.
        /// </summary>
        public static void ShowService(ServiceButton button, bool multiContext = false)
        {
            var svcInfo = button.ServiceInfo;

            if (ReferenceEquals(svcInfo, null))
                return;

            if (ReferenceEquals(svcInfo.Service, null)
                && svcInfo.ButtonInfo != null)
            {
                // The enabled check applies only to grouping buttons; service buttons are not
                // checked here.
                if (!button.IsEnabled)
                {
                    Logger.DebugFormat("Обработка нажатия на групирующую кнопку #{0}", svcInfo.ButtonInfo.ID);
                    ShowServiceDisabledMessage();
                    return;
                }

                ShowServiceOrButton(svcInfo, multiContext);
            }
            else
            {
                ShowService(svcInfo, multiContext);
            }
        }

        public static void ShowServiceOrButton(ServiceInfo svcInfo, bool multiContext = false)
        {
            if (ReferenceEquals(svcInfo, null))
                return;

            if (ReferenceEquals(svcInfo.Service, null)
                && svcInfo.ButtonInfo != null)
            {
                Logger.DebugFormat("Обработка нажатия на групирующую кнопку #{0}", svcInfo.ButtonInfo.ID);
                // The button view is opened from ButtonInfo looked up again by ID, not from the
                // instance on svcInfo, and the ID is then recorded in statistics.
                OpenButtonView(Context.DBContext.ServiceManager.GetButtonInfo(svcInfo.ButtonInfo.ID));
                Context.ModuleContext.StatisticAccounter.AddVariable("ServiceSourceStatisticButtonId", svcInfo.ButtonInfo.ID);
            }
            else
            {
                ShowService(svcInfo, multiContext);
            }
        }

        public static void ShowService(ServiceInfo svcInfo, bool multiContext = false)
        {
            // svcInfo itself must not be null here. A missing Service is only logged as a warning,
            // and no page is loaded.
            if (!ReferenceEquals(svcInfo.Service, null))
            {
                Logger.DebugFormat("Обработка нажатия на кнопку сервиса #{0}", svcInfo.Service.ServiceID);
                if (svcInfo.IsNewService)
                {
                    // Services flagged IsNewService are counted in statistics as coming from the
                    // last payment.
                    Context.ModuleContext.StatisticAccounter.AddVariable("ServiceSourceStatistic", ServiceStatisticType.LastPaymentId);
                }
                LoadServicePage(svcInfo.Service.ServiceID, multiContext);
            }
            else
            {
                Logger.WarnFormat("Не удалось найти загрузить сервис {0} (кнопка)", svcInfo);
            }
        }

        public static void LoadServicePage(int serviceId, bool multiContext = false, bool reloadPage = false, Dictionary<string, string> userVariables = null, bool isBackProcess = false, bool needCloseDialogWindow = true)
        {
            // The service info is fetched from the database manager on every call, including
            // reloads.
            var info = Context.DBContext.ServiceManager.GetServiceInfo(serviceId);

            // When a service is already current (its ID is not 0), the new one is added beside it
            // in ClientServiceManager, which builds a multi-service payment.
            if (Context.ModuleContext.ClientServiceContext.CurrentServiceID != 0)
            {
                ClientServiceManager.AddService(info);
            }

            // The communal change-service validation flag is moved from the global variables into
            // this service's variables and removed from the globals, so it reaches only the next
            // service loaded.
            if (ClientServiceManager.GlobalVariables.HasVariable(ValidationDataKey.ValidationForCommunalChangeService))
            {
                Context.ModuleContext.ClientServiceContext.AllVariables[ValidationDataKey.ValidationForCommunalChangeService] = ClientServiceManager.GlobalVariables.ValueFor<object>(ValidationDataKey.ValidationForCommunalChangeService);
                ClientServiceManager.GlobalVariables.RemoveVariable(ValidationDataKey.ValidationForCommunalChangeService);
            }

            if (userVariables != null)
            {
                // Caller values overwrite any user variable already stored under the same key.
                foreach (var userVariable in userVariables)
                {
                    Context.ModuleContext.ClientServiceContext.UserVariables[userVariable.Key] = userVariable.Value;
                }
            }


            // Statistics and payment-source flags are set only when LoadService reports success,
            // so a failed load leaves them untouched.
            if (Context.ModuleContext.ClientServiceContext.LoadService(info, true, isBackProcess, reloadPage, needCloseDialogWindow))
            {
                // The statistic id comes back through a callback and is stored on whatever
                // CurrentItem is when the callback runs.
                Context.ModuleContext.StatisticAccounter.AddServiceStatistic(serviceId, multiContext, statisticId =>
                {
                    Context.ModuleContext.ClientServiceManager.CurrentItem.SeviceStatisticId = statisticId;
                });

                var curClientService = Context.ModuleContext.ClientServiceManager.CurrentItem;

                // PaymentSource is reset to Default and then built from flags. For example, a new
                // service opened from the top group in a multi-service button view becomes Default
                // | LastPayment | Favorites | MultiService | Button.
                curClientService.PaymentSource = PaymentSource.Default;

                if (info.IsNewService)
                {
                    curClientService.PaymentSource |= PaymentSource.LastPayment;
                }

                ServicesPageContext context = multiContext
                                                  ? Context.ServiceContext.MultipleServicesContext
                                                  : Context.ServiceContext.ServicesContext;

                // Favorites and Group are mutually exclusive: the top group counts as favourites
                // and every other group as a group.
                if (context.GroupId == ServicesPageContext.TopGroupId)
                {
                    curClientService.PaymentSource |= PaymentSource.Favorites;
                }
                else
                {
                    curClientService.PaymentSource |= PaymentSource.Group;
                }

                if (multiContext)
                {
                    curClientService.PaymentSource |= PaymentSource.MultiService;
                }

                if (context.IsButtonView)
                {
                    curClientService.PaymentSource |= PaymentSource.Button;
                }
            }
        }

        public static void LoadFinalPage(ICollection<IClientService> clientServices)
        {
            // A null collection and an empty one are both rejected with ArgumentNullException.
            if (clientServices == null || !clientServices.Any())
            {
                throw new ArgumentNullException(nameof(clientServices));
            }

            var payReceiver = Context.ModuleContext.PaymentsReceiver;
            foreach (var clientService in clientServices)
            {
                // Each payment is delivered first. For payout services the payout is then
                // delivered, and it is marked as sent only when delivery returned true.
                payReceiver.DeliverCurrentPayment(clientService);
                if (clientService.IsPayoutService)
                {
                    var delivered = payReceiver.DeliverCurrentPayout(clientService);
                    if (delivered)
                        Context.ModuleContext.PaymentsReceiver.PayoutContextManager.MarkPayoutAsSent(clientService.PayoutId);
                }
            }

            // The Payment list is mapped from the given services only.
            var payments = Mapper.Map<IEnumerable<IClientService>, IEnumerable<Payment>>(clientServices).ToList();

            // Receipts are requested for the PayIds of every service in ClientServiceManager, not
            // only those in the argument.
            var payIds = ClientServiceManager.ClientServices.Select(cs => cs.PayId).ToArray();
            var receipts = Context.ModuleContext.PaymentsReceiver.GetPaymentCheck(payIds);
            if (receipts != null)
            {
                payments.ForEach(p =>
                {
                    // Payments are matched to receipts by PayID. A payment with no receipt gets a
                    // null Receipt and printing disabled.
                    var receipt = receipts.FirstOrDefault(r => r.PayId == p.PayID);
                    p.Receipt = receipt?.Receipt;
                    p.ReceiptPrintingAllowed = receipt?.AllowPrint ?? false;
                });

                // The success page is chosen whenever a receipt list came back, even when it
                // matches none of the payments.
                LoadPage(FinalPaymentPage, new PrintPaymentsModel
                {
                    CheckType = CheckType.Original,
                    Payments = payments
                });
            }
            else
            {
                // When GetPaymentCheck returns null, the error page is shown with the same
                // payments and no receipts attached.
                LoadPage(FinalErrorPaymentPage, new PrintPaymentsModel
                {
                    CheckType = CheckType.Original,
                    Payments = payments
                });
            }
        }

        public static void CardReaderOnCardInserted(CommandResult<CardData> e, Action<CardData> successCallback, bool needCloseDialogWindow = true)
        {
            // A read that arrives during validation, or while WaitOne(0) returns false, is logged
            // with a masked PAN and dropped. Because this return comes before the try block, the
            // handle is not set again here.
            bool validationInProgress = Context.ModuleContext.RequisitesValidator.ValidationInProgress;
            if (validationInProgress || !_onCardInserted.WaitOne(0))
            {
                Logger.Warn($"Потік {(validationInProgress ? "валідації" : "обробки номеру карти")} ще не завершив роботу. Відсканована карка буде проігнорована.\r\nResult:{e?.Result}{(e?.Result == Interfaces.OperationResult.Success ? $", PAN:{MaskPanForLog(e?.Value?.Number)}, Issuer:{e?.Value?.Issuer}, ValidTill:{e?.Value?.ValidTill}" : string.Empty)}.");
                return;
            }

            try
            {
            // Every result that reaches this switch ends with _onCardInserted.Set() in the finally
            // block, including when a step throws.
            switch (e.Result)
            {
                case Interfaces.OperationResult.Success:
                    // The card-reader dialog is closed before the card data is stored or the
                    // callback runs.
                    CardReaderCloseDialogWindow();
                    IClientService current = Context.ModuleContext.ClientServiceManager.CurrentItem;
                    var value = e.Value;

                    // The log holds the issuer and token details but not the card number.
                    Logger.Info($"Readed card. Issuer:{value.Issuer}, IsToken:{value.IsToken}{(value.IsToken ? $", TokenRequestor:{value.TokenRequestor}." : ".")}");
                    current.IsNfcUsed = true;
                    current.SetValue(ValidationDataKey.NfcUsed, "1");

                    if (value.IsToken)
                    {
                        current.SetValue(ValidationDataKey.IsTokenCard, "1");
                        // Token handling happens before the number is replaced, so the report
                        // receives the number exactly as it was read.
                        ReportUnknownVirtualTokenBin(value.Number);
                    }

                    // The number on value is overwritten, so the stored variable and
                    // successCallback both see the converted number.
                    value.Number = GetRealCardNumberFromVirtualToken(value.Number, needCloseDialogWindow);

                    current.SetValue(ValidationDataKey.CardReaderValue, value.Number);

					// The expiry date is stored only when SendCardExpirationDateViaNfcReader is
					// on, and then only its Date part.
					if (SendCardExpirationDateViaNfcReader)
					{
						current.SetValue(ValidationDataKey.CardReaderValidTillValue, value.ValidTill.Date);
					}

                    // The callback receives the same CardData instance, already changed by the
                    // step above.
                    successCallback(value);

                    break;
                case Interfaces.OperationResult.CardAlreadyUsedOrNoMoneyLeft:
                    // A used card and a failed read show different info messages, and only the
                    // failure is logged as an error.
                    ShowInfoMessageBox(2076);
                    break;
                default:
                    Logger.Error($"{e.Result} {e.Description}");
                    ShowInfoMessageBox(2077);
                    break;
            }
            }
            finally
            {
            _onCardInserted.Set();
            }
        }

        private static string MaskPanForLog(string number)
        {
            // Null input, empty input and input of 10 characters or fewer all become "****", since
            // there are not enough digits to keep the first 6 and last 4.
            if (string.IsNullOrEmpty(number) || number.Length <= 10)
            {
                return "****";
            }

            // Keeps the first 6 and last 4 characters. For example, 1234567890123456 becomes
            // 123456******3456, and an 11-character number gets a single asterisk.
            return number.Substring(0, 6) + new string('*', number.Length - 10) + number.Substring(number.Length - 4);
        }

        public static void CardReaderCloseDialogWindow()
        {
            // The nested popup is closed before the outer one, and each only when its content type
            // is in CardreaderCloseDialogWindowTypes.
            if (CardreaderCloseDialogWindowTypes.Contains(PopupForPopupContent?.GetType()))
            {
                CloseDialogWindowForPopup(true);
            }

            if (CardreaderCloseDialogWindowTypes.Contains(PopupContent?.GetType()))
            {
                CloseDialogWindow();
            }
        }
    }
}
