/*
 * Drives the page that lists the current client service's communal utilities, shown four per page,
 * and takes the payer from picking utilities to validation and payment. Initialize loads a
 * CommunalInfo that is shared by reference with the current item's CommunalInfoContext, either
 * reused or rebuilt from the hidden "communal_template" JSON variable, and then wires the
 * commands. Each selection change or closed dialog recomputes the totals and the CanNext gate.
 * Next writes the chosen utilities back into the template and starts
 * "communal_properties_validation". A successful validation result turns those utilities into
 * client services and opens either the summary or the multiple-services page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AutoMapper;
using Dispatcher;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Primitive;
using Dispatcher.Converters;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Communal.Helpers;
using Dispatcher.Xaml.PersonalArea.Factories;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.CommunalProperties.DTO;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Garvifen.Dispatcher.Infrastructure;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Communal.ViewModels
{
    public class CommunalItemsListViewModel : PageVM, IInitializableModel, IValidationInvoker
    {
        /// <summary>
        /// Page size handed to PagingItems, so each page shows at most four utility rows.
        /// </summary>
        private const int ItemsOnPage = 4;
        /// <summary>
        /// After LoadInfo this is the same object as CurrentItem.CommunalInfoContext, so changes
        /// made through either reference are seen by both.
        /// </summary>
        private CommunalInfo _communalInfo;
        private PagingItems<CommunalUtility> _pagingUtilities;
        private List<PayerInfo> _payerInfos;
        private bool _needEnterPeriod;
        /// <summary>
        /// Static and filled lazily by ServiceInfoProvider, so every instance of this page shares
        /// one resolved manager.
        /// </summary>
        private static IDBServiceManager _dbServiceManager;

        public bool CanBeVerified => ModuleContext.ClientServiceManager.CanBeVerified;

        public PagingItems<CommunalUtility> PagingUtilities
        {
            get => _pagingUtilities;
            private set
            {
                if (Equals(_pagingUtilities, value))
                    return;
                _pagingUtilities = value;
                NotifyPropertyChanged();
            }
        }

        public List<PayerInfo> PayerInfos
        {
            get => _payerInfos;
            set
            {
                if (value == _payerInfos) return;
                _payerInfos = value;
                NotifyPropertyChanged();
            }
        }

        public bool NeedEnterPeriod
        {
            get => _needEnterPeriod;
            set
            {
                if (value == _needEnterPeriod) return;
                _needEnterPeriod = value;
                NotifyPropertyChanged();
            }
        }

        public ICommand BackServicesCommand { get; set; }


        public ICommand SelectUtilityToPay { get; private set; }
        public ICommand ShowCommissions { get; private set; }

        public ICommand EnterPeriod { get; private set; }

        public ICommand NextCommand { get; private set; }

        public ICommand BackCommand { get; private set; }

        /// <summary>
        /// False before Initialize has created PagingUtilities; after that, true when any row is
        /// flagged as the rest (change) service.
        /// </summary>
        public bool ContainsChangeService => PagingUtilities?.AllItems.Any(x => x.IsRest) ?? false;

        public RelayCommand MoneyCashCommand { get; set; }
        /// <summary>
        /// Set only in NotifyServiceChagnged; NextCommand and ShowCommissions both read it through
        /// CanExecuteNextCommand.
        /// </summary>
        protected bool CanNext { get; private set; }

        /// <summary>
        /// Rebuilds the info from the "communal_template" string variable, or returns an empty
        /// CommunalInfo when that variable is null or empty.
        /// </summary>
        private CommunalInfo GetCommunalInfo()
        {
            var communalTemplateFromJsonValue = ClientServiceManager.CurrentItem.Variables.ValueFor<string>("communal_template"); 
            if (!string.IsNullOrEmpty(communalTemplateFromJsonValue))
            {
                var communalTemplate = JsonConvert.DeserializeObject<CommunalTemplate>(communalTemplateFromJsonValue);
                var result = AutoMapper.Mapper.Map<CommunalTemplate, CommunalInfo>(communalTemplate);
                result?.CommunalUtilities?.ForEach(x =>
                {
                    // A row starts selected only when its amount is above zero, so an amount of 0
                    // or null leaves it unselected.
                    x.UtilityToPay = x.PayAmount > 0;
                    var service = x.ServiceId == 0
                        ? null
                        : Context.DBContext.ServiceManager.GetServiceInfo(x.ServiceId);
                    // UtilityService stays null when ServiceId is 0 or the lookup finds nothing;
                    // CalculateCommissionSum then falls back to the current item's cash
                    // commission.
                    x.UtilityService = service != null ? x.ServiceId == 0 ? null : ClientServiceManager.CreateVariable(service) : null;
                });
                return result;
            }
            return new CommunalInfo();
        }

        // Инициализация окна
        public void Initialize()
        {
            // Must run first, because the paging list below reads CommunalInfoContext and
            // NotifyServiceChagnged reads _communalInfo, and LoadInfo sets both.
            LoadInfo();
            // Pages over the same list object as _communalInfo, so edits to a row show up in both.
            PagingUtilities = new PagingItems<CommunalUtility>(ClientServiceManager.CurrentItem.CommunalInfoContext.CommunalUtilities, ItemsOnPage);
            PayerInfos = _communalInfo.PayerInfos;
            ShowChooseServiceForRestPage = new RelayCommand(ShowChooseServiceForRestPageExecute);
            EnterPeriod = new RelayCommand(EnterPeriodExecute);

            // The command is created after the page may already have read the binding, so it is
            // announced here.
            NotifyPropertyChanged(nameof(EnterPeriod));
            // Computes CanNext before NextCommand exists, so the command's first CanExecute check
            // sees a current value.
            NotifyServiceChagnged();

            // Lets the page refresh itself when the period dialog or the rest-service popup
            // closes.
            UIDispatcher.DialogWindowClosed += OnDialogWindowClosed;

            NextCommand = new RelayCommand(NextCommandExecute, CanExecuteNextCommand);
            BackCommand = new RelayCommand(BackCommandExecute);
            ShowCommissions = new RelayCommand(ExecuteShowCommissionsCommand, CanExecuteNextCommand);
            SelectUtilityToPay = new RelayCommand(SelectUtilityToPayExecute);
            // The page read its bindings before this ran: an empty name has them all read again.
            NotifyPropertyChanged(string.Empty);
        }

        private void NotifyServiceChagnged()
        {
            NotifyPropertyChanged(nameof(TotalPaySum));
            NotifyPropertyChanged(nameof(TotalCommissionSum));
            NotifyPropertyChanged(nameof(ShowChooseServiceForRestPage));
            NotifyPropertyChanged(nameof(ContainsChangeService));

            //CanNext с часу введення комунальних постачальників з обов'язковим заповнненям місяця та року введено додаткову перевірку на порожні дати періоду для відсотку ожанчення лічильника 
            CanNext = _communalInfo.CommunalUtilities.Any(x => x.UtilityToPay)
                      && _communalInfo.CommunalUtilities.Where(x => x.UtilityToPay).All(x => x.CountersIsEntered) 
                      && (!_communalInfo.RequiredEnterPeriod || (_communalInfo.RequiredEnterPeriod && _communalInfo.DateFrom != null && _communalInfo.DateTo != null)); 
        }

        /// <summary>
        /// When the current item carries the "ValidationForCommunalChangeService" marker, that item
        /// is detached from the manager, loses the marker and is appended below as the rest row.
        /// </summary>
        private void LoadInfo()
        {
            IClientService validationClientService = null;
            if (ClientServiceManager.CurrentItem.HasVariable("ValidationForCommunalChangeService"))
            {
                validationClientService = ClientServiceManager.CurrentItem;
                ClientServiceManager.RemoveVariable(validationClientService);
                validationClientService.Variables.RemoveVariable("ValidationForCommunalChangeService");
            }
            
            // The context is created only once per item; later visits reuse it with the user's
            // earlier choices.
            if (ClientServiceManager.CurrentItem.CommunalInfoContext == null)
            {
                _communalInfo = ClientServiceManager.CurrentItem.CommunalInfoContext = GetCommunalInfo();
                // A freshly built context marks the item valid, which ValidationComplete later
                // checks before the single-payment path.
                ClientServiceManager.CurrentItem.IsValid = true;
            }
            else
            {
                _communalInfo = ClientServiceManager.CurrentItem.CommunalInfoContext;
            }

            
            if (validationClientService != null)
            {
                // Drops the old service rows and clears the rest flag on the others, so the new
                // row is the only one marked as rest and it starts selected.
                _communalInfo.CommunalUtilities.RemoveWhere(x => x.IsService);
                _communalInfo.CommunalUtilities.ForEach(x=>x.IsRest = false);
                _communalInfo.CommunalUtilities.Add(new CommunalUtility
                {
                    UtilityToPay = true,
                    Service = validationClientService, 
                    IsRest = true
                }); 
            }
            
            NeedEnterPeriod = _communalInfo?.NeedEnterPeriod ?? false;
        }
        
        private void OnDialogWindowClosed(
            object sender,
            EventArgs e)
        {
            // The period dialog saves the dates that a required period holds Next on.
            if (sender is PeriodEnterPage)
                NotifyServiceChagnged();
            // Only the rest-service popup changes row contents in place, so only its closing
            // refreshes the visible page.
            if (sender.GetType() != typeof(ChooseServiceForRestPopup))
                return;
            PagingUtilities.RefreshCurrentPage();
            NotifyPropertyChanged(nameof(ContainsChangeService));
        }

        /// <summary>
        /// The three totals are computed by the current item, not summed from this page's rows.
        /// </summary>
        public decimal TotalPaySumWithoutCommission => ClientServiceManager.CurrentItem.GetPaySumForCommunal();

        public decimal TotalPaySum => ClientServiceManager.CurrentItem.GetPaySumWithCommissionForCommunal();

        public decimal TotalCommissionSum => ClientServiceManager.CurrentItem.GetTotalCommissionSumForCommunal();

        /// <summary>
        /// A null amount gives zero; otherwise the row's own service sets the commission, or the
        /// item's cash commission does when the row has no service.
        /// </summary>
        private decimal CalculateCommissionSum(CommunalUtility utility)
        {
            if (utility.PayAmount == null)
                return decimal.Zero;
            return utility.UtilityService == null
                ? ClientServiceManager.CurrentItem.CommissionByCashSum(utility.PayAmount ?? decimal.Zero)
                : utility.UtilityService.GetCommissionByPaySum(utility.PayAmount ?? 0);
        }

        /// <summary>
        /// Delegates the toggle to the shared command and then recomputes totals and CanNext, so
        /// Next reacts to the new selection.
        /// </summary>
        private void SelectUtilityToPayExecute(object o)
        {
            ComunalCommands.SelectToPay.Execute(o);
            NotifyServiceChagnged();
        }

        /// <summary>
        /// These handlers are static and set in initializers, so they work before Initialize runs.
        /// </summary>
        public ICommand GoToConterEditPage { get; private set; } = new RelayCommand(GoToConterEditPageExecute);

        public ICommand GoToAmountEnterPage { get; private set; } = new RelayCommand(GoToAmountEnterPageExecute);

        public ICommand GoToDetailsPage { get; private set; } = new RelayCommand(GoToDetailsPageExecute);

        /// <summary>
        /// Initialize replaces this with a new command bound to the same handler.
        /// </summary>
        public ICommand ShowChooseServiceForRestPage { get; private set; } =
            new RelayCommand(ShowChooseServiceForRestPageExecute);

        private static void GoToConterEditPageExecute(object o)
        {
            ComunalCommands.GoToCounterEditPage.Execute(o);
        }


        private static void GoToAmountEnterPageExecute(object o)
        {
            ComunalCommands.GoToAmountEnterPage.Execute(o);
        }

        private static void GoToDetailsPageExecute(object o)
        {
            ComunalCommands.GoToDetailsPage.Execute(o);
        }

        private static void ShowChooseServiceForRestPageExecute(object o)
        {
            UIDispatcher.ShowMessageBox(new ChooseServiceForRestPopup(null), 60);
        }

        /// <summary>
        /// Runs only while CanNext holds; the validation result comes back through
        /// InvokedValidationFinished.
        /// </summary>
        private void NextCommandExecute(object obj)
        {
            ClientServiceContext.IsMultiService = true;
            // The fixed price excludes commission, as TotalPaySumWithoutCommission comes from
            // GetPaySumForCommunal.
            ClientServiceManager.CurrentItem.SetFixedPrice(TotalPaySumWithoutCommission);
            // Saves the selected and always-sent rows so that validation and later pages read the
            // current choices.
            ClientServiceManager.CurrentItem["communal_template", VariableType.Hidden] = GetCurrentCommunalJson();
            
            ClientServiceManager.CurrentItem.SetValue("CommunalValidated", true);
            var requestParam = new ValidationParam("communal_properties_validation")
            {
                ShowValidationScreen = true
            };
            RequisitesValidator.BeginValidate(requestParam);
        }

        /// <summary>
        /// Clears the context and the template, so LoadInfo on this item next time takes
        /// GetCommunalInfo's empty branch unless the template is set again.
        /// </summary>
        private void BackCommandExecute(object obj)
        {
            
            ClientServiceManager.CurrentItem.CommunalInfoContext = null;
            ClientServiceManager.CurrentItem.Variables.RemoveVariable("communal_template");
            ClientServiceManager.CurrentItem.Variables.RemoveVariable("CommunalValidated");
            ClientServiceManager.CurrentItem.IsValid = false;
            WindowCommands.LoadPreviousPage.Execute(obj);
        }

        private static void ExecuteShowCommissionsCommand(object o)
        {
            UIDispatcher.ShowMessageBox(new CommunalCommissionPopup(), 60);
        }
        
        /// <summary>
        /// Converts each selected row into a client service, keyed by its ServiceId.
        /// </summary>
        public void ValidationComplete()
        {
            var services = _communalInfo.CommunalUtilities.Where(o => o.UtilityToPay)
                .Select(o => new KeyValuePair<int, IClientService>(
                    o.ServiceId,
                    ClientServiceConverter.ConvertCommunalToClientService(o, true, PaymentSource.Cash, null, ClientServiceManager.CurrentItem.Variables)));

            // A row that has a real ServiceId but failed to convert stops the flow with message
            // box 1912 and leaves the user on this page.
            if (services.Any(x => x.Key != 0 && x.Value == null))
            {
                Logger.Warn("Не всі сервіси конвертовано, не можемо йти на оплату.");
                UIDispatcher.ShowInfoMessageBox(1912, 20);
                return;
            }

            var result = services.Select(x => x.Value).ToList();
            // When no row produced a service and the item is valid, the single current item is
            // paid directly.
            if (result.All(x => x == null) && ClientServiceManager.CurrentItem.IsValid)
            {
                ClientServiceManager.CurrentItem["communal_template", VariableType.Hidden] = GetCurrentCommunalJson(); //to persist counter changes
                UIDispatcher.LoadSummaryOrReceivePaymentPage();
            }
            else
            {
                // Only if the page's variables hold a communal_template entry does each converted
                // service get its own template.
                if (Variables.Variables.Any(x => x.Name == "communal_template"))
                {
                    foreach (var service in result)
                    {
                        if (service == null) continue;
                        // Each service's template is built from its own rows; if it has none,
                        // GetCurrentCommunalJson falls back to this page's selected rows.
                        service["communal_template", VariableType.Hidden] = GetCurrentCommunalJson(service?.CommunalInfoContext?.CommunalUtilities);
                    }
                }
                PayCommandsFactory.LoadMultipleServicesPageCommandExecute(result)(null);
            }
        }

        public bool CanExecuteNextCommand(object o)
        {
            return CanNext;
        }
        
        
        /// <summary>
        /// Matches only the request type that NextCommandExecute starts.
        /// </summary>
        public bool IsInvoker(string requestType)
        {
            var types = new[] {"communal_properties_validation" };
            return types.Contains(requestType);
        }

        /// <summary>
        /// A failed validation does nothing here, and the user stays on the page.
        /// </summary>
        public void InvokedValidationFinished(string requestType, bool validationFailed = false)
        {
            if (!validationFailed)
                this.ValidationComplete();
        }
        
        /// <summary>
        /// A list passed in is serialized as given. Without one, rows that are selected or
        /// AlwaysSend are kept; for example, with one selected row, one unselected AlwaysSend row
        /// and one row that is neither, two rows are written.
        /// </summary>
        private string GetCurrentCommunalJson(List<CommunalUtility> utilities = null)
        {
            var communalUtilities = utilities ?? _communalInfo.CommunalUtilities
                .Where(o => o.UtilityToPay || o.AlwaysSend)
                .ToList();
            // Only these three fields are copied into the new CommunalInfo, so the others keep
            // their defaults before mapping.
            var communalTemplate = AutoMapper.Mapper.Map<CommunalInfo, CommunalTemplate>(new CommunalInfo
            {
                ConvertToClientServices = _communalInfo.ConvertToClientServices,
                PayerInfos = _communalInfo.PayerInfos,
                CommunalUtilities = communalUtilities
            });
            return JsonConvert.SerializeObject(communalTemplate);
        }

        private void EnterPeriodExecute(object o)
        {
            // Passes the shared instance, which is the one CanNext checks for DateFrom and DateTo.
            ComunalCommands.GoToEnterPeriodPage.Execute(_communalInfo);
        }

        /// <summary>
        /// Resolved on first access and then cached in the static field.
        /// </summary>
        protected static IDBServiceManager ServiceInfoProvider =>
            _dbServiceManager ?? (_dbServiceManager = DependencyManager.Resolve<IDBServiceManager>());
    }
}
