/*
 * View model for a page where the user enters or scans an account number. Text written to Content
 * flows on to DisplayData and EnteredValue, and EnteredValue writes through to the inherited
 * AccountNumber. A parsed barcode refreshes Content from AccountNumber and, when the screen page
 * asks for it, presses NextCommand by itself. NextCommand is enabled only while IsComplete and
 * IsAgreed are both true. It runs the phone-number check before starting requisites validation.
 */
namespace Dispatcher.Xaml.Accounts {
    using System.Windows;
    using System.Windows.Input;
    using Dispatcher.Commands;
    using Dispatcher.Controls.Commands;
    using Dispatcher.Controls;
    using Dispatcher.Helpers;
    using Interfaces.ClientService;

    public class CredentialsEnterVM : PageVM {
        #region Fields

        private string _content = string.Empty;

        private string _enteredValue;

        private ICommand _nextCommand;

        private bool _isComplete;

        private bool _isAgreed;

        #endregion

        #region Properties

        public int CurrentServiceId { get { return ClientServiceContext.CurrentServiceID; } }

        public int PayMethod { get { return ClientServiceContext.PayMethod; } }

        #endregion

        #region IInputModel Members

        /// <summary>
        /// Setting Content fans out in order: DisplayData, then EnteredValue (which in turn sets
        /// AccountNumber), then the Content notification. Assigning the current value returns
        /// early, so none of these are touched.
        /// </summary>
        public string Content {
            get {
                return _content;
            }
            set {
                if (_content == value)
                    return;

                _content = value;

                DisplayData = value;

                EnteredValue = value;

                NotifyPropertyChanged("Content");
            }
        }

        public string EnteredValue {
            get {
                return _enteredValue;
            }
            set {
                if (_enteredValue == value)
                    return;

                _enteredValue = value;

                AccountNumber = value;

                NotifyPropertyChanged("EnteredValue");
            }
        }

        /// <summary>
        /// Together with IsAgreed this gates NextCommand; this class never sets it itself.
        /// </summary>
        public bool IsComplete {
            get {
                return _isComplete;
            }
            set {
                if (_isComplete == value)
                    return;

                _isComplete = value;

                NotifyPropertyChanged("IsComplete");
            }
        }

        public bool IsAgreed {
            get {
                return _isAgreed;
            }
            set {
                if (_isAgreed == value)
                    return;

                _isAgreed = value;

                NotifyPropertyChanged("IsAgreed");
            }
        }

        /// <summary>
        /// Created on first read and then reused, so every binding shares one RelayCommand
        /// instance.
        /// </summary>
        public ICommand NextCommand {
            get {
                return _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext));
            }
        }

        #endregion

        /// <summary>
        /// IsAgreed starts true, so at first only IsComplete decides whether Next is enabled. A
        /// non-empty AccountNumber is copied back into EnteredValue; Content and DisplayData are
        /// not updated by this.
        /// </summary>
        public CredentialsEnterVM()
        {
            IsAgreed = true;
            if (!string.IsNullOrEmpty(AccountNumber))
            {
                EnteredValue = AccountNumber;
            }
        }

        protected override void BarcodeParsed(object sender, BarcodeParsedEventArgs e) {
            base.BarcodeParsed(sender, e);

            Content = AccountNumber;
            // The jump is posted to the UI thread at Input priority. Command states are requeried
            // first, and Next runs only if CanExecuteNext passes at that moment; otherwise the
            // page stays open.
            if (UIDispatcher.ScreenPage.SkipPageWhenReadingBarcode) {
                Utilities.Run.OnUiThread(null, () => {
                    CommandManager.InvalidateRequerySuggested();
                    if (CanExecuteNext(null))
                        NextCommand?.Execute(null);
                }, System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private bool CanExecuteNext(object o)
        {
	        return IsComplete && IsAgreed;
        }

        private void ExecuteNext(object o)
        {
            UIDispatcher.CheckIfNeedEnterPhoneNumber(() => {
	            RequisitesValidator.BeginValidate();
            });
        }
    }
}
