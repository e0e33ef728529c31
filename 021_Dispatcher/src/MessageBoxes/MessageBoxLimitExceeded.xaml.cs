/*
 * Modal box reporting that a payment amount exceeds a limit; it holds the amount for binding.
 * Timeout and the close button both load the default page when ReturnToDefaultPage is set.
 * Otherwise timeout defers to base handling and close closes the dialog through UIDispatcher. Both
 * setters skip the notification when the value is unchanged.
 */
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Модальное окно сообщения о превышении лимита суммы платежа
    /// </summary>
    public partial class MessageBoxLimitExceeded
    {
        #region Конструкторы

        public MessageBoxLimitExceeded()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chaining to this() runs InitializeComponent before PayAmount is set; the amount may be
        /// null.
        /// </summary>
        public MessageBoxLimitExceeded(decimal? payAmount)
            : this()
        {
            PayAmount = payAmount;
        }
        #endregion

        #region Свойства

        private decimal? _payAmount;
        private bool _returnToDefaultPage;
        public decimal? PayAmount
        {
            get
            {
                return _payAmount;
            }
            set
            {
                // Nullable decimal equality applies here. Setting null over null is skipped, and
                // so is 100.00m over 100m, because the two compare equal even though they print
                // differently.
                if (_payAmount == value) return;
                _payAmount = value;
                NotifyPropertyChanged("PayAmount");
            }
        }
        
        public bool ReturnToDefaultPage
        {
            get { return _returnToDefaultPage; }
            set
            {
                if (_returnToDefaultPage == value) return;
                _returnToDefaultPage = value;
                NotifyPropertyChanged("ReturnToDefaultPage");
            }
        }


        #endregion

        #region Методы

        public override void TimerTimeout()
        {
            Logger.Info("Закриття MessageBoxLimitExceeded по таймауту.");
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }
            else
            {
                base.TimerTimeout();
            }
        }

        /// <summary>
        /// Neither branch raises a DialogCompleted result.
        /// </summary>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }
            else
            {
                UIDispatcher.CloseDialogWindow();
            }
        }
        #endregion
    }
}
