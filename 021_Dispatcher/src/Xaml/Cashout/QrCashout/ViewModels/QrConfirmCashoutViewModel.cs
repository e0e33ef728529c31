/*
 * Backs the QR payout confirmation page. It takes the QR text from the NCP context, sets the
 * client service's cash sums to the pay sum with commission, and starts a delay through
 * TimerHelper, after which RunPoller creates the confirmation poller. Leaving by button or by
 * timeout marks the client service as moved to the main menu and closes the payout. Uninitialize
 * disposes the poller and stops the delay timer off the UI thread.
 */
namespace Dispatcher.Xaml.Cashout.QrCashout.ViewModels
{
    using log4net;
    using System.Windows.Input;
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
    using Dispatcher.Helpers;
    using Utilities;
    using Utilities.TimerHelpers;
    using Utilities.ExtensionHelpers;

    public class QrConfirmCashoutViewModel :  NcpBase, IUninitializableModel, ITimeoutNotifiable
    {    
        protected static readonly ILog Logger = LogManager.GetLogger("QrConfirmCashoutViewModel");

        private string _qr;
        private QrConfirmCashoutPoller _confirmCashoutPoller;
        /// <summary>
        /// Not readonly, because TimerHelper receives it by ref both to start and to stop it.
        /// </summary>
        private System.Timers.Timer _delayConfirmCashoutPoller;
        private ICommand _goToMainMenu;
        private IClientServiceManager _clientServiceManager;
        private IDBKioskData kioskData;

        public IClientServiceManager ClientServiceManager
        {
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
                // Falls back to 10 when the kiosk has no value for this property.
                return this.KioskData
                    .GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.KioskQrConfirmCashoutPollingInterval).GetValueOrDefault(10);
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

        public ICommand GoToMainMenu
        {
            get { return _goToMainMenu; }
            private set
            {
                _goToMainMenu = value;
                NotifyPropertyChanged("GoToMainMenu");
            }
        }

        public QrConfirmCashoutViewModel()
        {            
            GoToMainMenu = new RelayCommand(this.GoToMainMenuExecute);
            Qr = PageVM.ClientServiceContext.NCPContext.DataResult;
            // Chained assignment: UserMoneyCash and TotalCashSum both receive
            // PaySumWithCommission.
            ClientService.UserMoneyCash = ClientService.TotalCashSum = ClientService.PaySumWithCommission;
            // RunPoller is passed here and again to StopTimer in Uninitialize.
            TimerHelper.StartTimer(ref _delayConfirmCashoutPoller, 10, RunPoller);
            
            UIDispatcher.StartTimer();
        }

        public void Uninitialize()
        {
            Run.OnBackgroundThread(() =>
            {                
                // The poller is still null if the page unloads before the delay has elapsed.
                _confirmCashoutPoller?.Dispose();
                TimerHelper.StopTimer(ref _delayConfirmCashoutPoller, RunPoller);
            });
             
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

        public void TimerTimeout( )
        {
            // The timeout path marks the service and closes the payout, but does not navigate.
            Logger.Info("Вихід на головне меню по тaймауту...");            
            ClientService["moved_to_main_menu"] = "1";
            ModuleContext.PaymentsReceiver?.ClosePayout();
        }

        private void RunPoller(object source, ElapsedEventArgs e)
        {
            // Each call creates a new poller and replaces the field, so Uninitialize disposes only
            // the most recent one.
            _confirmCashoutPoller =
               new QrConfirmCashoutPoller(
                   this.QrConfirmCashoutPollingInterval,
                   ModuleContext.ConnectionManager.PollerServices);
        }
    }
}
