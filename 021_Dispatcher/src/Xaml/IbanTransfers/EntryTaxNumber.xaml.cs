/*
 * Page where the customer enters a tax number for an IBAN transfer. The constructor wires Next and
 * configures the PayerInn input from the current service's settings. When the customer presses
 * Next, which NextButtonEnabled enables, the page may check the number first. It then stores
 * EnteredValue as the client variable "recipient_inn", clears the "need_show_tax_num_enter_page"
 * flag and restarts requisites validation.
 */
using Dispatcher.Controls;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Interfaces.DB;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.MoneyTransfer.Iban;
using System.Windows.Input;
using Interfaces.DB.Enums;
using Utilities;
using Utilities.ExtensionHelpers;
using KioskPropertyKeys = Interfaces.DB.Enums.KioskPropertyKeys;

namespace Dispatcher.Xaml.IbanTransfers
{
    /// <summary>
    /// Логика взаимодействия для EnterTaxNumber.xaml
    /// </summary>
    public partial class EnterTaxNumber : Page
    {
        /// <summary>
        /// The kiosk property is read once per process and cached in the static field. All
        /// instances share that value, and later changes to the property are not picked up. A null
        /// or empty property counts as "1", which turns the check on; any value other than "1",
        /// such as "0", turns it off.
        /// </summary>
        protected bool CheckInnInIbanTransfers => (_checkInnInIbanTransfers ?? (_checkInnInIbanTransfers = KioskData.GetKioskProperty(KioskPropertyKeys.KeyMoneyTransferInnCheck).ForceDefaultIfNullOrEmpty("1") == "1")).Value;
        private static bool? _checkInnInIbanTransfers;
        
        private IDBKioskData kioskData;
        private IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());


        public ICommand NextCommand { get; }

        private string _enteredValue;
        public string EnteredValue
        {
            get { return _enteredValue; }
            set {
                    // Assigning an equal value returns early, so no change notification is raised.
                    if(_enteredValue == value)
                    {
                        return;
                    }
                    _enteredValue = value;
                    NotifyPropertyChanged(nameof(EnteredValue));
                }
        }

        public EnterTaxNumber()
        {
            // Assigned before InitializeComponent because the property raises no change
            // notification, so any binding built during component setup must find it already set.
            NextCommand = new RelayCommand(ExecuteNext, CanExecuteNext);
            InitializeComponent();

            // The tax number input takes the service's settings for it, as IbanEnter's IBAN does;
            // Next follows its IsComplete through NextButtonEnabled (bound in the XAML).
            var serviceId = ClientServiceContext.CurrentServiceID;
            PayerInn.DisplayPattern = ServiceDictionary.GetValue<string>(serviceId, "PayerInn", "DisplayPattern");
            PayerInn.CompleteMask = ServiceDictionary.GetValue<string>(serviceId, "PayerInn", "CompleteMask");
            PayerInn.ProcessMask = ServiceDictionary.GetValue<string>(serviceId, "PayerInn", "ProcessMask");
        }

        private void ExecuteNext(object args)
        {
            // If the check fails, the customer sees an info message and stays on the page, and
            // nothing is stored.
            if (CheckInnInIbanTransfers && !GovCodesValidator.CheckIfInnInStrValid(PayerInn.Text))
            {
                Helpers.UIDispatcher.ShowInfoMessageBox(
                    2878,
                    7,
                    addToCounter: true);
                return;
            }

            ClientService.SetValue(
                "recipient_inn",
                EnteredValue,
                Garvifen.BusinessObjects.VariableType.Client);
            ((IClientServiceConvertible)ClientService).Variables.RemoveVariable("need_show_tax_num_enter_page");

            RequisitesValidator.BeginValidate();
        }
        private bool CanExecuteNext(object args)
        {
            return NextButtonEnabled;
        }
    }
}
