/*
 * Drives a card-payment terminal through a native library object: BasePos declares the device
 * contract, the payment-state event and log-file helpers, and PosIngenico implements them. A
 * caller first runs TryCreateLib, then an Open overload, which records the COM-port or TCP
 * settings and starts a background thread that polls the terminal status and raises
 * PaymentStateChanged on each change. Every library command then runs through SendLibCommand or
 * SendLibCommandWithResult, which let one command run at a time through a shared reset event. Most
 * commands reopen the connection first with RefreshConnection and then poll WaitResultEx until
 * LastResult leaves the value 2 or a timeout passes.
 */
namespace PosTerminal
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using log4net;

    using Interfaces.Device;
    using Interfaces.PosTerminal;
    using Interfaces.PosTerminal.Enums;
    using Interfaces.PosTerminal.Events;
    using Interfaces.PosTerminal.Models;

    using Garvifen.BusinessObjects;

    /// <summary>
    /// Base for terminal drivers: subclasses supply every device operation, while this class owns
    /// the state-change event, the per-device log file location and pre-confirmation defaults that
    /// report the feature as off.
    /// </summary>
    public abstract class BasePos : IPosDevice
    {
        protected const int PayOperationTimeout = 60 * 1000; // 60s

        protected static readonly ILog Logger = LogManager.GetLogger("BasePos");

        #region Properties

        public abstract bool LibCreated { get; }

        public abstract DeviceType DeviceType { get; }

        #endregion

        #region Methods

        public abstract void TryCreateLib(bool enableLogs);

        public abstract bool Open(byte comPortNumber, int waitOperationTimeoutSeconds);

        public abstract bool Open(string ipAddress, string port, int waitOperationTimeoutSeconds);

        public abstract bool OpenPing();

        public abstract bool Close();

        public abstract bool Ping();

        public abstract string GetModel();

        public abstract string GetSerial();

        public abstract void Abort();

        public abstract bool Purchase(decimal sum, decimal amount, byte merchantId);

        public abstract bool Confirm();

        public abstract bool CheckConnection(int timeout);

        public abstract bool Settlement(byte? merchantId);

        public abstract bool UpdateFirmware();

        public abstract bool IsInitialized { get; }

        public abstract SettlementInfo CollectTotals();

        public abstract PaymentInfo CollectPaymentInfo(PaymentInfo cardInfo);

        #endregion

        #region IPosDevice members

        public event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

        /// <summary>
        /// In PosIngenico this is called from the status-polling thread while StatusLocker is held,
        /// so handlers run on that thread and inside the lock.
        /// </summary>
        protected virtual void OnPaymentStateChanged(PaymentStateEventArgs e)
        {
            PaymentStateChanged?.Invoke(this, e);
        }
        #endregion

        /// <summary>
        /// Set by GetSerial on every call, including to null when the read fails, and copied into
        /// each PaymentInfo built afterwards.
        /// </summary>
        protected string LastPosSerial { get; set; }

        #region Logging
        /// <summary>
        /// Builds the folder from the root of the system directory, so with the system directory on
        /// drive C the result is C:\Dispatcher\Pos\; the folder is created if absent, and the
        /// trailing backslash lets GetLogFullFilePath append a file name directly.
        /// </summary>
        protected string GetLogDirectoryPath()
        {
            var logsDirectory = Path.GetPathRoot(Environment.SystemDirectory) + @"Dispatcher\Pos\";
            if (!Directory.Exists(logsDirectory))
            {
                Directory.CreateDirectory(logsDirectory);
            }

            return logsDirectory;
        }

        protected string GetLogFullFilePath(string directoryPath)
        {
            // The name is the DeviceType name plus today's date as yyyyMMdd, so a new file starts
            // each day; an existing file is reused and not truncated.
            var logFullPath = directoryPath + string.Format("{0}.{1:yyyyMMdd}.log", DeviceType, DateTime.Now);
            if (!File.Exists(logFullPath))
            {
                File.Create(logFullPath).Dispose();
            }

            return logFullPath;
        }
        #endregion

        #region PreConfirmation

        /// <summary>
        /// Defaults for devices without pre-confirmation: no info, feature unsupported, and
        /// validation always passes so a purchase goes on unchanged.
        /// </summary>
        public virtual PreConfirmInfo GetPreConfirmInfo(PreConfirmRequestParams requestParams)
        {
            return null;
        }

        public virtual bool IsPreConfirmationSupported => false;

        public virtual string LibVersion => null;

        public virtual bool PreConfirmValidate(Func<PreConfirmValidateResult> valiate)
        {
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Driver for one terminal model; instance fields hold the chosen transport and timeout so
    /// RefreshConnection can reopen the same link before each command.
    /// </summary>
    public class PosIngenico : BasePos
    {
        private ECRCommXLib.BPOS1LibClass _lib;

        private const byte MerchantId = 1;
        private const int LBaudRate = 115200;
        /// <summary>
        /// Both the wait loop's result and Confirm, Ping and the other commands compare against
        /// this value to decide success.
        /// </summary>
        private const byte OkResult = 0; // LastResult code (LastErrorCode)

        /// <summary>
        /// Poll interval shared by WaitResultEx and the status thread.
        /// </summary>
        private const int ReadTimeoutMilliseconds = 50;
        /// <summary>
        /// Longest time a new command waits for the previous one to release _commandLocker.
        /// </summary>
        private const int CommadTimeoutMilliseconds = 1500; // wait command execute (test: 890)
        /// <summary>
        /// Pause between closing and reopening the link in RefreshConnection.
        /// </summary>
        private const int BetweenCommadsTimeoutMilliseconds = 1000;

        #region properties
        public override bool LibCreated => _lib != null;

        public override string LibVersion => _lib?.LibraryVersion ?? "unknown";

        /// <summary>
        /// Parses the library version once and caches it; an empty or unparsable version becomes
        /// 0.0 and is cached too, while a missing library returns 0.0 uncached, so a later
        /// successful TryCreateLib can still be read.
        /// </summary>
        public Version LiBVersion
        {
            get
            {
                if (_cachedVersion != null)
                {
                    return _cachedVersion;
                }

                return LibCreated
                           ? ((string.IsNullOrEmpty(_lib.LibraryVersion))
                                  ? (_cachedVersion = new Version(0, 0))
                                  : (_cachedVersion = ConvertToVersionOrDefault(_lib.LibraryVersion)))
                           : new Version(0, 0);
            }
        }
        public override bool IsPreConfirmationSupported => LiBVersion >= _minPreConfirmVersion;

        /// <summary>
        /// Resolved on first use and kept in a static field, so every instance shares the first
        /// resolved manager.
        /// </summary>
        protected SettingsConfig.SettingsManager SettingsManager => _storageManager ?? (_storageManager = Utilities.DependencyManager.Resolve<SettingsConfig.SettingsManager>());

        protected bool IsPreConfirmValidationEnabled => SettingsManager?.Settings?.DeviceSettings?.UsePreConfirmValidation == true;

        /// <summary>
        /// When validation is enabled, reaching ReadyToPreConfirm counts as a stop-and-succeed
        /// status for Purchase; otherwise the array is empty and only an OkResult outcome counts.
        /// </summary>
        protected byte[] PreConfirmValidationStatuses => IsPreConfirmValidationEnabled ? new[] { (byte)PosOperationStatus.ReadyToPreConfirm } : new byte[0];
        #endregion

        #region method
        /// <summary>
        /// Builds the library object on a thread-pool thread and blocks the caller until that work
        /// ends; errors are only logged, and LibCreated shows whether _lib was assigned.
        /// </summary>
        public override void TryCreateLib(bool enableLogs)
        {
            var readyEvent = new ManualResetEvent(false);

            ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        _lib = new ECRCommXLib.BPOS1LibClass();

                        if (enableLogs)
                        {
                            _lib.useLogging(1, GetLogFullFilePath(GetLogDirectoryPath()));
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message, e);
                    }
                    finally
                    {
                        readyEvent.Set();
                    }
                });

            // The finally block always sets the event, so this wait returns even when construction
            // throws.
            readyEvent.WaitOne();
        }

        /// <summary>
        /// Stores the port and timeout for later reconnects; the status thread starts only when the
        /// port opened.
        /// </summary>
        public override bool Open(byte comPortNumber, int waitOperationTimeoutSeconds)
        {
            this._waitOperationTimeoutSeconds = waitOperationTimeoutSeconds;
            _comPortNumber = comPortNumber;

            // Open Port
            var isOpen = this.SendLibCommandWithResult(() =>
                {
                    _lib.CommOpen(comPortNumber, LBaudRate);
                    return WaitResultEx() == OkResult;
                });

            this._isInitialized = isOpen;
            StartReadState();
            return isOpen;
        }

        /// <summary>
        /// Empty address or port fails at once without touching stored settings.
        /// </summary>
        public override bool Open(string ipAddress, string port, int waitOperationTimeoutSeconds)
        {
            if (string.IsNullOrEmpty(ipAddress) || string.IsNullOrEmpty(port))
            {
                return false;
            }
            this._waitOperationTimeoutSeconds = waitOperationTimeoutSeconds;
            this._ipAddress = ipAddress;
            this._port = port;

            // Open Port
            var isOpen = this.SendLibCommandWithResult(() =>
                {
                    _lib.CommOpenTCP(_ipAddress, _port);
                    return WaitResultEx() == OkResult;
                });

            // _useTcpIp selects the TCP path in RefreshConnection, and it stays false after a
            // failed open.
            this._isInitialized = _useTcpIp = isOpen;
            if (!isOpen)
            {
                // After a failed open Close clears _isInitialized, so the following StartReadState
                // returns without starting a thread.
                this.Close();
            }
            StartReadState();
            return isOpen;
        }

        /// <summary>
        /// Sets _isInitialized straight from the ping result; a failed ping has already closed the
        /// link.
        /// </summary>
        public override bool OpenPing()
        {
            _isInitialized = this.Ping();
            if (!IsInitialized)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clearing _isInitialized also ends the ReadState loop at its next poll.
        /// </summary>
        public override bool Close()
        {
            // Close Port
            this.SendLibCommand(() =>
                {
                    _lib.CommClose();
                });

            this._isInitialized = false;
            return true;
        }

        /// <summary>
        /// Pings over the current connection without RefreshConnection, and closes the link when
        /// the terminal does not answer OK.
        /// </summary>
        public override bool Ping()
        {
            var isInitialized = this.SendLibCommandWithResult(() =>
            {
                _lib.Ping();
                return WaitResultEx() == OkResult;
            });

            if (!isInitialized)
            {
                Close();
            }

            return isInitialized;
        }

        public override string GetModel()
        {
            return "POS Ingenico ECR: " + _lib?.LibraryVersion;
        }

        /// <summary>
        /// Returns the library's TerminalInfo after a fresh connection and a POSGetInfo call, or
        /// null if the reconnect, the query or the command wrapper fails.
        /// </summary>
        public override string GetSerial()
        {
            var serial = this.SendLibCommandWithResult(() =>
                {
                    if (!RefreshConnection())
                    {
                        return null;
                    }

                    _lib.POSGetInfo();
                    if (WaitResultEx() != OkResult)
                    {
                        return null;
                    }
                    return _lib.TerminalInfo;
                });
            LastPosSerial = serial;
            return serial;
        }

        /// <summary>
        /// Reconnects and then asks the library to cancel; it does not wait for a result.
        /// </summary>
        public override void Abort()
        {
            SendLibCommand(() =>
                {
                    if (!RefreshConnection())
                    {
                        return;
                    }

                    _lib.Cancel();
                });
        }

        /// <summary>
        /// The third parameter is passed to the library as the merchant id, and the default wait is
        /// doubled, so a 60-second setting allows 120 seconds.
        /// </summary>
        public override bool Purchase(decimal sum, decimal commissionSum, byte merchantId)
        {
            return this.SendLibCommandWithResult(() =>
                {
                    if (!RefreshConnection())
                    {
                        return false;
                    }

                    // The sum is converted to minor units: 12.34 plus a commission of 0.50 gives
                    // 12.84, times 100 is 1284; the cast to uint drops any fraction left after the
                    // multiplication.
                    _lib.Purchase((uint)((sum + commissionSum) * 100), 0, merchantId);
                    var okStatuses = PreConfirmValidationStatuses;
                    // Success is either an OkResult outcome or, with validation on, the terminal
                    // stopping at ReadyToPreConfirm; the wait loop ends early on that status so
                    // the caller can validate before confirming.
                    return WaitResultEx(_waitOperationTimeoutSeconds * 2, okStatuses) == OkResult ||
                           okStatuses.Contains(_lib.LastStatMsgCode);
                });
        }

        /// <summary>
        /// Runs only when the library version supports it, the setting is on and a validator is
        /// given; otherwise it returns true so the purchase goes on.
        /// </summary>
        public override bool PreConfirmValidate(Func<PreConfirmValidateResult> validate)
        {
            if (!IsPreConfirmationSupported || !IsPreConfirmValidationEnabled || validate == null)
            {
                return true;
            }

            var validateResult = validate.Invoke();
            // A null result counts as failure, and the pending transaction is cancelled through
            // Abort.
            if (validateResult?.Result != true)
            {
                Logger.Info("PreConfirm validation failed, aborting transaction");
                Abort();
                return false;
            }

            // The validated amount replaces the purchase amount in minor units, so 15.5 becomes
            // 1550, with no additional amount.
            return CorrectTransaction((uint)(validateResult.Amount * 100), 0);
        }

        /// <summary>
        /// Confirms on the existing connection; unlike most commands there is no reconnect first,
        /// which keeps the pending transaction's link open.
        /// </summary>
        public override bool Confirm()
        {
            Logger.Debug("_lib.Confirm before");
            return this.SendLibCommandWithResult(() =>
                {
                    Logger.Debug("_lib.Confirm performing");
                    _lib.Confirm();
                    var lastResult = this.WaitResultEx();
                    Logger.Debug("_lib.Confirm completed");
                    return lastResult == OkResult;
                });
        }

        public override bool CheckConnection(int timeout)
        {
            return SendLibCommandWithResult(
                () =>
                    {
                        if (!RefreshConnection())
                        {
                            return false;
                        }

                        // The argument 1 is passed unchanged to the library.
                        _lib.CheckConnection(1);
                        return WaitResultEx() == OkResult;
                    });
        }
        #endregion

        public override bool Settlement(byte? merchantId)
        {
            return SendLibCommandWithResult(
                () =>
                    {
                        if (!RefreshConnection())
                        {
                            return false;
                        }

                        // A null merchant id is sent as 0.
                        _lib.Settlement(merchantId ?? 0);
                        return WaitResultEx() == OkResult;
                    }); 
        }

        /// <summary>
        /// Runs the amount correction on the current connection with the doubled timeout used for
        /// purchases.
        /// </summary>
        private bool CorrectTransaction(uint ulAmount, uint ulAddAmount)
        {
            Logger.Info($"Perform CorrectTransaction ulAmount:{ulAmount} ulAddAmount: {ulAddAmount}.");
            var result = SendLibCommandWithResult(() =>
            {
                _lib.CorrectTransaction(ulAmount, ulAddAmount);
                return WaitResultEx(_waitOperationTimeoutSeconds * 2) == OkResult;
            });
            Logger.Info("Perform CorrectTransaction finished.");
            return result;
        }

        #region Helpers
        /// <summary>
        /// Any parse failure, including null or malformed text, yields version 0.0 instead of an
        /// exception.
        /// </summary>
        private static Version ConvertToVersionOrDefault(string version)
        {
            try
            {
                return new Version(version);
            }
            catch (Exception)
            {
                return new Version(0, 0);
            }
        }

        /// <summary>
        /// Polls every ReadTimeoutMilliseconds; the timeout is in seconds and defaults to the value
        /// given to Open.
        /// </summary>
        private byte WaitResultEx(int? timeout = null, byte[] successStatuses = null)
        {
            timeout = timeout ?? _waitOperationTimeoutSeconds;
            successStatuses = successStatuses ?? new byte[0];
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Keeps waiting only while LastResult equals 2, no listed success status has been
            // reached, and the timeout has not passed.
            while ((_lib.LastResult == 2) && 
                ( successStatuses.Length <= 0 || !successStatuses.Contains(_lib.LastStatMsgCode)) && 
                (stopWatch.Elapsed < TimeSpan.FromSeconds(timeout.Value)))
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(ReadTimeoutMilliseconds));
            }

            var errorCode = _lib.LastErrorCode; // LastResult code ("0" - Ok, ...)
            var errorDescription = _lib.LastErrorDescription;

            stopWatch.Stop();
            // Returns the library's last result as it stands after the loop, so a timeout returns
            // whatever LastResult holds then.
            return _lib.LastResult;
        }

        /// <summary>
        /// Runs on the thread from StartReadState and stops once IsInitialized turns false.
        /// </summary>
        private void ReadState()
        {
            while (IsInitialized)
            {
                int currentState = _lib.LastStatMsgCode;
                // Codes that are not defined in PosOperationStatus are mapped to status 0, so
                // unknown codes show up as that status.
                var state = (PosOperationStatus)(Enum.IsDefined(typeof(PosOperationStatus), currentState) ? currentState : 0);
                CheckStateChanged(state);
                Thread.Sleep(TimeSpan.FromMilliseconds(ReadTimeoutMilliseconds));
            }
        }

        /// <summary>
        /// The first check skips the lock in the common unchanged case; the second check inside the
        /// lock keeps two callers from raising the same change twice.
        /// </summary>
        private void CheckStateChanged(PosOperationStatus state)
        {
            if (state == _currentState)
            {
                return;
            }

            lock (StatusLocker)
            {
                if (state == _currentState)
                {
                    return;
                }

                _currentState = state;
                OnPaymentStateChanged(new PaymentStateEventArgs(_currentState));
            }
        }

        /// <summary>
        /// Builds a PaymentInfo from the library's last transaction fields; with a caller object
        /// given, it fills only those of its keys that are empty.
        /// </summary>
        public override PaymentInfo CollectPaymentInfo(PaymentInfo cardInfo)
        {
            var paymentInfo = new PaymentInfo
            {
                CardHolderName = _lib.CardHolder,
                CardNumber = _lib.PAN,
                TransactionRrn = _lib.RRN,
                Amount = _lib.Amount.ToString(),
                AuthCode = _lib.AuthCode,
                CurrencyCode = _lib.CurrencyCode,
                ExpDate = _lib.ExpDate,
                InvoiceNum = _lib.InvoiceNum.ToString(),
                IssuerName = _lib.IssuerName,
                PosTerminalId = _lib.TerminalID,
                PosMerchantId = _lib.MerchantID,
                ResponseCode = _lib.ResponseCode.ToString(),
                ResultCode = _lib.LastResult.ToString(),
                PosSerial = LastPosSerial,
                LibVersion = _lib.LibraryVersion,
            };

            if (cardInfo == null)
            {
                return paymentInfo;
            }

            // A value already set on cardInfo is kept, and an empty library value never overwrites
            // anything.
            foreach (var key in Garvifen.BusinessObjects.DataKeys.PosDataKeys.PaymentInfoKeys)
            {
                if (string.IsNullOrEmpty(cardInfo.Value(key)))
                {
                    var libValue = paymentInfo.Value(key);
                    if (!string.IsNullOrEmpty(libValue))
                    {
                        cardInfo.SetValue(key, libValue);
                    }
                }
            }
            // Response and result codes are always overwritten from the library, even when
            // cardInfo already held values.
            cardInfo.ResponseCode = _lib.ResponseCode.ToString();
            cardInfo.ResultCode = _lib.LastResult.ToString();
            return cardInfo;
        }

        /// <summary>
        /// Copies the current library transaction fields into the shape used for pre-confirmation
        /// validation.
        /// </summary>
        public override PreConfirmInfo GetPreConfirmInfo(PreConfirmRequestParams requestParams)
        {
            var paymentInfo = CollectPaymentInfo(null);
            return new PreConfirmInfo()
            {
                Pan = paymentInfo.CardNumber,
                Amount = paymentInfo.Amount,
                ExpDate = paymentInfo.ExpDate,
                PosSerial = paymentInfo.PosSerial,
                CardHolderName = paymentInfo.CardHolderName,
                CurrencyCode = paymentInfo.CurrencyCode,
                InvoiceNum = paymentInfo.InvoiceNum,
                IssuerName = paymentInfo.IssuerName,
                PosMerchantId = paymentInfo.PosMerchantId,
                PosTerminalId = paymentInfo.PosTerminalId,
                ResponseCode = paymentInfo.ResponseCode,
                ResultCode = paymentInfo.ResultCode,
                TransactionRrn = paymentInfo.TransactionRrn,
            };
        }

        /// <summary>
        /// Reads the totals fields as the library holds them, so it is meant to follow Settlement.
        /// </summary>
        public override SettlementInfo CollectTotals()
        {
            var cardInfo = new SettlementInfo
            {
                TotalsDebitAmt = _lib.TotalsDebitAmt,
                TotalsDebitNum = _lib.TotalsDebitNum,
                TotalsCreditNum = _lib.TotalsCreditNum,
                TotalsCancelledAmt = _lib.TotalsCancelledAmt,
                TotalsCancelledNum = _lib.TotalsCancelledNum,
                TotalsCreditAmt = _lib.TotalsCreditAmt,
            };

            return cardInfo;
        }

        #endregion

        #region Locking
        /// <summary>
        /// Starts signalled so the first command runs at once; each command resets it while running
        /// and sets it again in finally.
        /// </summary>
        private readonly ManualResetEvent _commandLocker = new ManualResetEvent(true);
        /// <summary>
        /// Static, so state-change checks across all instances share this one lock.
        /// </summary>
        private static readonly object StatusLocker = new object();
        
        /// <summary>
        /// Waits up to CommadTimeoutMilliseconds for the previous command and then runs the action;
        /// exceptions are logged and not rethrown.
        /// </summary>
        private void SendLibCommand(Action action)
        {
            _commandLocker.WaitOne(CommadTimeoutMilliseconds);
            try
            {
                _commandLocker.Reset();
                action.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            finally
            { 
                _commandLocker.Set();
            }
        }

        /// <summary>
        /// Same wrapper returning a value; when the action throws, the result is default(T), so
        /// false for bool and null for string.
        /// </summary>
        private T SendLibCommandWithResult<T>(Func<T> action)
        {
            _commandLocker.WaitOne(CommadTimeoutMilliseconds);
            try
            {
                _commandLocker.Reset();
                return action.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            finally
            {
                _commandLocker.Set();
            }

            return default(T);
        }
        #endregion

        /// <summary>
        /// Closes an open link, pauses, and reopens using the transport from the last successful
        /// Open; on failure the link is closed but _isInitialized is left as it was.
        /// </summary>
        private bool RefreshConnection()
        {
            if (IsInitialized)
            {
                _lib.CommClose(); 
                Thread.Sleep(BetweenCommadsTimeoutMilliseconds);
            }
            if (_useTcpIp)
            {
                _lib.CommOpenTCP(_ipAddress, _port);    
            }
            else
            {
                // Open Port
                _lib.CommOpen(_comPortNumber, LBaudRate);    
            }
            
            var refreshed = WaitResultEx() == OkResult;
            if (!refreshed)
            {
                _lib.CommClose();
            }

            return refreshed;
        }

        /// <summary>
        /// A new polling thread is started on every successful open.
        /// </summary>
        private void StartReadState()
        {
            if (!IsInitialized)
            {
                return;
            }
            _stateThread = new Thread(ReadState);
            _stateThread.Start();
        }

        public override bool UpdateFirmware()
        {
            return false;
        }

        #region posProperties
        public override bool IsInitialized => _isInitialized;

        public override DeviceType DeviceType => DeviceType.POS_Ingencio_IPP;
        #endregion

        /// <summary>
        /// Lowest library version for which IsPreConfirmationSupported is true.
        /// </summary>
        protected readonly Version _minPreConfirmVersion = new Version("1.10.5.8");
        private Thread _stateThread;
        /// <summary>
        /// Volatile because the status thread writes it and CheckStateChanged reads it before
        /// taking the lock.
        /// </summary>
        private volatile PosOperationStatus _currentState;
        private static SettingsConfig.SettingsManager _storageManager;
        private int _waitOperationTimeoutSeconds;
        private bool _isInitialized;
        private byte _comPortNumber;
        private string _ipAddress;
        private string _port;
        private bool _useTcpIp;
        private Version _cachedVersion;
    }
}
