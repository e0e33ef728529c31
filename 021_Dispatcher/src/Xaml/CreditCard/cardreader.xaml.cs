/*
 * Card reader page and its view model. The page closes the kiosk lock on initialisation, takes its
 * view model from VariableCachedData, and returns to the default page when its dialog is rejected.
 * The view model handles a card already in the reader at Initialize, or one inserted later. In
 * both cases it writes the card number and a formatted balance and validity line into the current
 * service item, then runs Next. Next goes through the phone-number check and then starts
 * requisites validation. Initialize subscribes to the payments receiver's CardInserted event and
 * Dispose unsubscribes, so the two calls belong together.
 */
namespace Dispatcher.Xaml.CreditCard
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Dispatcher.Context;
    using Dispatcher.Controls;
    using Dispatcher.Controls.Base;
    using Dispatcher.Controls.Commands;
    
    using Garvifen.BusinessObjects;
    
    using Interfaces;
    using Dispatcher.Helpers;
    /// <summary>
    /// Interaction logic for CardReader.xaml
    /// </summary>
    public partial class CardReaderClass : Page
    {
        public CardReaderClass()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            RequisitesValidator.CloseKioskLock();

            // One instance serves as both InitializeOnLoad and DataContext, so initialisation and
            // bindings share it.
            this.InitializeOnLoad = VariableCachedData.ModelFor<CardReaderVM>();
            this.DataContext = this.InitializeOnLoad;
        }

        protected override void DialogReject(object sender)
        {
            // Rejecting the dialog goes to the default page with service instead of the previous
            // page.
            UIDispatcher.LoadDefaultPageWithService();
        }
    }

    public class CardReaderVM : PageVM, IInitializableModel, IDisposable
    {
        private string _content = string.Empty;

        private bool _isComplete;

        private bool _isAgreed;

        private ICommand _nextCommand;

        private string _enteredValue;

        public CardReaderVM()
        {
            this.IsAgreed = true;
        }

        public int PayMethod => PageVM.ClientServiceContext.PayMethod;

        public string Content
        {
            get
            {
                return this._content;
            }

            set
            {
                // An equal value returns before DisplayData, EnteredValue or notification are
                // touched.
                if (this._content == value)
                {
                    return;
                }

                this._content = value;
                // A change fans out to DisplayData and to EnteredValue, whose setter in turn
                // writes AccountNumber.
                this.DisplayData = value;
                this.EnteredValue = value;
                this.NotifyPropertyChanged("Content");
            }
        }

        public string EnteredValue
        {
            get
            {
                return this._enteredValue;
            }

            set
            {
                if (this._enteredValue == value)
                {
                    return;
                }

                this._enteredValue = value;
                AccountNumber = value;
                this.NotifyPropertyChanged("EnteredValue");
            }
        }

        public int CurrentServiceId => ClientServiceContext.CurrentServiceID;

        public bool IsComplete
        {
            get
            {
                return this._isComplete;
            }

            set
            {
                if (this._isComplete == value)
                {
                    return;
                }

                this._isComplete = value;
                this.NotifyPropertyChanged("IsComplete");
            }
        }

        public bool IsAgreed
        {
            get
            {
                return this._isAgreed;
            }

            set
            {
                if (this._isAgreed == value)
                {
                    return;
                }

                this._isAgreed = value;
                this.NotifyPropertyChanged("IsAgreed");
            }
        }

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext));

        private bool CanExecuteNext(object o)
        {
            // Besides completeness and agreement, Next needs a card present in the reader. A
            // missing receiver or card reader counts as no card.
            return this.IsComplete && this.IsAgreed && (ModuleContext.PaymentsReceiver?.CardReader?.Device.HasCard ?? false);
        }

        private void ExecuteNext(object o)
        {
            UIDispatcher.CheckIfNeedEnterPhoneNumber(
                () =>
                    {
                        RequisitesValidator.BeginValidate();
                    });
        }

        public void Initialize()
        {
            // A card already in the reader is applied and Next runs immediately, before the event
            // subscription below.
            if (ModuleContext.PaymentsReceiver?.CardReader?.Device.HasCard ?? false)
            {
                this.UpdateCardInfo(ModuleContext.PaymentsReceiver.CardReader.Device.CurrentCard);
                NextCommand.Execute(this);
            }

            var paymentsReceiver = ModuleContext.PaymentsReceiver;
            if (paymentsReceiver != null)
            {
                paymentsReceiver.CardInserted += OnCardInserted;
            }
        }

        private void OnCardInserted(object sender, CommandResult<CardData> e)
        {
            // Every insert overwrites the stored number and display line and tries to advance
            // straight away.
            UpdateCardInfo(e.Value);
            NextCommand.Execute(this);
        }

        private void UpdateCardInfo(CardData cardData)
        {
            ClientServiceManager.CurrentItem["acc_number", VariableType.Local] = cardData.Number;
            // The translated text with id 1988 is used as the format string, with the balance as
            // {0} and the validity date as {1}.
            ClientServiceManager.CurrentItem["_display_data_"] =
                string.Format(ModuleContext.LanguageContext.Translate(1988), cardData.Balance, cardData.ValidTill);
        }

        public void Dispose()
        {
            // Unsubscribes from whatever receiver is current at this moment, using the same lookup
            // as Initialize.
            var paymentsReceiver = ModuleContext.PaymentsReceiver;
            if (paymentsReceiver != null)
            {
                paymentsReceiver.CardInserted -= OnCardInserted;
            }
        }
    }
}
