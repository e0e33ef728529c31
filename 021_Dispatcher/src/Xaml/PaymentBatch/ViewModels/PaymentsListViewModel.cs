/*
 * Drives a paged batch payment list: it loads the payments, validates them off the UI thread, lets
 * the user edit amounts, pick one item for change, or remove items, and then pays the valid
 * selection. Initialize takes the batch from page variables or global variables. LoadServices
 * either rebuilds the list from services already in the context (batch context) or creates one
 * client service per payment. ValidateInner then checks the requisites. The ListChanged flag
 * decides whether the Next button validates again before ShowValidationResult and
 * PayValidatedServices run. State passes between visits to the page through the global variables
 * "PaymentBatchValidated", "PaymentBatchNotFoundServices", "PaymentBatchNotSelectedServices" and
 * "PrintPaymentsModel".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using AutoMapper;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Primitive;
using Dispatcher.Extensions;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Interfaces.ClientService;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Utilities;
using Utilities.ExtensionHelpers;
using PaymentItem = Dispatcher.Xaml.PaymentBatch.ViewModels.PaymentItem;

namespace Dispatcher.Xaml.PaymentBatch.ViewModels
{
    /// <summary>
    /// Page model whose commands are bound to the item rows and the Next button; all item state
    /// lives in the IClientService objects wrapped by each PaymentItem.
    /// </summary>
    public class PaymentsListViewModel : PageVM, IInitializableModel
    {
        private PagingItems<PaymentItem> _paging;

        #region Constants

        /// <summary>
        /// Page size handed to PagingItems when LoadServices builds Paging.
        /// </summary>
        private const int ItemsOnPage = 4;

        #endregion

        /// <summary>
        /// Set only by PayServicesExecute when the list changed, so that ValidateInner ends by
        /// evaluating results for payment instead of opening the money keyboard.
        /// </summary>
        private bool _needPay;
        private bool _isChangeEnabled;

        /// <summary>
        /// False while the not-found services message is the open dialog; DialogAccept and
        /// DialogReject use it to tell that message apart from later dialogs.
        /// </summary>
        public bool IsNotFoundShown { get; private set; }

        public RelayCommand DeleteListItem { get; }
        public RelayCommand NextButtonCommand { get; }
        public RelayCommand ChangeCommand { get; set; }
        public RelayCommand MoneyCashCommand { get; set; }
        public RelayCommand RepeatPaymentCommand { get; set; }
        public RelayCommand OpenReceiptCommand { get; set; }

        public int SelectedServicesAmount
        {
            // Counts items that are validated, not the change item, selected by the user and not
            // marked invalid; the Next button needs this to be nonzero.
            get { return Paging.AllItems.Where(x => x.IsValidated && !x.ClientService.IsDelivery).Select(x => x.ClientService).Count(s => s.IsUserSelected && !s.IsMarkedAsInvalid); }
        }

        public PaymentsListViewModel()
        {
            // The validation window opens at construction; Initialize or ValidateInner closes it.
            UIDispatcher.ShowValidationWindow();

            DeleteListItem = new RelayCommand(DeleteClientService);

            NextButtonCommand = new RelayCommand(PayServicesExecute, CanExecuteNextButtonCommand);
            ChangeCommand = new RelayCommand(ChangeCommandClick);
            MoneyCashCommand = new RelayCommand(MoneyCashClick, CanMoneyCashClickExecute);
            RepeatPaymentCommand = new RelayCommand(RepeatPaymentClick);
            OpenReceiptCommand = new RelayCommand(OpenReceiptClick);
        }

        public PagingItems<PaymentItem> Paging
        {
            get { return _paging; }

            private set
            {
                if (_paging == value)
                {
                    return;
                }

                _paging = value;
                NotifyPropertyChanged("Paging");
            }
        }

        public bool IsChangeEnabled
        {
            get { return _isChangeEnabled; }

            set
            {
                // Stored as true only when the pay method type is cash, e.g. assigning true under
                // another method stores false.
                _isChangeEnabled = value && ClientServiceContext.PayMethodType == PaymentMethodTypes.Cash.GetId();
                NotifyPropertyChanged("IsChangeEnabled");
            }
        }

        /// <summary>
        /// Keeps CanExecuteNextButtonCommand false while PayServicesExecute is running.
        /// </summary>
        public bool ValidationInProgress { get; private set; }
        /// <summary>
        /// Set by money input, repeat payment and change selection, and cleared after validation;
        /// when set, pressing Next validates again first.
        /// </summary>
        public bool ListChanged { get; private set; }

        public void Initialize()
        {
            // The page's own variable takes precedence over the global one.
            var batch = Variables.ValueFor<PaymentsBatch>("payment_batch") ?? ClientServiceManager.GlobalVariables.ValueFor<PaymentsBatch>("payment_batch");

            // Without a batch nothing is loaded and Paging stays null, so the Next button stays
            // disabled.
            if (batch?.Payments == null)
            {
                return;
            }

            LoadServices(batch.Payments);

            // Set by PayValidatedServices before it leaves for the payment page; removing it makes
            // the shortcut one-time, so coming back skips validation and reopens the money
            // keyboard.
            if (ClientServiceManager.GlobalVariables.HasVariable("PaymentBatchValidated"))
            {
                ClientServiceManager.GlobalVariables.RemoveVariable("PaymentBatchValidated");

                UIDispatcher.CloseDialogWindow();

                // May pass null when every item has an amount; MoneyCashClick ignores null.
                MoneyCashClick(this.Paging?.AllItems?.LastOrDefault(x => !x.ClientService.UserMoneyInput.HasValue));
                return;
            }

            // The first visit validates on a pool thread so the UI thread is not blocked.
            ThreadPool.QueueUserWorkItem(w => ValidateInner());
        }

        public override void DialogAccept(object sender)
        {
            // The first accept only dismisses the not-found message; any accept after that pays.
            // When nothing was missing, LoadServices already set the flag, so accept pays at once.
            if (!IsNotFoundShown)
            {
                IsNotFoundShown = true;
            }
            else
            {
                PayValidatedServices();
            }
        }

        public override void DialogReject(object sender)
        {
            if (!IsNotFoundShown)
            {
                // Rejecting the not-found message goes back to the batch entry page; other rejects
                // do nothing.
                UIDispatcher.LoadPage("PaymentBatch/Enter", false, false, true, null, null, true);
            }
        }

        private void LoadServices(IEnumerable<Garvifen.BusinessObjects.Payments.Payment> payments)
        {
            // Paging is null while the list is rebuilt, so CanExecuteNextButtonCommand returns
            // false until the new PagingItems is assigned.
            Paging = null;

            List<Garvifen.BusinessObjects.Payments.Payment> notFoundServices = new List<Garvifen.BusinessObjects.Payments.Payment>();

            var services = new List<PaymentItem>();

            if (ClientServiceContext.IsBatchContext)
            {
                // A valid last item that did not come from the batch is selected and tagged as a
                // batch payment so it joins the list.
                if (!ClientServiceManager.LastItem.PaymentSource.HasFlag(PaymentSource.KioskPaymentsBatch) && ClientServiceManager.LastItem.IsValid)
                {
                    ClientServiceManager.LastItem.IsUserSelected = true;
                    ClientServiceManager.LastItem.PaymentSource |= PaymentSource.KioskPaymentsBatch;
                }

                // When the batch was already validated, every item counts as validated and the
                // stored email is not copied.
                bool validatedByPortaleAll = ClientServiceManager.GlobalVariables.HasVariable("PaymentBatchValidated");
                ClientServiceManager.GlobalVariables.TryGetVariable("PaymentBatchNotFoundServices", out notFoundServices);
                bool emailExists = false;
                string email = null;

                if(!validatedByPortaleAll)
                {
                    emailExists = ClientServiceManager.GlobalVariables.TryGetVariable("email", out email);
                }

                foreach (IClientService item in ClientServiceManager.ClientServices)
                {
                    if(emailExists)
                    {
                        // Copies the stored email onto each service as a client-service variable.
                        item["email", VariableType.ClientService] = email;
                    }

                    services.Add(new PaymentItem() { ClientService = item, IsValidated = item.IsValid || validatedByPortaleAll });
                }

                List<PaymentItem> notSelectedServices;

                // Items left unselected at payment time were removed from the context by
                // PayValidatedServices; they are added back here with their old validation state
                // so the list shows them again.
                if (ClientServiceManager.GlobalVariables.TryGetVariable("PaymentBatchNotSelectedServices", out notSelectedServices) && notSelectedServices != null)
                {
                    foreach (var item in notSelectedServices)
                    {
                        if (!ClientServiceManager.ClientServices.Contains(item.ClientService))
                        {
                            ClientServiceManager.AddVariable(item.ClientService);
                            services.Add(new PaymentItem() { ClientService = item.ClientService, IsValidated = item.IsValidated });
                        }
                    }
                }
            }
            else
            {
                // The current item is captured before the batch services are added, so it can be
                // dropped afterwards.
                var clientService = ClientServiceManager.CurrentItem;
                foreach (var item in payments)
                {
                    // A payment whose service id has no service info is set aside for the
                    // not-found message instead of being listed.
                    ServiceInfo serviceInfo = DBContext.ServiceManager.GetServiceInfo(item.ServiceID);
                    if (serviceInfo != null)
                    {
                        IClientService newClientService = ClientServiceManager.CreateVariable(serviceInfo);
                        newClientService.SetFixedPrice(item.PayAmount);
                        newClientService.IsUserSelected = true;
                        newClientService.PaymentSource = PaymentSource.KioskPaymentsBatch;
                        newClientService.UtmTags = item.UtmTags;

                        newClientService.FillServiceVariable(item.Properties);
                        newClientService.PaymentBatchId = item.PaymentBatchId;
                        newClientService.PaymentBatchDataId = item.PaymentBatchDataId;
                        newClientService.IsPaidBefore = item.IsPaidBefore;
                        newClientService.LastPayId = item.LastPayId;

                        // An amount the service rejects deselects the item and marks it invalid,
                        // so SelectedServicesAmount leaves it out.
                        if (!newClientService.IsMoneyAmountValid())
                        {
                            newClientService.IsUserSelected = false;
                            newClientService.IsMarkedAsInvalid = true;
                        }

                        services.Add(new PaymentItem { ClientService = newClientService});

                        ClientServiceManager.AddVariable(newClientService);
                    }
                    else
                    {
                        notFoundServices.Add(item);
                    }
                }

                // A missing or non-cash method is replaced by cash, which also lets
                // IsChangeEnabled become true.
                if (ClientServiceContext.PayMethod == 0 || ClientServiceContext.PayMethod.PayMethodType() != (int)PaymentMethodTypes.Cash)
                {
                    ClientServiceContext.PayMethod = PaymentMethod.Cash.GetId();
                }

                // The previous item is removed only when other services exist. For example, 1
                // current item plus 3 created makes a count of 4 and it is removed; if every
                // payment was not found, the count stays 1 and it is kept.
                if (ClientServiceManager.ClientServices.Count > 1)
                {
                    ModuleContext.ClientServiceManager.RemoveVariable(clientService);
                }

                // Marks the batch context so later calls take the first branch, and stores the
                // not-found list for those calls.
                ClientServiceContext.IsBatchContext = true;
                ClientServiceManager.GlobalVariables.SetValue("PaymentBatchNotFoundServices", notFoundServices);
            }

            Paging = new PagingItems<PaymentItem>(services, ItemsOnPage);
            // Picking an item for change needs at least two items.
            IsChangeEnabled = Paging.AllItems.Count() > 1;

            // With missing services the message opens and IsNotFoundShown stays false; otherwise
            // it is set so that accepting pays directly.
            if (!notFoundServices.IsEmpty())
            {
                ShowNotFoundServices(notFoundServices);
            }
            else
            {
                IsNotFoundShown = true;
            }
        }

        /// <summary>
        /// Builds one message from a translated header, then a line per payment with its service id
        /// and amount in fixed-point form, then its localized parameters indented with tabs.
        /// </summary>
        private void ShowNotFoundServices(IEnumerable<Garvifen.BusinessObjects.Payments.Payment> payments)
        {
            var sb = new StringBuilder();

            sb.AppendLine(ModuleContext.LanguageContext.Translate(1670));

            foreach (var payment in payments)
            {
                sb.AppendLine(string.Format(ModuleContext.LanguageContext.Translate(1671), payment.ServiceID, payment.PayAmount.ToString("F")));

                if (payment.Properties != null)
                {
                    foreach (var property in payment.GetParameterDictionary())
                    {
                        var key = TerminalParameterLocalizer.Localize(property.Key);
                        var value = property.Value;
                        sb.AppendFormat("\t{0}: {1}\r\n", key, value);
                    }
                }
            }

            UIDispatcher.ShowTextMessageBox(sb.ToString(), 30, true, false, true);
        }

        /// <summary>
        /// Lists the selected items that failed validation by service name and amount (a missing
        /// amount shows as 0.00) with their variables, followed by a translated footer; accepting
        /// this box reaches DialogAccept, which pays the rest.
        /// </summary>
        private void ShowNotValidatedServices(IEnumerable<IClientService> payments)
        {
            var sb = new StringBuilder();

            sb.AppendLine(ModuleContext.LanguageContext.Translate(1673));

            foreach (var payment in payments)
            {
                sb.AppendLine(string.Format(ModuleContext.LanguageContext.Translate(1671), payment.Service.Name, (payment.UserMoneyInput ?? 0).ToString("N2")));

                if (payment.Properties != null)
                {
                    foreach (var property in ((IClientServiceConvertible)payment).Variables)
                    {
                        var key = TerminalParameterLocalizer.Localize(property.Name);
                        var value = property.Value;
                        sb.AppendFormat("{0} {1}\r\n", key, value);
                    }
                }
            }

            sb.AppendLine(ModuleContext.LanguageContext.Translate(1674));

            UIDispatcher.ShowTextMessageBox(sb.ToString(), 30, true, false, true);
        }

        private void ValidateInner()
        {
            UIDispatcher.ShowValidationWindow();

            Run.OnBackgroundThread(() =>
            {
                // Only user-selected items are sent to RequisitesValidator.
                foreach (var p in Paging.AllItems.Where(o => o.ClientService.IsUserSelected))
                {
                    var result = RequisitesValidator.Validate(p.ClientService);

                    if (result == null)
                    {
                        // A null result leaves the item's flags unchanged.
                        continue;
                    }

                    // A failed check or an earlier payment deselects the item; a paid-before item
                    // that passes stays validated.
                    if (!result.ValidateResult || (p.ClientService.IsPaidBefore ?? false))
                    {
                        p.ClientService.IsUserSelected = false;
                    }

                    // The validator's result is written to both the service and the list item.
                    p.ClientService.IsValid = p.IsValidated = result.ValidateResult;
                }

                ListChanged = false;

                // Asks WPF to re-query CanExecute on the UI thread so the Next button reflects the
                // new flags.
                Run.OnUiThread(null, CommandManager.InvalidateRequerySuggested, DispatcherPriority.Send);

                if (_needPay)
                {
                    ShowValidationResult();
                }
                else
                {
                    // When no payment was requested, the keyboard opens on the UI thread for the
                    // last item without an amount.
                    var lastService = this.Paging?.AllItems?.LastOrDefault(x => !x.ClientService.UserMoneyInput.HasValue);
                    if (lastService != null)
                    {
                        Run.OnUiThread(null, () => MoneyCashClick(lastService), DispatcherPriority.Normal);
                    }
                }

                ModuleContext.ClientServiceManager.WaitValidationAd();

                // The validation window opened at the start closes only after WaitValidationAd
                // returns.
                UIDispatcher.CloseDialogWindow();
            }, 2);
        }

        private void DeleteClientService(object param)
        {
            var item = param as PaymentItem;

            if (item == null)
            {
                return;
            }

            // With one item left, delivery mode is cleared on it and its amount reset, since
            // change needs two items.
            Paging.AllItems.Remove(item);
            IsChangeEnabled = Paging.AllItems.Count() > 1;

            if (!IsChangeEnabled)
            {
                var service = Paging.AllItems.FirstOrDefault();
                if (service != null && service.ClientService.IsDelivery)
                {
                    service.ClientService.IsDelivery = false;
                    service.ClientService.UserMoneyInput = null;
                }
            }
        }

        /// <summary>
        /// Pays the selected items: it keeps the unselected ones for a later rebuild, trims the
        /// context, sets the validated flag and opens the payment receiving page. Exceptions are
        /// only logged.
        /// </summary>
        private void PayValidatedServices()
        {
            try
            {
                if (Paging.AllItems.IsEmpty())
                {
                    UIDispatcher.ShowTextMessageBox(1681, 30, true);
                    return;
                }

                var notSelected = Paging.AllItems.Where(x => !x.ClientService.IsUserSelected);

                if (notSelected != null && notSelected.Any())
                {
                    // A list copy is stored, so later edits to Paging do not alter the saved set.
                    ClientServiceManager.GlobalVariables.SetValue("PaymentBatchNotSelectedServices", notSelected.ToList());
                }

                var servicesToPay = Paging.AllItems.Except(notSelected).Select(x => x.ClientService);

                // The context keeps only services that are being paid.
                ClientServiceContext.RemoveServicesWhere(x => !servicesToPay.Contains(x));


                ClientServiceManager.GlobalVariables.SetValue("PaymentBatchValidated", true);
                UIDispatcher.LoadPaymentReceivePage();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void ShowValidationResult()
        {
            Run.OnUiThread(this, () =>
            {
                // Runs on the UI thread. No invalid selection pays; invalid selections equal to
                // the whole list count show a generic message; otherwise the list is shown. For
                // example, with 3 items and 1 invalid selected, the list appears; with 3 of 3
                // invalid, the message appears.
                var invalidServices = Paging.AllItems.Where(x => !x.IsValidated && x.ClientService.IsUserSelected).Select(x => x.ClientService).ToArray();

                if (invalidServices.Length == 0)
                {
                    PayValidatedServices();
                }
                else if (invalidServices.Length == Paging.AllItems.Count)
                {
                    UIDispatcher.ShowTextMessageBox(1672, 30, true);
                }
                else
                {
                    ShowNotValidatedServices(invalidServices);
                }
            }, DispatcherPriority.Normal);
        }

        private void PayServicesExecute(object obj)
        {
            ValidationInProgress = true;

            // An edited list is validated again with _needPay set; an unchanged list is judged on
            // its stored results.
            if (ListChanged)
            {
                _needPay = true;

                ValidateInner();
            }
            else
            {
                ShowValidationResult();
            }

            ValidationInProgress = false;
        }

        private bool CanExecuteNextButtonCommand(object obj)
        {
            if (Paging == null)
            {
                return false;
            }

            // A selected item blocks Next if it is not validated, or if it has no amount and is
            // not the change item.
            var incorrectServices = Paging.AllItems.Where(x => (!x.IsValidated || (!x.ClientService.UserMoneyInput.HasValue && !x.ClientService.IsDelivery)) && x.ClientService.IsUserSelected).Select(x => x.ClientService).ToArray();

            return !ValidationInProgress && incorrectServices.Length == 0 && SelectedServicesAmount != 0;
        }

        private void ChangeCommandClick(object param)
        {
            var service = (param as PaymentItem)?.ClientService;

            if (service == null)
            {
                return;
            }

            // Clicking the change item again clears delivery mode on every item and restores
            // amounts. Otherwise any existing change item is reset and the clicked item becomes
            // the only change item, unless it has a real fixed price.
            if (service.IsDelivery)
            {
                Paging.AllItems.Foreach(x =>
                {
                    if (x.ClientService.IsDelivery)
                    {
                        x.ClientService.RestoreCashAndInputMoney(true, true);
                    }
                    x.ClientService.IsDelivery = false;
                });
                service.RestoreCashAndInputMoney(true, true);

                return;
            }

            Paging.AllItems.Foreach(x =>
            {
                if (x.ClientService.IsDelivery)
                {
                    x.ClientService.RestoreCashAndInputMoney(true, true);
                }
                x.ClientService.IsDelivery = false;
            });
            // Clearing input and cash first means the change item starts with no amount of its
            // own.
            service.UserMoneyInput = null;
            service.UserMoneyCash = null;

            // A real fixed-price item cannot be the change item; its amounts are restored instead.
            if (service.IsFixedPriceReal)
            {
                service.IsDelivery = false;

                service.RestoreCashAndInputMoney(true, true);

                return;
            }

            service.IsDelivery = true;
            ListChanged = true;
        }

        private void MoneyCashClick(object parameter)
        {
            var item = parameter as PaymentItem;
            if (item == null)
            {
                return;
            }

            // Fixed-price items and the change item get no keyboard, because their amount is not
            // user input.
            if (!item.ClientService.IsFixedPriceReal && !item.ClientService.IsDelivery)
            {
                UIDispatcher.ShowMoneyInputKeyboard(item.ClientService, null, null, null, null, false);
                ListChanged = true;
            }
        }

        private void RepeatPaymentClick(object parameter)
        {
            var item = parameter as PaymentItem;
            if (item == null)
            {
                return;
            }

            // The message box may change the item, so the list is marked changed and Next
            // validates again.
            UIDispatcher.ShowRepeatPaymentMessageBox(item.ClientService);
            ListChanged = true;
        }

        private void OpenReceiptClick(object parameter)
        {
            var paymentItem = parameter as PaymentItem;
            if (paymentItem == null)
            {
                return;
            }

            UIDispatcher.ShowValidationWindow();

            Run.OnBackgroundThread(() =>
            {
                try
                {
                    // A cached receipt model is reused; otherwise receipts are fetched for every
                    // service that has a LastPayId and matched back by PayId.
                    var printPaymentsModel = ClientServiceManager.GlobalVariables.ValueFor<PrintPaymentsModel>("PrintPaymentsModel");
                    if (printPaymentsModel == null)
                    {
                        var serviceItems = Mapper.Map<IEnumerable<IClientService>, IEnumerable<Garvifen.BusinessObjects.Payments.Payment>>(ModuleContext.ClientServiceManager.ClientServices).Where(p => p.LastPayId.HasValue).ToList();
                        var receipts = ModuleContext.PaymentsReceiver.GetPaymentCheck(serviceItems.Select(x => x.LastPayId.Value).ToArray());

                        // With no receipts returned, nothing is cached and the unavailable message
                        // is shown below.
                        if (receipts != null)
                        {
                            serviceItems.ForEach(p =>
                            {
                                p.PayID = p.LastPayId.Value;
                                var receipt = receipts.FirstOrDefault(r => r.PayId == p.PayID);
                                p.Receipt = receipt?.Receipt;
                                p.ReceiptPrintingAllowed = receipt?.AllowPrint ?? false;
                            });

                            // WaitValidationAd runs after the receipts are matched and before the
                            // model is cached.
                            ModuleContext.ClientServiceManager.WaitValidationAd();

                            printPaymentsModel = new PrintPaymentsModel
                            {
                                CheckType = CheckType.Original,
                                Payments = serviceItems
                            };
                            ClientServiceManager.GlobalVariables.SetValue("PrintPaymentsModel", printPaymentsModel);
                        }
                    }

                    if (printPaymentsModel != null)
                    {
                        // The popup opens on the UI thread, focused on the clicked item's last pay
                        // id.
                        Run.OnUiThread(null, () => UIDispatcher.ShowReceiptPopup(printPaymentsModel, paymentItem.ClientService.LastPayId.Value),DispatcherPriority.Normal);
                    }
                    else
                    {
                        UIDispatcher.ShowInfoMessageBox("Послуга недоступна", 20, true, true, false, null, true, null, null, false);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                    UIDispatcher.ShowInfoMessageBox("Послуга недоступна", 20, true, true, false, null, true, null, null, false);
                }
            }, 2);
        }

        private static bool CanMoneyCashClickExecute(object parameter)
        {
            var item = parameter as PaymentItem;
            if (item == null)
            {
                return false;
            }

            // Enables the money button only for validated items with no real fixed price;
            // MoneyCashClick also checks the delivery state.
            return !item.ClientService.IsFixedPriceReal && item.IsValidated;
        }
    }
}
