/*
 * Base view model for QR confirmation pages. It takes the QR string from the NCP context, sets the
 * client service's cash sums to its pay sum with commission, and starts the page timeout. Two
 * timers are started with values 30 and 60. The first toggles the receipt button. The second
 * starts a poller thread that keeps trying to load the final page for the NCP id.
 * LoadReceiptCommand tries the same load on demand. Uninitialize marks the model unloaded, then
 * stops the poller and both timers.
 */
using System;
using System.Threading;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using log4net;
using System.Timers;
using System.Windows.Input;
using Utilities;
using Utilities.TimerHelpers;

namespace Dispatcher.Xaml.NCP.ViewModels;

public class BaseQrConfirmVM : NcpBase, IUninitializableModel
{
    private string _qr;
    private volatile bool _unloaded = false;
    private System.Timers.Timer _loadReceiptTimer;
    private System.Timers.Timer _delayOfEnablingTheReceiptButton;

    private Thread _receiptPollerThread;
    private ManualResetEvent _exit;
    private volatile bool IsReceiptLoaded = false;

    private bool _receiptButtonEnabled;

    private IClientServiceManager _clientServiceManager;
    public IClientServiceManager ClientServiceManager => _clientServiceManager ??= DependencyManager.Resolve<IClientServiceManager>();

    protected virtual int PollingInterval => 15; // default value
    protected virtual int PollingIntervalAfterWait => 30; // default value
    public virtual int QrTimeout => 180;

    public ICommand LoadReceiptCommand { get; }

    public BaseQrConfirmVM() : base()
    {
        // SetQr is virtual and called from the base constructor, so an override runs before the
        // derived constructor's body.
        SetQr();

        ClientService.UserMoneyCash = ClientService.TotalCashSum = ClientService.PaySumWithCommission;

        TimerHelper.StartTimer(ref _delayOfEnablingTheReceiptButton, 30, EnableReceiptButton, false);
        TimerHelper.StartTimer(ref _loadReceiptTimer, 60, StartReceiptPoller, false);

        // The manual load runs off the UI thread and may show a message box. Its result sets
        // IsReceiptLoaded, which ends a running poller at its next tick and keeps a later one from
        // starting.
        LoadReceiptCommand = new RelayCommand(o=>Run.OnBackgroundThread(() => { IsReceiptLoaded = LoadReceipt(true); }));

        UIDispatcher.StartTimer(QrTimeout);
    }

    public virtual void SetQr()
    {
        Qr = PageVM.ClientServiceContext.NCPContext.DataResult;
    }

    public string Qr
    {
        get { return _qr; }
        set
        {
            _qr = value;
            NotifyPropertyChanged(nameof(Qr));
        }
    }

    public bool ReceiptButtonEnabled
    {
        get { return _receiptButtonEnabled; }
        set
        {
            _receiptButtonEnabled = value;
            NotifyPropertyChanged(nameof(ReceiptButtonEnabled));
        }
    }

    public void Uninitialize()
    {
        _unloaded = true;
        // _unloaded is set synchronously first, so the poller and timer callbacks stop even before
        // cleanup runs.
        Run.OnBackgroundThread(() =>
        {
            CloseReceiptPollerThread();

            TimerHelper.StopTimer(ref _delayOfEnablingTheReceiptButton, EnableReceiptButton);
            TimerHelper.StopTimer(ref _loadReceiptTimer, StartReceiptPoller);
        });
    }

    #region Polling of receipt

    private void StartReceiptPoller(object source, ElapsedEventArgs e)
    {
        // Each elapse that passes this check creates a new event and thread, replacing the
        // references to any earlier ones.
        if (!IsReceiptLoaded && !_unloaded)
        {
            _exit = new ManualResetEvent(false);
            _receiptPollerThread = new Thread(ReceiptPollerThread);
            _receiptPollerThread.SetApartmentState(ApartmentState.STA);
            _receiptPollerThread.Start();
        }
    }

    private void CloseReceiptPollerThread()
    {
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
            DateTime polling = DateTime.Now;
            DateTime start = DateTime.Now;

            // Ticks every second. The first load is tried on the first tick, because polling
            // starts at now.
            while (!_exit.WaitOne(1000))
            {
                if (IsReceiptLoaded)
                {
                    return;
                }
                if (_unloaded)
                {
                    return;
                }

                if (DateTime.Now >= polling)
                {
                    if (LoadReceipt(false))
                    {
                        return;
                    }

                    // With PollingInterval 15, retries come about every 15 s, rounded up to the 1
                    // s tick, for 3 minutes after the thread starts. After that they come every
                    // minute.
                    if (DateTime.Now < start.AddMinutes(3))
                    {
                        polling = DateTime.Now.AddSeconds(PollingInterval);
                    }
                    else
                    {
                        polling = DateTime.Now.AddMinutes(1);
                    }
                }
            }
        }
        catch (Exception e)
        {
            PageVM.Logger.Error(e.Message, e);
        }
    }

    /// <summary>
    /// With no NCPId, returns false without trying.
    /// </summary>
    private static bool LoadReceipt(bool showMessageBox)
    {
        if (PageVM.ClientServiceContext.NCPContext.NCPId != null)
        {
            return UIDispatcher.LoadFinalPageByNcpId(PageVM.ClientServiceContext.NCPContext.NCPId.Value, showMessageBox);
        }
        return false;
    }

    #endregion

    private void EnableReceiptButton(object source, ElapsedEventArgs e)
    {
        // Flips rather than sets, so each elapse inverts the button state.
        ReceiptButtonEnabled = !ReceiptButtonEnabled;
    }
}
