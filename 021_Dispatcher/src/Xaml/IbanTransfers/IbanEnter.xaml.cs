/*
 * Page where the customer types an IBAN, either for a new transfer or to replace a linked one when
 * the "is_change_iban_process" client variable is set. IbanInfoPopup's change button sets that
 * variable. Next takes the masked text, adds the "UA" prefix, checks it with AccountsValidator and
 * stores it as "iban" or "new_iban". It then clears "need_show_iban_enter_page" and restarts
 * requisites validation. During a change, Back leads to the main menu; otherwise it goes to the
 * previous page.
 */
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Xaml.VelroTia;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.MoneyTransfer.Iban;
using Garvifen.BusinessObjects.Payments;
using Utilities;
using Utilities.ExtensionHelpers;
using System.Windows;
using Garvifen.BusinessObjects.Validation;

namespace Dispatcher.Xaml.IbanTransfers
{
    /// <summary>
    /// Логика взаимодействия для IbanEnter.xaml
    /// </summary>
    public partial class IbanEnter : Page
    {

        public ICommand NextCommand { get; }

        public ICommand BackCommand { get;}

        private string _iban;
        public string Iban
        {
            get { return _iban; }
            set
            {
                // There is no equality check, so every assignment raises a notification, even when
                // the value is the same.
                _iban = value;
                NotifyPropertyChanged(nameof(Iban));
            }
        }

        public IbanEnter()
        {
            NextCommand = new RelayCommand(ExecuteNext, CanExecuteNext);
            BackCommand = new RelayCommand(ExecuteBack);
            InitializeComponent();

            // The IBAN input takes the service's settings for it, as BNK/UserEnter does; Next
            // follows its IsComplete through NextButtonEnabled (bound in the XAML).
            var serviceId = ClientServiceContext.CurrentServiceID;
            IBAN.DisplayPattern = ServiceDictionary.GetValue<string>(serviceId, "IBAN", "DisplayPattern");
            IBAN.FullMask = ServiceDictionary.GetValue<string>(serviceId, "IBAN", "FullMask");
            IBAN.CompleteMask = ServiceDictionary.GetValue<string>(serviceId, "IBAN", "CompleteMask");
            IBAN.ProcessMask = ServiceDictionary.GetValue<string>(serviceId, "IBAN", "ProcessMask");
        }

        /// <summary>
        /// True when the variable exists with a non-null value; its content is not inspected.
        /// </summary>
        protected bool IsChangeIbanProcess => ClientService.HasNotNullVariable("is_change_iban_process");

        private void ExecuteNext(object args)
        {
            var iban = IBAN.TextWithoutMask;
            // The input holds only the part after the country code, so 27 characters plus "UA"
            // gives the 29 characters of a Ukrainian IBAN. Any other length is ignored without a
            // message.
            if (string.IsNullOrEmpty(iban) || iban.Length != 27)
                return;
            iban = $"UA{iban}";

            if (!AccountsValidator.ValidateBankAccount(iban))
            {
                // The message is shown from a background thread after WaitValidationAd returns.
                // The page stays open and nothing is stored.
                Run.OnBackgroundThread(() =>
                {
                    ModuleContext.ClientServiceManager.WaitValidationAd();
                    UIDispatcher.ShowInfoMessageBox(2411, 10,
                        addToCounter: true);
                });
                return;
            }

            // During a change the number goes to a separate variable, so the stored "iban" value
            // is not overwritten.
            var ibanPropertyName = IsChangeIbanProcess ? "new_iban" : "iban";

            ClientService.SetValue(ibanPropertyName, iban, Garvifen.BusinessObjects.VariableType.Client);
            ((IClientServiceConvertible)ClientService).Variables.RemoveVariable("need_show_iban_enter_page");

            RequisitesValidator.BeginValidate();
        }

        private bool CanExecuteNext(object args)
        {
            return NextButtonEnabled;
        }

        private void ExecuteBack(object args)
        {
            if(IsChangeIbanProcess)
            {
                WindowCommands.GoToMainMenu.Execute(args);
                return;
            }
            WindowCommands.LoadPreviousPage.Execute(args);
        }
    }
}
