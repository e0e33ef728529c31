/*
 * Page view model for the client services paid together. It shows them four per page, keeps
 * TotalSum in step with the shared ClientServiceManager.ClientServices list, and routes the Back
 * and Next buttons. The constructor subscribes to that shared list and Unload unsubscribes, so
 * every page instance must be unloaded. Initialize drops invalid services, recomputes the total,
 * and may fetch verification limits before InitializeInternal runs on the UI thread.
 * InitializeInternal either forwards past the page when editing is prohibited for every service,
 * or fills Items, whose change handler re-slices the visible page into ServiceItems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dispatcher.Commands;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Statistic;
using Network.ServiceClients.Model;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Statistic;
using Polly;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MultiplyServices.ViewModels
{
    public class MultiplyServicesViewModel : PageVM, IInitializableModel
    {
        private readonly PersonalAreaSession _personalAreaSession;
        private readonly IVerificationProcess _verificationProcess;
        private readonly IStatisticAccounter _statisticAccounter;
        public MultiplyServicesViewModel()
        {
            _statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>();
            _verificationProcess = DependencyManager.Resolve<IVerificationProcess>();
            _personalAreaSession = DependencyManager.Resolve<PersonalAreaSession>();
            ClientServiceManager.ClientServices.ListChanged += ClientServicesOnListChanged;

            // Next is enabled only when every service has an entered amount or is a delivery. An
            // empty list also enables it, since All is true on no elements.
            NextCommand = new RelayCommand(NextClick, o => ClientServiceManager.ClientServices.All(cs => cs.UserMoneyInput.HasValue || cs.IsDelivery));
            BackCommand = new RelayCommand(BackClick);
            MoneyCashCommand = new RelayCommand(MoneyCashClick, CanMoneyCashClickExecute);
            DeleteListItem = new RelayCommand(DeleteClientService);
            ChangeCommand = new RelayCommand(ChangeCommandClick);
            NextServicesCommand = new RelayCommand(x => Next(), x => CanNext);
            BackServicesCommand = new RelayCommand(x => Previous(), x => CanPrevious);
        }

        private void ChangeCommandClick(object param)
        {
            MultipleServicesCommands.SelectDelivery.Execute(param);

            // Recomputes TotalSum and GroupedTotalPayMax straight after the delivery selection has
            // run.
            ClientServicesOnListChanged(null, null);
        }

        public BindingList<object> Items { get; set; } = new BindingList<object>();
        public RelayCommand NextCommand { get; set; }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand NextServicesCommand { get; set; }
        public RelayCommand BackServicesCommand { get; set; }
        public RelayCommand DeleteListItem { get; }
        public RelayCommand MoneyCashCommand { get; set; }
        public RelayCommand ChangeCommand { get; set; }
        public bool CanNext
        {
            // Pages are zero-based. With 9 items _countPage is 3, so paging forward is allowed
            // from pages 0 and 1 only.
            get { return _currentPage < _countPage - 1; }
        }

        public bool CanPrevious
        {
            get { return _currentPage > 0; }
        }

        private decimal _totalSum;
        private const int ItemsOnPage = 4;
        /// <summary>
        /// Rounds up: 0 items give 0 pages, 4 give 1, and 5 give 2.
        /// </summary>
        private int _countPage => (int)Math.Ceiling(Items.Count / (double)ItemsOnPage);
        private int _currentPage;
        public decimal TotalSum
        {
            get { return _totalSum; }
            set
            {
                if (value == _totalSum) { return; }
                _totalSum = value;
                NotifyPropertyChanged("TotalSum");
            }
        }

        private bool _nextButtonEnabled = true;
        /// <summary>
        /// Bound to the page's NextButtonEnabled: false while no service of the list can be paid.
        /// </summary>
        public bool NextButtonEnabled
        {
            get { return _nextButtonEnabled; }
            set
            {
                _nextButtonEnabled = value;
                NotifyPropertyChanged("NextButtonEnabled");
            }
        }

        private bool _isChangeEnabled;
        public bool IsChangeEnabled
        {
            get
            {
                return _isChangeEnabled;
            }
            set
            {
                // The stored value ends up false whatever is assigned unless the pay method is
                // cash. There is no equality check, so every assignment raises the notification.
                _isChangeEnabled = value && ClientServiceContext.PayMethodType == PaymentMethodTypes.Cash.GetId();
                NotifyPropertyChanged("IsChangeEnabled");
            }
        }

        private List<object> _serviceItems = new List<object>();
        public List<object> ServiceItems
        {
            get { return _serviceItems; }
            set
            {
                if (value == _serviceItems) return;
                _serviceItems = value;
                NotifyPropertyChanged("ServiceItems");
            }
        }

        private bool _showPagingButtons;
        public bool ShowPagingButtons
        {
            get { return _showPagingButtons; }
            set
            {
                if (value == _showPagingButtons) return;

                _showPagingButtons = value;
                NotifyPropertyChanged("ShowPagingButtons");
            }
        }

        public void Initialize()
        {
            ClientServiceContext.RemoveInvalidServices();
            ClientServicesOnListChanged(null, null);
            // Counts one payment each time Initialize runs.
            _statisticAccounter.Add(StatisticTypes.PaymentCount, 1);
            // InitializeInternal is passed as the callback so it runs only after any verification
            // request. Run.OnUiThread moves it to the UI thread, where Items and the bound
            // properties are changed.
            FixVerifications(ClientServiceManager.ClientServices, () =>
            {
                Run.OnUiThread(this, InitializeInternal);
            });

        }

        private void InitializeInternal()
        {
            // An empty service list also satisfies All. The global flag keeps the skip to once: it
            // is set here and removed only in BackClick's prohibited-editing branch.
            if (ClientServiceManager.ClientServices.All(x => x.ProhibitEditingOnMultipleServicesPage)
                && !ClientServiceManager.GlobalVariables.HasVariable("SkipMultiplyServicesPageProceed"))
            {
                Logger.Info("Пропускаємо сторінку " + UIDispatcher.CurrentPage + ", так як всі сервіси із ProhibitEditingOnMultipleServicesPage = true.");
                NextClick(null);
                // The flag is set even when NextClick stops early on the money check without
                // navigating.
                ClientServiceManager.GlobalVariables.SetValue("SkipMultiplyServicesPageProceed", 1);
            }
            else
            {
                //else для предотвращения перезаписывания Item при переходе назад на страницу оплаты, если уже был добавлен сервис
                if (!ClientServiceManager.IsDefaultState)
                {
                    ClientServiceContext.RemoveInvalidServices();
                    foreach (var cs in ClientServiceManager.ClientServices)
                    {
                        // A previously stored amount is restored as the input. The cash amount is
                        // then taken from PaySumWithCommission rather than from the stored value.
                        if (cs["ClientService.UserMoneyInput"] != null)
                        {
                            cs.UserMoneyInput = (decimal)cs["ClientService.UserMoneyInput"];
                            cs.UserMoneyCash = cs.PaySumWithCommission;
                        }
                        Items.Add(cs);
                    }
                    // Change is offered only with more than one service, and only for cash,
                    // through the setter.
                    IsChangeEnabled = Items.Where(x => x is IClientService).Count() > 1;
                    // The literal 4 equals ItemsOnPage. This shows the first page slice.
                    ShowPagingButtons = Items.Count > 4;
                    ServiceItems = Items.Take(4).ToList();
                    // Subscribing after the loop keeps the adds above from triggering the page
                    // re-slice.
                    Items.ListChanged += Items_ListChanged;
                    // Opens the amount keyboard for the last service still without an amount. When
                    // every service has one, this passes null, which MoneyCashClick ignores.
                    MoneyCashClick(ClientServiceManager.ClientServices.LastOrDefault(x => !x.UserMoneyInput.HasValue));
                }
                else
                {
                    // In the default state nothing is listed, and both Next and Change are
                    // disabled.
                    NextButtonEnabled = false;
                    IsChangeEnabled = false;
                }


                NotifyPropertyChanged("Items");
                NotifyPropertyChanged("GroupedTotalPayMax");
            }
            

        }

        public override void Unload()
        {
            base.Unload();

            Items.ListChanged -= Items_ListChanged;
            ClientServiceManager.ClientServices.ListChanged -= ClientServicesOnListChanged;
            // Nulling the command and raising its notification makes the bound button drop it.
            MoneyCashCommand = null;
            ServiceItems = null;
            NotifyPropertyChanged("MoneyCashCommand");
        }

        private void Items_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Re-slices the current page after any change. For example, with 9 items, deleting the
            // one on page 2 leaves 8 items and an empty slice, so the view steps back to page 1
            // (items 4–7). On page 0 an empty list just shows an empty slice.
            List<object> newItems = Items.Skip(_currentPage * ItemsOnPage).Take(4).ToList();
            ShowPagingButtons = Items.Count > 4;
            if (newItems.Count > 0)
            {
                ServiceItems = newItems;
                return;
            }

            Previous();
        }

        private void ClientServicesOnListChanged(object sender, ListChangedEventArgs listChangedEventArgs)
        {
            // For bank card, each service adds its entered amount, or PaySumWithCommission minus
            // TotalCommSum if none, and negatives count as 0. For example, no input, 105 and 5 add
            // 100. Otherwise the cash amounts are summed, and Sum skips nulls.
            if (Dispatcher.Context.ModuleContext.ClientServiceContext.PayMethod.PayMethodType() == PaymentMethodTypes.BankCard.GetId())
            {
                TotalSum = Dispatcher.Context.ModuleContext.ClientServiceManager.ClientServices.Sum(x =>
                {
                    decimal change = x.UserMoneyInput.HasValue ? x.UserMoneyInput.Value : x.PaySumWithCommission - x.TotalCommSum;
                    if (change > 0) return change;
                    else return 0;
                });
            }
            else
            {
                TotalSum = Dispatcher.Context.ModuleContext.ClientServiceManager.ClientServices.Sum(x => x.UserMoneyCash) ?? 0;
            }
            NotifyPropertyChanged("GroupedTotalPayMax");
        }

        private void DeleteClientService(object param)
        {
            // Any parameter that is not a client service is ignored.
            var s = param as IClientService;
            if (s == null)
                return;
            ClientServiceManager.RemoveVariable(s);
            Items.Remove(param);
            UIDispatcher.ClearPageHistory();
            // With one or no item left, Change is off. A remaining delivery service becomes a
            // normal one with its amount cleared, so Next stays disabled until an amount is
            // entered.
            IsChangeEnabled = Items.Count() > 1;
            if (!IsChangeEnabled)
            {
                var cs = Items.FirstOrDefault() as IClientService;
                if (cs != null && cs != null && cs.IsDelivery)
                {
                    cs.IsDelivery = false;
                    cs.UserMoneyInput = null;
                }
            }
        }

        private void BackClick(object param)
        {
            // Checks run in order. A signed-in client, or any service from the services menu,
            // returns to the previous page with backed-up variables. The default state or an empty
            // list loads the start page. A single non-multi, non-fixed-price service goes to
            // validation without verifying.
            if (_personalAreaSession.Client != null)
            {
                UIDispatcher.GoToPreviousPage(backUppedVariables: true);
                return;
            }
            if (ClientServiceManager.ClientServices.Any(s => s.PaymentSource == PaymentSource.ServicesMenu_GarvifenRU))
            {
                UIDispatcher.GoToPreviousPage(backUppedVariables: true);
                return;
            }
            if (ClientServiceManager.IsDefaultState)
            {
                UIDispatcher.LoadStartPage();
                return;
            }
            var totalServices = ClientServiceManager.ClientServices.Count;
            if (totalServices == 0)
            {
                UIDispatcher.LoadStartPage();
                return;
            }
            if (totalServices == 1 && !ClientServiceContext.IsMultiService && !ClientServiceManager.LastItem.IsFixedPrice)
            {
                UIDispatcher.LoadValidationPage(goBackSkipVerify: true);
                return;
            }
            var isCurrentPageCommand = false;
            // Walks back from the last service. Each pass makes the last item current, then either
            // navigates (setting the flag that ends the loop) or removes that item and tries the
            // next. If the list empties first, the start page is loaded below.
            while (!isCurrentPageCommand && ClientServiceManager.ClientServices.Count > 0)
            {
                ClientServiceManager.CurrentIndex = ClientServiceManager.LastItemIndex;
                var item = ClientServiceManager.LastItem;
                // Services whose parent carries either variable are collapsed back into the parent
                // before going to the previous page.
                if (item?.ParentService?.HasVariable("communal_template") == true ||
                    item?.ParentService?.HasVariable("use_parent_service_on_back_process") == true)
                {
                    ClientServiceManager.ReplaceChildervicesWithParentService(ClientServiceManager.CurrentItem.ParentService);
                    isCurrentPageCommand = true;
                    UIDispatcher.GoToPreviousPageSkipVerification();
                    continue;
                }

                if (item.ProhibitEditingOnMultipleServicesPage)
                {
                    ClientServiceManager.ReplaceChildervicesWithParentService(ClientServiceManager.CurrentItem.ParentService);
                    isCurrentPageCommand = true;
                    // Clearing the flag lets InitializeInternal skip this page again on the next
                    // visit.
                    ClientServiceManager.GlobalVariables.RemoveVariable("SkipMultiplyServicesPageProceed");

                    // The orders-products page is only returned to when it was the previous page
                    // and the changed-products flag exists. Otherwise the service's start page is
                    // opened.
                    if (ClientServiceManager.GlobalVariables.HasVariable("ContainsChangedOrdersProducts") &&
                        UIDispatcher.PreviousPage == "MiddlewarePages/OrdersProductsList")
                    {
                        UIDispatcher.GoToPreviousPage(backUppedVariables: true);
                    }
                    else
                    {
                        UIDispatcher.GoToStartServicePageSkipVerification(item);
                    }
                }
                else
                {
                    bool? isBackProcess;
                    // The validation page is looked up for the parent service when there is one,
                    // else for the item itself.
                    var validationPage = Dispatcher.Context.ModuleContext.ClientServiceContext.GetValidationPage(item.ParentService ?? item, out isBackProcess);

                    // With no validation page, the item is marked invalid and its entry page is
                    // used instead. If that is empty too, the item is removed and the loop moves
                    // on.
                    if (string.IsNullOrEmpty(validationPage))
                    {
                        item.IsValid = false;
                        validationPage = item.EntryPage;
                    }

                    if (!string.IsNullOrEmpty(validationPage))
                    {
                        isCurrentPageCommand = true;
                        UIDispatcher.GoToPreviousPageSkipVerification();
                    }
                    else
                    {
                        ClientServiceManager.RemoveVariable(item);
                    }
                }
            }
            if (!isCurrentPageCommand)
            {
                UIDispatcher.LoadStartPage();
            }
        }

        private void NextClick(object param)
        {
            // Order matters: the money check comes first, then pending online validation, and only
            // then the summary or payment page.
            if (!ClientServiceManager.AllMoneyReceived)
            {
                UIDispatcher.ShowTextMessageBox(TextMessageBoxType.CashMaxValue);
                return;
            }
            // The variable is compared with the string form of true. When any service matches,
            // every service is marked invalid, its flag is reset to false, and validation starts
            // instead of navigating.
            if (ClientServiceManager.ClientServices.Any(cs=> cs.HasVariable("ClientService.RequireOnlineValidation", true.ToString())))
            {
                Dispatcher.Context.ModuleContext.ClientServiceManager.ClientServices.Foreach(cs=>
                {
                    cs.IsValid = false;
                    cs["ClientService.RequireOnlineValidation"] = false;
                });
                RequisitesValidator.BeginValidate();
                return;
            }
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        private static void MoneyCashClick(object parameter)
        {
            var cs = parameter as IClientService;
            if (cs == null)
                return;
            // The service becomes current even when no keyboard is shown. The keyboard condition
            // matches CanMoneyCashClickExecute.
            ClientServiceManager.CurrentItem = cs;
            if (!cs.IsFixedPriceReal && !cs.IsDelivery)
                UIDispatcher.ShowMoneyInputKeyboard();
        }

        private static bool CanMoneyCashClickExecute(object parameter)
        {
            var cs = parameter as IClientService;
            if (cs == null)
                return false;
            return !cs.IsFixedPriceReal && !cs.IsDelivery;
        }

        private void FixVerifications(IList<IClientService> clientServices, Action endTaskCallback = null)
        {
            // Limits are fetched only when some service passed verification and another that
            // allows verification has not been checked (null). Otherwise the callback runs at
            // once.
            if (clientServices.Any(cs => cs.VerificationPassed == true)
                && clientServices.Any(cs => cs.VerificationPassed == null && cs.Service.Service.VerificationAllowed))
            {
                WrapToLoadingWindow(()=>
                {
                    var response = _verificationProcess.GetLimits(clientServices);
                    // When the request reports an error but some service already passed, the error
                    // flag is flipped to false.
                    if (response.Error && clientServices.Any(cs=>cs.VerificationPassed == true))
                    {
                        response.Error = !response.Error;
                    }

                    return response;
                }, 
                response =>
                {
                    // The result handler closes the dialog and stops on missing data. Limits are
                    // applied, and Passed is called only when HandleSetVerificationLimits returns
                    // true.
                    UIDispatcher.CloseDialogWindow();
                    if (response?.Data == null)
                    {
                        Logger.Warn("Verification returned response.Data == null");
                        return;
                    }

                    if (_verificationProcess.HandleSetVerificationLimits(response))
                    {
                        _verificationProcess.Passed();
                    }
                }, endTaskCallback);
            }
            else endTaskCallback?.Invoke();
        }

        private void Previous()
        {
            // Clamps at page 0, so calling this on the first page just re-slices it.
            _currentPage = _currentPage - 1 < 0 ? 0 : _currentPage - 1;
            ServiceItems = Items.Skip(_currentPage * ItemsOnPage).Take(4).ToList();
        }

        private void Next()
        {
            // The clamp is at _countPage, not the last index. The NextServicesCommand condition
            // (CanNext) is what keeps paging below the last page, e.g. 9 items stop at page 2.
            _currentPage = _currentPage + 1 > _countPage ? _countPage : _currentPage + 1;
            ServiceItems = Items.Skip(_currentPage * ItemsOnPage).Take(4).ToList();
        }
    }
}
