/*
 * Runs a connection check when the button's command fires and shows the outcome through
 * ConnectionStatus. CheckConnection sets the status to 0 and performs the check on a background
 * thread. It then posts the result back to the UI thread, where the status becomes 1 on success or
 * 2 on failure and a five-second timer starts. The timer's first tick clears the status to null
 * and stops the timer. Unloading sets a flag that keeps a late background result away from the
 * control, and it detaches the timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Utilities;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Контрол-кнопка, запускающий проверку связи.
    /// Отображает состояние сигнала сети.
    /// </summary>
    public class CheckConnectionActivator : ActivatorLabel
    {
        /// <summary>
        /// Written on the UI thread and read on the background thread in CheckConnection. It is
        /// volatile so that read sees the latest value.
        /// </summary>
        private volatile bool _unloaded;

        /// <summary>
        /// Value given to ActivationInterval at construction and after a successful check. The
        /// failure value below replaces it after a failed check.
        /// </summary>
        private const byte _activationInterval = 2;
        private const byte _activationIntervalAfterАailure = 1;

        public static readonly DependencyProperty ConnectionStatusProperty;

        static CheckConnectionActivator()
        {
            ConnectionStatusProperty = DependencyProperty.Register(
                "ConnectionStatus",
                typeof(byte?),
                typeof(CheckConnectionActivator),
                new PropertyMetadata(null, PropertyChangedCallback));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CheckConnectionActivator),
                new FrameworkPropertyMetadata(typeof(CheckConnectionActivator)));
        }

        public CheckConnectionActivator()
        {
            ActivationInterval = _activationInterval;
            ActivateCommand = new RelayCommand(CheckConnection);
            // The timer is a field initializer, so it already exists here even though it is
            // declared below the constructor.
            _timer.Tick += TimerTick;

            Unloaded += CheckConnectionActivatorUnloaded;
        }

        private readonly DispatcherTimer _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(5),
            IsEnabled = false
        };

        public byte? ConnectionStatus
        {
            get { return (byte?) GetValue(ConnectionStatusProperty); }
            set { SetValue(ConnectionStatusProperty, value); }
        }

        private void CheckConnectionActivatorUnloaded(object sender, RoutedEventArgs e)
        {
            _unloaded = true;

            Unloaded -= CheckConnectionActivatorUnloaded;
            _timer.Tick -= TimerTick;
            _timer.Stop();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Runs once per check: each result restarts the timer, and this first tick returns the
            // status to null, so a result stays visible for five seconds.
            ConnectionStatus = null;
            _timer.Stop();
        }

        private void CheckConnection(object context)
        {
            Logger.Info("Первірка зв'язку і вихід на зв'зок з головного меню...");
            ConnectionStatus = 0x00;
            Run.OnBackgroundThread(delegate
            {
                try
                {
                    var result = ModuleContext.ConnectionManager.CheckConnectionExists();
                    Logger.Info(string.Format("Результат перевірки зв'язку - {0}.", result));

                    // Nothing is posted once the control has unloaded. The finally block still
                    // runs, because the return is inside the try.
                    if (_unloaded) return;
                    Run.BeginInvokeOnUiThread(Dispatcher,
                        () =>
                        {
                            if (result)
                            {
                                ConnectionStatus = 0x01;
                                ActivationInterval = _activationInterval;
                            }
                            else
                            {
                                ConnectionStatus = 0x02;
                                ActivationInterval = _activationIntervalAfterАailure;
                            }

                            _timer.Start();
                        });
                }
                catch (Exception e)
                {
                    // If the check throws, nothing is posted, so the status stays at 0 and the
                    // timer does not start.
                    Logger.Error(e.Message, e);
                }
                finally
                {
                    ModuleContext.RemoteController.ForceCommandFetch();
                }
            }, _activationInterval);
        }
    }
}
