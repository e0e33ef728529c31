/*
 * Shows the QR code from the NCP context and waits for the matching receipt, opening the final
 * page once LoadFinalPageByNcpId succeeds. The constructor sets the cash sums to the total with
 * commission and starts two helper timers. One toggles the receipt button; the other starts a
 * background poller thread that tries to load the receipt until it succeeds or the page is left.
 * LoadReceiptCommand lets the user load the receipt at once, and Uninitialize sets _unloaded and
 * then, on a background thread, stops the poller and both timers.
 */
using System;
using System.Threading;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;

using System.Windows.Input;
using Interfaces.ClientService;
using System.Timers;
using Utilities.TimerHelpers;
using Utilities;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class QrConfirmViewModel : NcpBase, IUninitializableModel
    {
        private string _qr;
        /// <summary>
        /// Set by Uninitialize; ends the poller loop and keeps a new poller from starting.
        /// </summary>
        private volatile bool _unloaded = false;
        private System.Timers.Timer _delayOfEnablingTheReceiptButton;
        private System.Timers.Timer _loadReceiptTimer;
        /// <summary>
        /// Set by a manual load through the command; ends the poller loop and keeps a new poller
        /// from starting.
        /// </summary>
        private volatile bool IsReceiptLoaded = false;
        private Thread _receiptPollerThread;
        private ManualResetEvent _exit;

        private bool _receiptButtonEnabled;

        public ICommand LoadReceiptCommand { get; }

        private IClientServiceManager _clientServiceManager;

        public IClientServiceManager ClientServiceManager
        {
            get
            {
                return _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>());
            }
        }

        public bool ReceiptButtonEnabled
        {
            get { return _receiptButtonEnabled; }
            set
            {
                _receiptButtonEnabled = value;
                NotifyPropertyChanged("ReceiptButtonEnabled");
            }
        }

        public string Qr
        {
            get
            {
                return _qr;
            }
            set
            {
                _qr = value;
                NotifyPropertyChanged("Qr");
            }
        }

        public QrConfirmViewModel()
        {
            Qr = PageVM.ClientServiceContext.NCPContext.DataResult;

            NcpBase.ClientService.UserMoneyCash = NcpBase.ClientService.TotalCashSum = NcpBase.ClientService.PaySumWithCommission;
            TimerHelper.StartTimer(ref _delayOfEnablingTheReceiptButton, 30, this.EnableReceiptButton, false);
            TimerHelper.StartTimer(ref _loadReceiptTimer, 60, this.StartReceiptPoller, false);
            LoadReceiptCommand = new RelayCommand(o =>
            {
                Run.OnBackgroundThread(
                   () =>
                   {
                       IsReceiptLoaded = LoadReceipt(true);
                   }
                   , 2, ThreadPriority.Normal);
            });

            UIDispatcher.StartTimer(180);
        }

        private void EnableReceiptButton(object source, ElapsedEventArgs e)
        {
            // Each tick inverts the current button state.
            ReceiptButtonEnabled = !ReceiptButtonEnabled;
        }

        private void StartReceiptPoller(object source, ElapsedEventArgs e)
        {

            // No poller starts when the receipt was already loaded by the command or the page is
            // being left.
            if (!IsReceiptLoaded && !this._unloaded)
            {
                _exit = new ManualResetEvent(false);
                _receiptPollerThread = new Thread(this.ReceiptPollerThread);
                _receiptPollerThread.SetApartmentState(System.Threading.ApartmentState.STA);
                _receiptPollerThread.Start();
            }
        }

        private void CloseReceiptPollerThread()
        {
            // Signalling _exit first lets the poller leave its wait normally; the event is closed
            // afterwards.
            _exit?.Set();
            if (_receiptPollerThread != null && _receiptPollerThread.IsAlive)
            {
                _receiptPollerThread.Abort();
            }
            _exit?.Close();
        }

        private void ReceiptPollerThread()
        {
            try
            {
                DateTime nextCheckMoment = DateTime.Now;
                DateTime minuteCounter = DateTime.Now;

                // WaitOne returns true once _exit is set, which ends the loop; otherwise each pass
                // waits one second. The first check is immediate, then runs every 15 seconds for 3
                // minutes and once a minute after that. For example, a check 3:05 after start
                // schedules the next one at 4:05.
                while (!_exit.WaitOne(1000, false) && !IsReceiptLoaded && !_unloaded)
                {//первые 3 минуты каждые 15 секунд, а потом только 1н в минуту
                    if (DateTime.Now >= nextCheckMoment)
                    {
                        if (LoadReceipt())
                            return;

                        nextCheckMoment = DateTime.Now >= minuteCounter.AddMinutes(3) ? DateTime.Now.AddMinutes(1) : DateTime.Now.AddSeconds(15);
                    }
                }
            }
            catch (Exception e)
            {
                PageVM.Logger.Error(e.Message,e);
            }
        }

        private static bool LoadReceipt(bool showMessageBox = false)
        {
            // Without an NCP id there is nothing to look up, so the load counts as failed.
            if (PageVM.ClientServiceContext.NCPContext.NCPId != null)
            {
                return UIDispatcher.LoadFinalPageByNcpId(PageVM.ClientServiceContext.NCPContext.NCPId.Value, showMessageBox);
            }
            return false;
        }


        public void Uninitialize()
        {
            // Set before the background cleanup, so a running poller stops at its next one-second
            // pass.
            _unloaded = true;
            Run.OnBackgroundThread(DespawnHardware, 2, ThreadPriority.Normal);
        }

        /// <summary>
        /// Вызывается при выходе их этой страницы из Uninitialize
        /// </summary>
        private void DespawnHardware()
        {
            CloseReceiptPollerThread();
            TimerHelper.StopTimer(ref _delayOfEnablingTheReceiptButton, this.EnableReceiptButton);
            TimerHelper.StopTimer(ref _loadReceiptTimer, this.StartReceiptPoller);
        }
    }
}
