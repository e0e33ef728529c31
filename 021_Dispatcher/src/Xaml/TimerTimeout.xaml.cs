/*
 * Runs an inactivity timeout for the current screen page using two one-shot timers. StartTimer
 * reads the page timeout in seconds and arms the full timer and, for pages that show a countdown,
 * a half timer. When the half timer fires, the countdown control appears with the remaining half,
 * the new-client button is set up, and the window and popup are blurred. The full timer expiring
 * or a "not here" click hands control to UIDispatcher.OnTimerTimeout and removes the blur; "still
 * here" restarts everything. The timers fire on thread-pool threads, so all UI work goes through
 * OnUiThread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Dispatcher.Context;
using Dispatcher.Controls.Annotations;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using log4net;
using Interfaces.UI.Interfaces;
using System.Windows.Threading;
using Garvifen.BusinessObjects.PR;
using Utilities;

namespace Dispatcher.Xaml
{
    /// <summary>
    /// Класс для создания таймера бездействия
    /// </summary>
    public partial class TimerTimeout : INotifyPropertyChanged
    {
        private static readonly ILog Logger = LogManager.GetLogger("TimerTimeout");
        private int _currentInterval;
        private bool _isAdClickEnabled;

        /// <summary>
        /// Pages on which the new-client button is hidden when the countdown appears, matched
        /// against UIDispatcher.CurrentPage by exact string.
        /// </summary>
        private readonly string[] _pagesWithDisabledNewClientButton = new[]
        {
            "NCP/PosPay",
            "NCP/PaymentOfSeveralPaymentsByPos",
        };

        public TimerTimeout()
        {
            InitializeComponent();
            timeoutTimer.Elapsed += timeoutTimer_Elapsed;
            halfTimeoutTimer.Elapsed += halfTimeoutTimer_Elapsed;
        }

        public event EventHandler TimerShowed;
        public event EventHandler TimerStarted;

        public bool IsAdClickEnabled
        {
            get => _isAdClickEnabled;
            set
            {
                _isAdClickEnabled = value;
                OnPropertyChanged(nameof(IsAdClickEnabled));
            }
        }

        public bool IsTimerDisplayed { get; private set; }

        /// <summary>
        /// AutoReset is false, so each timer fires once per Start; StartTimer re-arms both.
        /// </summary>
        private readonly Timer timeoutTimer = new Timer { Enabled = false, AutoReset = false };
        private readonly Timer halfTimeoutTimer = new Timer { Enabled = false, AutoReset = false };

        private void halfTimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.OnUiThread(() =>
            {
                // The countdown covers the remaining half in whole seconds: a 60-second timeout
                // shows 30, and 5 shows 2 because of integer division.
                TimerControl.Interval = _currentInterval / 2;
                TimerControl.Start();

                Logger.InfoFormat("Открытые окна таймера. Интервал таймера: {0} секунд.", TimerControl.Interval);

                Visibility = Visibility.Visible;
                IsTimerDisplayed = true;
                
                NewClientButton.Visibility = _pagesWithDisabledNewClientButton.Contains(UIDispatcher.CurrentPage)
                    ? Visibility.Collapsed
                    : Visibility.Visible;

                SetContentNewClientButton();

                TimerShowed?.Invoke(this, EventArgs.Empty);
                UIDispatcher.BlurWindow(true);
                UIDispatcher.BlurPopup(true);
            }, DispatcherPriority.Normal);
        }

        private void SetContentNewClientButton()
        {
            if (NewClientButton.Visibility == Visibility.Visible)
            {
                // While a payment is in progress with cash already inserted, the button offers to
                // pay (text 2740) instead of starting a new client.
                if (ModuleContext.PaymentsReceiver.State == PrState.Paying && ModuleContext.ClientServiceManager.PaidCash > 0)
                {
                    NewClientButton.Content = ModuleContext.LanguageContext.TranslateWithDefault(2740, "СПЛАТИТИ");
                    return;
                }

                var newClientOverride = ModuleContext.ClientServiceContext.OverrideUids.ValueFor<string>("are_you_here_new_client");
                // An override must parse as an integer text id: "3001" gives 3001, while an empty
                // or non-numeric value falls back to 2187.
                NewClientButton.Content = ModuleContext.LanguageContext.TranslateWithDefault(string.IsNullOrEmpty(newClientOverride) ? 2187 : int.TryParse(newClientOverride, out int newClientUid) ? newClientUid : 2187, "НОВИЙ КЛІЄНТ");
            }
        }

        private void timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnTimeout();
        }

        public int CurrentInterval => _currentInterval;

        /// <summary>
        /// Функция запуска таймера
        /// </summary>
        public void StartTimer(int? timeout = null)
        {
            this.OnUiThread(() =>
            {
                // Raised before the page check, so listeners are notified even when no timer ends
                // up armed.
                TimerStarted?.Invoke(this, EventArgs.Empty);
                // Clears any previous countdown, blur and timers before new ones are armed.
                StopTimer();

                // If the screen page is not an IPage, nothing is armed and the timeout never
                // fires.
                if (!(UIDispatcher.ScreenPage is IPage page))
                    return;

                _currentInterval = timeout ?? page.Timeout;
                // Non-positive timeouts are clamped to one second, so 0 becomes 1 and the interval
                // becomes 1000 ms.
                _currentInterval = _currentInterval > 0 ? _currentInterval : 1;
                var intervalMilliseconds = TimeSpan.FromSeconds(_currentInterval).TotalMilliseconds;
                timeoutTimer.Interval = intervalMilliseconds;
                timeoutTimer.Start();

                // On pages without a countdown, and on the start pages, only the full timer runs,
                // so there is no countdown and no blur before the timeout.
                if (!page.ShowTimer || UIDispatcher.CurrentPage == UIDispatcher.StartPage || UIDispatcher.CurrentPage == "UIStart") return;

                // For example, a 60-second timeout gives 60000 ms for the full timer and 30000 ms
                // before the countdown appears.
                halfTimeoutTimer.Interval = intervalMilliseconds / 2;
                halfTimeoutTimer.Start();

                IsAdClickEnabled = UIDispatcher.CurrentPage == "MultiplyServices/PaymentSummary";
            }, DispatcherPriority.Normal);
        }

        public void StopTimer()
        {
            this.OnUiThread(() =>
            {
                Visibility = Visibility.Collapsed;
                IsTimerDisplayed = false;
                // Removing the blur is queued as a separate UI operation, apart from hiding the
                // control.
                this.OnUiThread(() =>
                {
                    UIDispatcher.BlurWindow(false);
                    UIDispatcher.BlurPopup(false);
                }, DispatcherPriority.Normal);

                timeoutTimer.Stop();
                halfTimeoutTimer.Stop();
                TimerControl.Stop();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Отображает промежуточную страницу, в зависимости от timeoutAction страницы.
        /// </summary>
        private void OnTimeout()
        {

            this.OnUiThread(() =>
            {
                // UIDispatcher decides what happens next; the blur is removed whether or not the
                // countdown was ever shown.
                UIDispatcher.OnTimerTimeout();

                UIDispatcher.BlurWindow(false);
                UIDispatcher.BlurPopup(false);

            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Повторный запуск.
        /// </summary>
        private void StillHereClicked(object sender, RoutedEventArgs e) => StartTimer();

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void NotHereClicked(object sender, RoutedEventArgs e)
        {
            // The flag is set before the shared timeout path runs, so only a click on "not here"
            // asks UIDispatcher to freeze the next page.
            UIDispatcher.NeedFreezeNextPage = true;
            OnTimeout();
        }
    }
}
