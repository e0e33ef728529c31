/*
 * Message box whose OK, close and timeout paths each check ReturnToDefaultPage first. When it is
 * set, each path loads the default page through UIDispatcher. Otherwise OK raises a
 * dialog-completed OK result, close runs the close-dialog command, and timeout falls back to the
 * base class. IsErrorMessageBox only stores its value and raises a change notification.
 */
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.Helpers;
using Interfaces.Event.Dialog;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Окно предупреждений, чтобы не блокировать но обратить внимание
    /// </summary>
    public partial class MessageBoxBlurWithoutBackground
    {
        #region Члены

        private bool _returnToDefaultPage;
        private bool _isErrorMessageBox;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxBlurWithoutBackground()
        {
            InitializeComponent();
        }

        #endregion

        #region Свойства

        /// <summary>
        /// The notification uses the literal property name, so renaming the property means editing
        /// this string too.
        /// </summary>
        public bool ReturnToDefaultPage
        {
            get
            {
                return _returnToDefaultPage;
            }
            set
            {
                _returnToDefaultPage = value;
                NotifyPropertyChanged("ReturnToDefaultPage");
            }
        }
        public bool IsErrorMessageBox
        {
            get
            {
                return _isErrorMessageBox;
            }
            set
            {
                _isErrorMessageBox = value;
                NotifyPropertyChanged("IsErrorMessageBox");
            }
        }
        #endregion

        #region Методы

        /// <summary>
        /// Unlike close and timeout, OK raises DialogCompleted in both cases, including after the
        /// default page has been loaded.
        /// </summary>
        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }
            RaiseDialogCompletedEvent(DialogResult.OK);
        }

        /// <summary>
        /// When ReturnToDefaultPage is set, base timeout handling is skipped entirely and only the
        /// page change happens.
        /// </summary>
        public override void TimerTimeout()
        {
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }
            else
            {
                base.TimerTimeout();
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }
            else
            {
                // The command gets null as its parameter, not this window.
                WindowCommands.CloseDialogWindow.Execute(null);
            }
        }
        #endregion
    }
}
