/*
 * Card-number step of a payout flow. It prefills the input from a client service that already
 * holds a non-empty card_number input, or from a card inserted into the reader. Next checks the
 * number and, if it passes, loads the cash-out amount page, whose continuation opens the SMS
 * confirmation page.
 */
namespace Dispatcher.Xaml.Cashout.WelvitoCashout
{
    using System.Linq;
    using System.Windows.Input;

    using Controls.Commands;

    using Helpers;

    using Interfaces;

    using Utilities;

    public partial class WelvitoCardNumberEnter
    {
        public WelvitoCardNumberEnter()
        {
            // NextCommand has no change notification, so it is set before InitializeComponent,
            // where the XAML bindings read it.
            this.NextCommand = new RelayCommand(this.NextCommandExecute);
            this.InitializeComponent();

            // Picks the first client service having an input-type variable named card_number with
            // a non-empty value.
            var service = ClientServiceManager.ClientServices.FirstOrDefault(s => s.Variables.FirstOrDefault(v => v.VarType == Garvifen.BusinessObjects.VariableType.Input && v.Name == "card_number" && !string.IsNullOrEmpty(v.Value?.ToString())) != null);

            var cardNumber = service?.Variables.First(v => v.Name == "card_number").Value;
            if (cardNumber != null)
            {
                this.UserVariables["card_number"] = cardNumber;
                // The variable announces no change to the input's binding, and Next reads the input.
                this.SetCardNumberValue(cardNumber.ToString());
            }
        }

        protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
        {
            UIDispatcher.CardReaderOnCardInserted(e, cardData => { SetCardNumberValue(cardData.Number); });
        }

        private void SetCardNumberValue(string value)
        {
            // An empty value, such as a card read with no number, leaves the current input
            // unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            Run.OnUiThread(this, () =>
            {
                this.GroupedInput.InputText = value;
                // Makes bound commands re-query CanExecute now that the input text changed.
                CommandManager.InvalidateRequerySuggested();
            });
        }

        public ICommand NextCommand { get; set; }

        private void NextCommandExecute(object o)
        {                        
            if (!AccountsValidator.CheckCardNumber(this.GroupedInput.Text))
            {
                // An invalid number shows an info message and keeps the user on this page.
                UIDispatcher.ShowInfoMessageBox(2410, 7, true, false, null, true);

                return;
            }            

            UIDispatcher.LoadEnterCashOutAmountPage(
                obj => { UIDispatcher.LoadPage("NCP/SMSConfirm"); });
        }

    }
}
