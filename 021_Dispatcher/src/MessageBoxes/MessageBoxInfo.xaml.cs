/*
 * Informational modal box with optional callbacks for OK, close, timeout and unload, and a log
 * entry for each user or timer action. OK, close and timeout all invoke OkAction first.
 * ReturnToDefaultPage then decides the rest. On OK the default page loads but CloseAction and the
 * OK completion still follow; on close and timeout, loading the default page replaces every later
 * step. Otherwise close runs CloseAction and closes either the popup-over-popup layer or the
 * dialog, while timeout runs CloseAction, TimeoutAction and then the base timeout. UnloadAction
 * runs after the base window-closed handling.
 */
using System;
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.Helpers;
using Interfaces.Event.Dialog;
using log4net;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Модальне вікно, що інформує користувача про події
    /// </summary>
    public partial class MessageBoxInfo
    {
        /// <summary>
        /// A single named logger shared by every instance.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger("MessageBoxInfo");


        #region Конструкторы

        public Action CloseAction { get; set; }
        public Action UnloadAction { get; set; }
        /// <summary>Runs when the box closes by its timeout, after CloseAction (not on OK).</summary>
        public Action TimeoutAction { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxInfo()
        {
            InitializeComponent();
        }
        #endregion

        #region Свойства

        /// <summary>
        /// Despite its name, OkAction is invoked on OK, close and timeout alike.
        /// </summary>
        public Action OkAction
        {
            get { return _okAction; }
            set { _okAction = value; }
        }

        private bool _returnToDefaultPage;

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
        private bool _isErrorMessageBox;
        private string _message;
        private Action _okAction;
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

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }
        #endregion


        /// <summary>
        /// Викликати після закриття вікна
        /// </summary>
        public override void WindowClosed()
        {
            // Base handling runs first, so UnloadAction is the last step of closing.
            base.WindowClosed();
            UnloadAction?.Invoke();
        }

        #region Методы

        /// <summary>
        /// All four steps run in order with nothing skipped: OkAction, the optional default page,
        /// CloseAction, and then DialogCompleted with OK.
        /// </summary>
        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Користувач натиснув OK.");

            OkAction?.Invoke();
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }

            if (CloseAction != null)
            {
                CloseAction?.Invoke();
            }

            RaiseDialogCompletedEvent(DialogResult.OK);
        }

        /// <summary>
        /// With ReturnToDefaultPage set, CloseAction, TimeoutAction and the base timeout are all
        /// skipped. TimeoutAction therefore runs only in the else branch, after CloseAction.
        /// </summary>
        public override void TimerTimeout()
        {
            Logger.Info("Закриття MessageBox по таймауту.");

            OkAction?.Invoke();
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }
            else
            {
                if (CloseAction != null)
                {
                    CloseAction?.Invoke();
                }

                TimeoutAction?.Invoke();

                base.TimerTimeout();
            }
        }

        /// <summary>
        /// The close button raises no DialogCompleted result in either branch.
        /// </summary>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Користувач натиснув закрити MessageBox.");

            OkAction?.Invoke();
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }
            else
            {
                if (CloseAction != null)
                {
                    CloseAction?.Invoke();
                }

                // A box shown over another popup is closed through UIDispatcher with true, not
                // through the generic close command.
                if (IsPopupForPopup)
                {
                    UIDispatcher.CloseDialogWindowForPopup(true);
                }
                else
                {
                    WindowCommands.CloseDialogWindow.Execute(null);
                }
            }
        }
        #endregion
    }
}
