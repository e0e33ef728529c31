/*
 * Shows an error popup with a header and a message formatted with the client's phone number. OK,
 * the close button and the timer timeout all run OkAction first, then load the default page when
 * ReturnToDefaultPage is set. Otherwise OK completes the dialog, a timeout falls back to the base
 * handling, and close shuts the dialog window. The close button uses the popup-over-popup variant
 * when IsPopupForPopup is set.
 */
using System;
using System.Windows;
using Interfaces.Event.Dialog;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using log4net;

namespace Dispatcher.Xaml.PhoneNumberVerification.PopupWindows.Models
{
    /// <summary>
    /// Логика взаимодействия для ІncorrectСodePopup.xaml
    /// </summary>
    public partial class ІncorrectСodePopup : PopupBox
    {
        protected static readonly ILog Logger = LogManager.GetLogger("MessageBoxInfo");

        /// <summary>
        /// Конструктор
        /// </summary>
        public ІncorrectСodePopup()
        {
            InitializeComponent();
        }

        private Action _okAction;

        /// <summary>
        /// Действие при нажатии на кнопку ОК
        /// </summary>
        public Action OkAction
        {
            get { return _okAction; }
            set { _okAction = value; }
        }

        private bool _returnToDefaultPage;
        /// <summary>
        /// Возвращать ли пользователя к дефолтной странице после закрытия
        /// </summary>
        public bool ReturnToDefaultPage
        {
            get { return _returnToDefaultPage; }
            set { _returnToDefaultPage = value; NotifyPropertyChanged("ReturnToDefaultPage"); }
        }

        private string _message;

        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                // The assigned text is a composite format string whose {0} receives the
                // fin_tel_number user variable. For example, "Code sent to {0}" is stored with the
                // number in place of {0}, so the formatted result is kept, not the raw value.
                _message = string.Format(value, ModuleContext.ClientServiceContext.UserVariables["fin_tel_number"]);
                NotifyPropertyChanged("Message");
            }
        }

        private string _header;

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                NotifyPropertyChanged("Header");
            }
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Користувач натиснув OK.");
            OkAction?.Invoke();
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }
            // Unlike the timeout and close paths, OK still raises DialogCompleted after loading
            // the default page.
            RaiseDialogCompletedEvent(DialogResult.OK);
        }

        public override void TimerTimeout()
        {
            Logger.Info("Закриття MessageBox по таймауту.");
            OkAction?.Invoke();
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
                // Returning here skips the base timeout handling once the default page has been
                // loaded.
                return;
            }
            base.TimerTimeout();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Користувач натиснув закрити MessageBox.");
            OkAction?.Invoke();  // На закрыть реагируем так же, как и на ОК
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
                return;
            }
            // When this popup sits on top of another popup, the popup-specific close is used
            // instead of the window command.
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
}
