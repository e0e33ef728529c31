/*
 * Drives the Mono QR payout page. On construction it copies the QR text from the NCP context and
 * loads the bank commission when a page variable asks for it. It sets the client service's cash
 * sums to the pay sum with commission, then arms a one-shot 10-second timer that creates the
 * confirmation poller. Both the main-menu button and the page countdown mark the client service as
 * moved to the main menu and close the payout. Uninitialize disposes the poller and the delay
 * timer on a background thread.
 */
namespace Dispatcher.Xaml.Cashout.MonoQrCashout.ViewModels
{
    using log4net;
    using System.Windows.Input;
    using System.Threading;
    using System.Timers;

    using Dispatcher.Controls;
    using Dispatcher.Xaml.NCP.ViewModels;

    using Interfaces.ClientService;
    using Interfaces.DB;
    using Interfaces.UI;

    using NCP;

    using Dispatcher.Controls.Commands;
    using Dispatcher.Context;
    using Dispatcher.Commands;
    using Dispatcher.Xaml.Cashout.QrCashout;
    using Dispatcher.Helpers;
    using Utilities;
    using Utilities.ExtensionHelpers;
    using Utilities.TimerHelpers;

    public class MonoQrCahoutViewModel : NcpBase, IUninitializableModel, ITimeoutNotifiable
    {
        protected static readonly ILog Logger = LogManager.GetLogger("MonoQrCahoutViewModel");

        private string _qr;
        private decimal? _bankCommission;
        private QrConfirmCashoutPoller _confirmCashoutPoller;
        /// <summary>
        /// Assigned once, in the constructor, through StartTimer's out parameter, which is what
        /// lets it stay readonly.
        /// </summary>
        private readonly System.Timers.Timer _delayConfirmCashoutPoller;
        private ICommand _goToMainMenu;
        private IClientServiceManager _clientServiceManager;
        private IDBKioskData kioskData;
        public ICommand GoToMainMenu
        {
            get { return _goToMainMenu; }
            private set
            {
                _goToMainMenu = value;
                NotifyPropertyChanged("GoToMainMenu");
            }
        }

        public IClientServiceManager ClientServiceManager
        {
            // Resolved on first use and cached, so later reads return the same manager.
            get { return _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>()); }
        }

        private IDBKioskData KioskData
        {
            get { return kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>()); }
        }

        public int QrConfirmCashoutPollingInterval
        {
            get
            {
                // Falls back to 10 when the kiosk has no value for this property; it is read only
                // when the poller is created.
                return KioskData
                    .GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.KioskQrConfirmCashoutPollingInterval).GetValueOrDefault(10);
            }
        }      

        public int PushTimeout
        {
            get
            {
               // Falls back to 120 when unset; the page copies this value into its countdown
               // control once, at construction.
               return KioskData.GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.KioskAwaitMonoPushResponseTimeout).GetValueOrDefault(120);
            }
        }
        public string Qr
        {
            get { return _qr; }
            set
            {
                _qr = value;
                NotifyPropertyChanged("Qr");
            }
        }

       
        public decimal? BankCommission
        {
            get { return _bankCommission; }
            set
            {
                _bankCommission = value;
                NotifyPropertyChanged(nameof(BankCommission));
            }
        }

        public MonoQrCahoutViewModel()
        {
            NotifyPropertyChanged(nameof(PushTimeout));
            // The commission is loaded only when the page variable is above zero; otherwise
            // BankCommission stays null.
            if (PageVM.Variables["show_bank_commission_on_payout"].GetObjValueOrDefault(0) > 0)
            {
                BankCommission = ClientService["commission"].ToNullabeDecimal();
            }
            
            GoToMainMenu = new RelayCommand(this.GoToMainMenuExecute);
            Qr = PageVM.ClientServiceContext.NCPContext.DataResult;
            // Chained assignment: UserMoneyCash and TotalCashSum both receive
            // PaySumWithCommission.
            ClientService.UserMoneyCash = ClientService.TotalCashSum = ClientService.PaySumWithCommission;

            // Ten seconds after construction the timer fires once, since autoReset defaults to
            // false, and creates the poller on the timer's thread rather than the UI thread.
            StartTimer(10, out _delayConfirmCashoutPoller, (s, e) =>
                _confirmCashoutPoller =
                    new QrConfirmCashoutPoller(
                        QrConfirmCashoutPollingInterval,
                        ModuleContext.ConnectionManager.PollerServices));

            UIDispatcher.StartTimer();
        }

        public void Uninitialize()
        {
            Run.OnBackgroundThread(() =>
            {
                // The poller is still null if the page unloads before the 10-second delay has
                // elapsed, hence the null-conditional.
                _confirmCashoutPoller?.Dispose();

                _delayConfirmCashoutPoller?.Stop();
                _delayConfirmCashoutPoller?.Dispose();
            });
        }


        /// <summary>
        /// The interval is given in seconds and converted to milliseconds, so 10 becomes 10000;
        /// with autoReset false the handler runs once.
        /// </summary>
        private void StartTimer(int interval, out System.Timers.Timer timer, ElapsedEventHandler elapsed, bool autoReset = false)
        {
            timer = new System.Timers.Timer(interval * 1000);
            timer.Elapsed += elapsed;
            timer.AutoReset = autoReset;
            timer.Start();
        }

        private void GoToMainMenuExecute(object context)
        {
            Logger.Info("Вихід на головне меню по кнопці...");

            ClientService["moved_to_main_menu"] = "1";
            // The payout is closed only when a payments receiver exists; the flag above is set
            // either way.
            ModuleContext.PaymentsReceiver?.ClosePayout();
            
            WindowCommands.GoToMainMenu.Execute(context);
        }

        /// <summary>
        /// Called when the page countdown runs out; unlike the button, it closes the payout without
        /// navigating itself.
        /// </summary>
        public void TimerTimeout( )
        {
            Logger.Info("Вихід на головне меню по тaймауту...");            
            ClientService["moved_to_main_menu"] = "1";
            ModuleContext.PaymentsReceiver?.ClosePayout();
        }
    }
}
