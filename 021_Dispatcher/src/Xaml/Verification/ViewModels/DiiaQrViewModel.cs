/*
 * Drives a page that shows a Diia QR code with a countdown. Initialize pauses UIDispatcher's
 * timer, hooks InputsChanged and runs the base initialization. When the first input is a QrInput,
 * its value becomes Qr, and the countdown restarts with the QR's validity period. The refresh
 * button is then disabled until a separate timer re-enables it. Uninitialize undoes each of these
 * steps, and the refresh command simply runs Initialize again.
 */
using System.Linq;
using System.Windows.Input;
using System;
using System.Timers;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Generic.Data.Inputs;
using Dispatcher.Xaml.Generic.ViewModels;
using Dispatcher.Xaml.Verification.Popup;
using Interfaces.DB;
using Interfaces.DB.Enums;
using log4net;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Utilities;
using Utilities.ExtensionHelpers;
using Utilities.TimerHelpers;

namespace Dispatcher.Xaml.Verification.ViewModels
{
    class DiiaQrViewModel : VerificationGenericPageViewModel
    {
        protected static readonly ILog Logger = LogManager.GetLogger("DiiaQrViewModel");

        private TimerControl _timer;
        private Timer _qrRefreshButtonTimer;
        protected IDBKioskData _dBKioskData;
        /// <summary>
        /// Resolved on first use and cached in the instance.
        /// </summary>
        protected IDBKioskData DBKioskData => _dBKioskData ?? (_dBKioskData = DependencyManager.Resolve<IDBKioskData>());
        private static int? _diiaQrRefreshTimeout = null;
        /// <summary>
        /// The cache is static, so the kiosk property is read once and then shared by every
        /// instance.
        /// </summary>
        public int? DiiaQrRefreshTimeout => _diiaQrRefreshTimeout ?? (_diiaQrRefreshTimeout = DBKioskData.GetKioskProperty(KioskPropertyKeys.Kiosk_DiiaQRRefreshTimout).GetValue<int>());
        /// <summary>
        /// Maps the sign-step flag to the timer for that step; a null result keeps the current
        /// timer.
        /// </summary>
        protected Func<bool, TimerControl> GetTimer { get; set; }

        /// <summary>
        /// Seconds used when the QR input carries no validity period.
        /// </summary>
        private int _defaultTimerTimout = 180;

        #region Properties

        private string _qr;
        public string Qr
        {
            get => _qr;
            set
            {
                _qr = value;
                NotifyPropertyChanged(nameof(Qr));
            }
        }

        private TimeSpan _timerValue;
        public TimeSpan TimerValue
        {
            get => _timerValue;
            set
            {
                // Comparing TotalSeconds means a value equal to the current one raises no
                // notification.
                if (_timerValue.TotalSeconds == value.TotalSeconds)
                {
                    return;
                }

                _timerValue = value;
                NotifyPropertyChanged(nameof(TimerValue));
            }
        }

        private bool _enableQrRefreshButton;
        public bool EnableQrRefreshButton
        {
            get => _enableQrRefreshButton;
            set
            {
                if (_enableQrRefreshButton == value)
                {
                    return;
                }

                _enableQrRefreshButton = value;
                NotifyPropertyChanged(nameof(EnableQrRefreshButton));
            }
        }

        private bool _timeIsEnding;
        public bool TimeIsEnding
        {
            get => _timeIsEnding;
            set
            {
                if (_timeIsEnding == value)
                {
                    return;
                }

                _timeIsEnding = value;
                NotifyPropertyChanged(nameof(TimeIsEnding));
            }
        }

        private ICommand _refreshQrCommand;
        public ICommand RefreshQrCommand
        {
            get => _refreshQrCommand;
            private set
            {
                if (_refreshQrCommand == value)
                {
                    return;
                }

                _refreshQrCommand = value;
                NotifyPropertyChanged(nameof(RefreshQrCommand));
            }
        }

        #endregion

        public DiiaQrViewModel(long verificationId, int verificationTypeId, TimerControl timer, string verificationMethodName, Func<bool, TimerControl> getTimer = null) :
            base(verificationId, verificationTypeId, verificationMethodName)
        {
            _timer = timer;
            GetTimer = getTimer;
            RefreshQrCommand = new RelayCommand(ExecuteRefreshQrCommand);
        }

        #region Operations

        public override void Initialize()
        {
            // Paired with StartTimer in Uninitialize, so UIDispatcher's timer does not run while
            // the QR page is open.
            UIDispatcher.StopTimer();

            // Subscribing before base.Initialize means any InputsChanged raised during base
            // initialization is already handled.
            InputsChanged += InputsChangedEvent;
            base.Initialize();

            if (_timer is not null)
            {
                _timer.TimePassed += TimerTimePassed;
            }
        }

        public override void Uninitialize()
        {
            base.Uninitialize();
            if (_timer is not null)
            {
                _timer.TimePassed -= TimerTimePassed;
            }
            InputsChanged -= InputsChangedEvent;
            // UIDispatcher's timer resumes only after the handlers are removed.
            UIDispatcher.StartTimer();

            _timer?.StopTimer();

            // Stops the refresh-button timer so EnableQrRefreshButtonEvent does not fire after the
            // page is gone.
            TimerHelper.StopTimer(ref _qrRefreshButtonTimer, EnableQrRefreshButtonEvent);
        }

        protected override void ShowWaitWindow() => UIDispatcher.ShowWaitWindowForPopup(2260);

        protected override void CloseDialogWindow() => UIDispatcher.CloseDialogWindowForPopup(false);

        private void TimerTimePassed(object sender, System.EventArgs e)
        {
            Logger.Info("Термін дії QR Diia минув.");
        }

        protected void UpdateTimerControl(bool isSignStep = false)
        {
            // With no factory, or a factory returning null, _timer stays unchanged.
            var timer = GetTimer?.Invoke(isSignStep);
            if (timer is not null)
            {
                _timer = timer;
            }
        }

        private void InputsChangedEvent(object sender, System.EventArgs e)
        {
            // Only the first input is considered, and only when it is a QrInput.
            QrInput input = Inputs?.FirstOrDefault() as QrInput;

            if (input is not null)
            {
                Qr = input.Value;
                // Without a timer, the QR is still shown, but there is no countdown and the
                // refresh button state is not touched.
                if(_timer is not null)
                {
                    // For a validity of 120 s, the countdown is 120 and the message-box timer is
                    // 140; with no validity they are 180 and 200.
                    _timer.Timeout = input.QrValidityPeriod ?? _defaultTimerTimout;
                    _timer.StartTimer(startImmediately: true);
                    UIDispatcher.StartMessageBoxTimer(_timer.Timeout + 20);
                    Logger.Info($"Термін дії QR Diia: {_timer.Timeout}cек.");
                    // Restarts the button timer for DiiaQrRefreshTimeout and hides the button
                    // until it elapses.
                    TimerHelper.ResetTimer(ref _qrRefreshButtonTimer, DiiaQrRefreshTimeout, EnableQrRefreshButtonEvent, false);
                    EnableQrRefreshButton = false;
                }
            }
        }

        private void EnableQrRefreshButtonEvent(object source, ElapsedEventArgs e)
        {
            EnableQrRefreshButton = true;
        }

        private void ExecuteRefreshQrCommand(object obj)
        {
            // Refreshing reruns the whole initialization so the base can produce a new QR input.
            Initialize();
        }

        #endregion

    }
}
