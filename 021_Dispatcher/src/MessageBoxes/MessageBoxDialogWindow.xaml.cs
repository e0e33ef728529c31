/*
 * Approve-or-reject message box that lets callers plug in Approve, Reject and Timeout callbacks.
 * OK runs Approve in place of completing the dialog when Approve is set. Reject runs its callback
 * and then closes the window through the close-dialog command, passing itself. Timeout runs its
 * callback and then the base timeout. IsErrorMessageBox, UseGreenYesButton and Message raise a
 * notification on every set, even when the value does not change.
 */
using System;
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Primitive;
using Interfaces.Event.Dialog;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Окно предупреждений, можно выбрать оставить платеж или отклонить
    /// </summary>
    public partial class MessageBoxDialogWindow
    {
        #region Члены

        private bool _isErrorMessageBox;
        private bool _useGreenYesButton;
        private string _message;

        #endregion

        #region Свойства

        public Action Approve { get; set; }
        public Action Reject { get; set; }
        public Action Timeout { get; set; }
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

        public bool UseGreenYesButton
        {
            get { return _useGreenYesButton; }
            set
            {
                _useGreenYesButton = value;
                NotifyPropertyChanged("UseGreenYesButton");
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

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageBoxDialogWindow()
        {
            InitializeComponent();
         }
        #endregion

        #region Методы

        /// <summary>
        /// When Approve is set it replaces the OK result: the method returns before raising
        /// DialogCompleted, so nothing here completes or closes the dialog in that case.
        /// </summary>
        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            if (Approve != null)
            {
                Approve();
                return;
            }
            
            RaiseDialogCompletedEvent(DialogResult.OK);
        }
        /// <summary>
        /// The window closes whether or not Reject is set, and only after the callback has
        /// returned.
        /// </summary>
        private void Reject_Click(object sender, RoutedEventArgs e)
        {
            if (Reject != null)
            {
                Reject();
            }
            WindowCommands.CloseDialogWindow.Execute(this);
        }

        /// <summary>
        /// The Timeout callback runs before the base timeout handling, not instead of it.
        /// </summary>
        public override void TimerTimeout()
        {
            if (Timeout != null)
            {
                Timeout();
            }
            base.TimerTimeout();
        }

        #endregion
    }
}
