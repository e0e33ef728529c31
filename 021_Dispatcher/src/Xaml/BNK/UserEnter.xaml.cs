namespace Dispatcher.Xaml.BNK
{
    using System.Windows;
    using System.Windows.Input;

    using Controls;
    using Controls.Commands;
    using Context;
    using Dispatcher.Commands;
    using Dispatcher.Xaml.CombinatedCreditCard;

    using global::Utilities;

    using Helpers;

    /// <summary>
    /// Entry page of the IBAN payment service: the recipient's IBAN. The input takes the service's
    /// "IbanEnter" settings, the ones the combined card/IBAN page reads for this service. An IBAN
    /// handed in as "iban" (by the combined page, or kept from an earlier pass) is shown; from the
    /// combined page a valid one goes straight on. Next stores it and opens BNK/IbanEnterPage for
    /// the other requisites.
    /// </summary>
    public partial class UserEnterClass : Page
    {
        /// <summary>Digits of the IBAN after "UA".</summary>
        private const int IbanDigitsCount = 27;

        public ICommand NextCommand { get; }

        public ICommand BackCommand { get; }

        public UserEnterClass()
        {
            NextCommand = new RelayCommand(o => GoNext("UA" + IbanEnter.TextWithoutMask));
            BackCommand = new RelayCommand(o => WindowCommands.LoadPreviousPage.Execute(o));
            InitializeComponent();

            var serviceId = ClientServiceContext.CurrentServiceID;
            IbanEnter.DisplayPattern = ModuleContext.ServiceDictionary.GetValue<string>(serviceId, "IbanEnter", "DisplayPattern");
            IbanEnter.FullMask = ModuleContext.ServiceDictionary.GetValue<string>(serviceId, "IbanEnter", "FullMask");
            IbanEnter.CompleteMask = ModuleContext.ServiceDictionary.GetValue<string>(serviceId, "IbanEnter", "CompleteMask");
            IbanEnter.ProcessMask = ModuleContext.ServiceDictionary.GetValue<string>(serviceId, "IbanEnter", "ProcessMask");

            var iban = Variables.ValueFor<string>("iban");
            if (!string.IsNullOrEmpty(iban))
            {
                IbanEnter.Text = iban.StartsWith("UA") ? iban.Substring(2) : iban;
            }
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();
            if (CombinedPageAutoNext.Consume())
            {
                // As on the card and phone pages reached from the combined page: a valid IBAN goes
                // on once the page has loaded, otherwise the validation window is closed for entry.
                var iban = Variables.ValueFor<string>("iban");
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    if (iban?.Length == IbanDigitsCount + 2 && AccountsValidator.ValidateBankAccount(iban))
                    {
                        GoNext(iban);
                        return;
                    }
                    UIDispatcher.CloseDialogWindow();
                }));
            }
        }

        private void GoNext(string iban)
        {
            // An incomplete number is ignored; a wrong checksum is reported and the customer stays.
            if (iban.Length != IbanDigitsCount + 2)
            {
                return;
            }

            if (!AccountsValidator.ValidateBankAccount(iban))
            {
                UIDispatcher.ShowInfoMessageBox(2411);
                return;
            }

            UserVariables["iban"] = iban;
            UIDispatcher.LoadPage("BNK/IbanEnterPage");
        }
    }
}
