/*
 * Asks whether the client is still waiting for a call, with a countdown of Interval seconds shown
 * by TimerControl and backed by a one-shot timer. When the timer fires, or the new-client button
 * is pressed, the dialog closes through the dispatcher's timeout path. The Yes button instead runs
 * OkAction, restarts the screen timer and completes the dialog. Unloading stops both timers and
 * detaches the handlers.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using Interfaces.Event.Dialog;
using Interfaces.Language;
using Interfaces.UI.Interfaces;
using Utilities;

namespace Dispatcher.Xaml.PhoneNumberVerification.PopupWindows
{
    /// <summary>
    /// Логика взаимодействия для StillWaitingForCallPopup.xaml
    /// </summary>
    public partial class StillWaitingForCallPopup : PopupBox
    {
        private static ILanguageContext _languageContext;
        /// <summary>
        /// Resolved once and stored statically, so all instances share it.
        /// </summary>
        protected ILanguageContext LanguageContext => _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());

        /// <summary>
        /// AutoReset is false, so the timer fires only once. It is configured and started in
        /// OnInitialized.
        /// </summary>
        private readonly Timer _timeoutTimer = new Timer { Enabled = false, AutoReset = false };

        public int Interval { get; set; } = 30;

        /// <summary>
        /// Конструктор
        /// </summary>
        public StillWaitingForCallPopup(int interval, int? overrideHederUid = null, string defaultOverrideHederText = null)
        {
            InitializeComponent();

            // Interval must be set before OnInitialized, which reads it for both timers.
            Interval = interval;
            OnInitialized();

            if (overrideHederUid != null)
            {
                // The header is replaced only when a text uid is given. The default text is passed
                // for use when the translation does not supply one.
                HeaderText.Text = LanguageContext.TranslateWithDefault(overrideHederUid.Value, defaultOverrideHederText);
            }
        }

        /// <summary>
        /// Инициализация элемента
        /// </summary>
        private void OnInitialized()
        {
            // Interval is in seconds. The default 30 becomes 30000 ms for the System.Timers.Timer,
            // while TimerControl gets the plain 30.
            _timeoutTimer.Interval = Interval * 1000;
            _timeoutTimer.Elapsed += TimeoutTimerElapsed;
            TimerControl.Interval = Interval;

            _timeoutTimer.Start();
            TimerControl.Start();

            Unloaded += StillWaitingForCallPopup_Unloaded;
        }

        private void StillWaitingForCallPopup_Unloaded(object sender, RoutedEventArgs e)
        {
            _timeoutTimer?.Stop();
            TimerControl?.Stop();
            _timeoutTimer.Elapsed -= TimeoutTimerElapsed;
            Unloaded -= StillWaitingForCallPopup_Unloaded;
        }

        /// <summary>
        /// Закрытие окна
        /// </summary>
        private void TimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread. Both timers are stopped before closing so
            // neither fires again.
            _timeoutTimer?.Stop();
            TimerControl.Stop();
            Logger.Info("Вихід по таймеру.");
            OnTimeout();
        }

        /// <summary>
        /// Вывод сообщения
        /// </summary>
        private void OnTimeout()
        {

            // The freeze flag is set before OnTimerTimeout so the dispatcher sees it while
            // handling the timeout. The dialog is closed afterwards.
            UIDispatcher.NeedFreezeNextPage = true;
            UIDispatcher.OnTimerTimeout();
            UIDispatcher.CloseDialogWindow();
        }

        private Action _okAction;
        /// <summary>
        /// Действие при наажатии на кнопку ДА
        /// </summary>
        public Action OkAction
        {
            get { return _okAction; }
            set { _okAction = value; }
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // Only the timeout timer is stopped here; TimerControl keeps its own state.
            _timeoutTimer?.Stop();
            Logger.Info("Користувач натиснув OK.");
            OkAction?.Invoke();
            var screenContent = UIDispatcher.ScreenContent as IPage;
            // Restarts the screen timer with the current page's Timeout, or with 60 when the
            // screen content is not an IPage.
            UIDispatcher.StartTimer(screenContent?.Timeout ?? 60);
            RaiseDialogCompletedEvent(DialogResult.OK);
        }

        /// <summary>
        /// Обработчик кнопки: "Новый клиент"
        /// </summary>
        private void NewClientButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Новий клієнт.");
            OnTimeout();
        }
    }
}
