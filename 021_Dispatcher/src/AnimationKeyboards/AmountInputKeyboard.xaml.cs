/*
 * Shows a popup keyboard for entering a payment amount. ShowKeyboard binds it to a text input,
 * loads that input's text into PayAmount, takes bounds and callbacks, and subscribes to MoneyBox
 * changes. The PayAmount setter recomputes the commission and the total. MoneyBox_ContentChanged
 * enforces the category and service limits. Next writes the amount back to the input and calls the
 * next callback. Back runs the close and back callbacks. Both hide the keyboard, which removes the
 * subscription added in ShowKeyboard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Interfaces.ClientService;
using Interfaces.UI.Animation;
using Interfaces.UI.Interfaces;

using Garvifen.BusinessObjects.Service;

using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Dispatcher.MessageBoxes;

using Utilities.ExtensionHelpers;

namespace Dispatcher.AnimationKeyboards
{
    public partial class AmountInputKeyboard: IAnimatableKeyboard
    {
        /// <summary>
        /// Callbacks read from the ShowKeyboard parameters; any of them may be null, so each is
        /// invoked with a null check.
        /// </summary>
        private Action _nextCallback;
        private Action _backCallback;
        private Action _closeCallback;

        private ICommand _nextCommand;
        private ICommand _backCommand;

        /// <summary>
        /// Inclusive bounds used by CanExecuteNext; ShowKeyboard sets them again on every show.
        /// </summary>
        private decimal _payMin;
        private decimal _payMax;
        private string _message;

        private ITextInput attachControl;

        public AmountInputKeyboard()
        {
            // Next runs only while CanExecuteNext holds, so with PayMin 1 and PayMax 5000 an
            // amount of 0 keeps Next disabled, while 5000 enables it.
            NextCommand = new RelayCommand(Next, CanExecuteNext);
            BackCommand = new RelayCommand(Back);
            InitializeComponent();
        }

        public ICommand NextCommand
        {
            get
            {
                return _nextCommand;
            }
            set
            {
                if (_nextCommand == value)
                    return;

                _nextCommand = value;
                NotifyPropertyChanged();
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return _backCommand;
            }
            set
            {
                if (_backCommand == value)
                    return;

                _backCommand = value;
                NotifyPropertyChanged();
            }
        }

        public decimal PayMin
        {
            get { return _payMin; }
            set
            {
                if (_payMin == value)
                    return;

                _payMin = value;
                NotifyPropertyChanged();
            }
        }

        public decimal PayMax
        {
            get { return _payMax; }
            set
            {
                if (_payMax == value)
                    return;

                _payMax = value;
                NotifyPropertyChanged();
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message == value)
                    return;

                _message = value;
                NotifyPropertyChanged();
            }
        }

        public ITextInput AttachControl
        {
            get { return attachControl; }
            // The setter reads value.Tag, so a null value throws; Message becomes the Tag text, or
            // empty when Tag is null.
            set
            {
                attachControl = value;
                Message = attachControl.Tag != null ? attachControl.Tag.ToString() : string.Empty;
            }
        }

        private decimal _payAmount;
        public decimal PayAmount
        {
            get { return _payAmount; }
            // There is no equality guard, so every assignment recomputes the commission. Without a
            // ClientService the commission is 0 and the total equals the amount; if
            // CommissionByCashSum returns 2 for 100, PaySumWithCommission becomes 102.
            set
            {
                _payAmount = value;
                CommissionByPaySum = this.ClientService?.CommissionByCashSum(value) ?? 0;
                PaySumWithCommission = value + CommissionByPaySum;
                NotifyPropertyChanged();
            }
        }

        private decimal _commissionByPaySum;
        public decimal CommissionByPaySum
        {
            get { return _commissionByPaySum; }
            set
            {
                _commissionByPaySum = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _paySumWithCommission;
        public decimal PaySumWithCommission
        {
            get { return _paySumWithCommission; }
            set
            {
                _paySumWithCommission = value;
                NotifyPropertyChanged();
            }
        }

        private bool _showCommissionsGrid;

        public bool ShowCommissionsGrid
        {
            get { return _showCommissionsGrid; }
            set
            {
                if (_showCommissionsGrid == value)
                    return;

                _showCommissionsGrid = value;
                NotifyPropertyChanged();
            }
        }

        private void Next(object commandParameter)
        {
            // With nothing attached Next does nothing. Otherwise the amount is written back and
            // the keyboard is hidden before the next callback runs.
            if (AttachControl != null)
            {
                AttachControl.Text = PayAmount.ToMoneyString();
                Logger.InfoFormat("Збереження введеної суми {0}грн, {2}", AttachControl.Text, AttachControl.Name, Message);
                HideControl();

                _nextCallback?.Invoke();
            }
        }

        /// <summary>
        /// Reacts to edits in MoneyBox by resetting any amount over a limit to zero. The branch
        /// taken depends on whether the manager reports CanBeVerified.
        /// </summary>
        private void MoneyBox_ContentChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if (!ModuleContext.ClientServiceManager.CanBeVerified)
            {
                // When verification is not possible, exceeding the category limit clears the
                // amount and shows the limit message with argument 5. The return skips the service
                // check.
                if (this.ClientService.PayMaxCategoryLimit != null && PayAmount > this.ClientService.PayMaxCategoryLimit)
                {
                    AttachControl.Text = "0.00";
                    PayAmount = decimal.Zero;

                    UIDispatcher.ShowMessageBox(new MessageBoxLimitExceeded(), 5);
                    return;
                }
            }

            var service = this.ClientService.Service;

            // The service PayMax check applies only when verification is possible, so the two
            // branches never both act on one change.
            if(service.Service.PayMax != null && PayAmount > service.Service.PayMax.Value && ModuleContext.ClientServiceManager.CanBeVerified)
            {
                AttachControl.Text = "0.00";
                PayAmount = decimal.Zero;

                // Back runs first so the keyboard is hidden and its callbacks are invoked before
                // the verification page loads.
                Back(null);

                WindowCommands.LoadStartVerificationPage.Execute(null);
            }
        }

        private bool CanExecuteNext(object commandParameter)
        {
            return (PayAmount >= PayMin) && (PayAmount <= PayMax);
        }

        private void Back(object obj)
        {
            // Hides the keyboard and unsubscribes, then calls the close callback before the back
            // callback.
            HideControl();
            _closeCallback?.Invoke();
            _backCallback?.Invoke();
        }

        public void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null, IClientService clientService = null)
        {
            var control = attachedControl as ITextInput;

            // Inputs that are not ITextInput are only logged; the keyboard's state and callbacks
            // stay as they were.
            if (control == null)
            {
                Logger.Error("Помилка при відображенні клавіатури AmountInputKeyboard");
                return;
            }

            System.Action nextCallback = null;
            System.Action backCallback = null;
            System.Action closeCallback = null;

            ImageSource logoImage = null;

            if (parameters != null)
            {
                nextCallback = parameters.SafeValue("nextCallback") as System.Action;
                backCallback = parameters.SafeValue("backCallback") as System.Action;
                closeCallback = parameters.SafeValue("closeCallback") as System.Action;
                logoImage = parameters.SafeValue("logoImage") as ImageSource;
            }
            LogoPanel.UpdateControl(null);
            // Without a logoImage parameter the LogoPanel is shown; otherwise the supplied image
            // replaces it.
            if (logoImage == null)
            {
                LogoPanel.Visibility = Visibility.Visible;
                LogoImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                LogoImage.Source = logoImage;
                LogoPanel.Visibility = Visibility.Collapsed;
                LogoImage.Visibility = Visibility.Visible;
            }


            // This handler is removed in HideControl, so each show is expected to be followed by a
            // hide.
            MoneyBox.ContentChanged += MoneyBox_ContentChanged;
            this.Visibility = Visibility.Visible;
            // The control is attached before the amount is parsed, so Message and AttachControl
            // are ready when the PayAmount setter notifies.
            AttachControl = control;
            PayAmount = control.Text.SafeDecimal();
            var amountControl = control as AmountTextBox;
            // When amountControl gives no value, PayMin falls back to the service PayMin and then
            // to 0. PayMax falls back to VerificationMaxPossibleCashWithoutComissionToShow, and
            // ShowCommissionsGrid falls back to false.
            PayMin = amountControl?.PayMin ?? this.ClientService.Service.Service.PayMin ?? 0;
            PayMax = amountControl?.PayMax ?? this.ClientService.VerificationMaxPossibleCashWithoutComissionToShow;
            ShowCommissionsGrid = amountControl?.ShowCommissionsGrid ?? false;
            // The callbacks are replaced on each show, including with null when no parameters are
            // passed.
            _nextCallback = nextCallback;
            _backCallback = backCallback;
            _closeCallback = closeCallback;

            Logger.InfoFormat("Відкриття спливаючої клавіатури AmountInputKeyboard для: {0} [{1}]", attachedControl.Name, Message);
        }

        public void HideControl()
        {
            // The log line reads AttachControl.Name, so this assumes a control was attached by
            // ShowKeyboard.
            Logger.InfoFormat("Закриття клавіатури AmountInputKeyboard {0} [{1}]", AttachControl.Name, Message);

            // Clears the window blur, collapses the keyboard and removes the MoneyBox subscription
            // so later edits no longer trigger limit checks.
            UIDispatcher.BlurWindow(false);
            this.Visibility = Visibility.Collapsed;
            MoneyBox.ContentChanged -= MoneyBox_ContentChanged;
        }
    }
}
