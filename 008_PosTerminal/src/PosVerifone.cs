/*
 * Drives a Verifone terminal through a COM library object whose callbacks deliver results.
 * Commands go through ExecuteCommand, which serializes them on a static event and, on TCP, can
 * reconnect first; most then call a library method and block in WaitResponse until OnTrxComplete
 * stores the result code and signals ResponseEvent. Status-text callbacks are re-encoded, mapped
 * to a PosOperationStatus and raised as PaymentStateChanged. PurchasePending stays reset from
 * Purchase until Confirm ends or the purchase fails, letting Ping, GetSerial and Abort see a
 * payment in flight.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using Interfaces.PosTerminal.Enums;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using log4net;
using Garvifen.BusinessObjects.DataKeys;


namespace PosTerminal
{
    public class PosVerifone : BasePos
    {
        protected static readonly ILog Logger = LogManager.GetLogger("PosVerifone");
        private static readonly object StatusLocker = new object();
        private static readonly object ResponseLocker = new object();
        /// <summary>
        /// Manual-reset, so each command that waits for a result resets it before sending;
        /// OnTrxComplete sets it, and WaitResponse also sets it on timeout.
        /// </summary>
        private static readonly ManualResetEvent ResponseEvent = new ManualResetEvent(false);
        /// <summary>
        /// Signalled when no purchase is in flight; Purchase resets it, and it is set again when
        /// the purchase fails or Confirm ends.
        /// </summary>
        private static readonly ManualResetEvent PurchasePending = new ManualResetEvent(true);
        /// <summary>
        /// Gate for ExecuteCommand: reset while a command runs and set when it finishes; Abort sets
        /// it to get past a running purchase.
        /// </summary>
        private static readonly ManualResetEvent _operationLocker = new ManualResetEvent(true);
        private string _ipAddres;
        private string _port;
        private bool _tcpConnectionUsed;
        private int _waitOperationTimeoutSeconds;
        private const int OpenCloseTimeoutMilliseconds = 50;
        private const int CommadTimeoutMilliseconds = 30000;
        private bool _isInitialized;
        /// <summary>
        /// Shared between Abort and the OnTrxComplete callback.
        /// </summary>
        private volatile bool _abortCalled;
        private uint _authCode;
        private string _statusMessage;
        private volatile PosOperationStatus _currentState;
        private const byte OkResult = 0;
        private AXECR98Lib.AxECRClass98Class _lib;
        private volatile bool _isOpen;
        /// <summary>
        /// Reported by WaitResponse on timeout when no result code has arrived, so a timeout never
        /// looks like OkResult (0).
        /// </summary>
        private const uint CustomFailedAuthCode = 50020;

        public override bool IsInitialized => _isInitialized;
        public override Interfaces.Device.DeviceType DeviceType => Interfaces.Device.DeviceType.PosVerifone;

        public override bool LibCreated => _lib != null;

        /// <summary>
        /// Locked because the completion callback writes it while waiting commands read it.
        /// </summary>
        public uint AuthCode
        {
            get
            {
                lock (ResponseLocker)
                {
                    return _authCode;
                }
            }
            set
            {
                lock (ResponseLocker)
                {
                    _authCode = value;
                }
            }
        }

        public override void TryCreateLib(bool enableLogs)
        {
            // The object is created and its events wired on a pool thread. The caller waits until
            // the worker sets mre: after setup, after a failure, or at once when the object exists.
            var mre = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (_lib != null)
                {
                    mre.Set();
                    return;
                }

                try
                {
                    Logger.Info("Создаем объект POS verifone");

                    _lib = new AXECR98Lib.AxECRClass98Class();

                    _lib.EnableLogs = enableLogs ? 1 : 0;
                    _lib.OnMsgReceived += LibOnOnMsgReceived;
                    _lib.OnTrxComplete += LibOnOnTrxComplete;
                    _lib.EventIf = (short)1;
                    _lib.LogPath = @"C:\RenvaRio\LOG\POS";

                    Logger.Info("Объект POS Verifone создан и настроен");
                    mre.Set();
                    Logger.Info("mre.Set();");
                }
                catch (Exception exc)
                {
                    Logger.Error("Не удалось создать объект POS verifone", exc);
                    mre.Set();
                }
            });

            mre.WaitOne();
        }

        public override bool Open(byte comPortNumber, int waitOperationTimeoutSeconds)
        {
            if (_isInitialized)
                return true;

            // Only records the timeout and opens the port; the initialized flag is set later by
            // OpenPing, which pings over the serial connection.
            _waitOperationTimeoutSeconds = waitOperationTimeoutSeconds;

            try
            {
                _lib.PosOpen(comPortNumber);
                _isOpen = true;
                _tcpConnectionUsed = false;
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }

        public override bool Open(string ipAddress, string port, int waitOperationTimeoutSeconds)
        {
            if (_isInitialized)
                return true;

            _waitOperationTimeoutSeconds = waitOperationTimeoutSeconds;

            try
            {
                // The port must parse as a short and the address be non-empty: "8000" works, while
                // "70000" or an empty address returns false without contacting the terminal.
                if (short.TryParse(port, out var portNum) && !string.IsNullOrEmpty(ipAddress))
                {
                    _ipAddres = ipAddress;
                    _port = port;
                    _tcpConnectionUsed = true;

                    // Over TCP the open is done by PingInternal, which reconnects through
                    // ExecuteCommand and sets the initialized flag from the ping result.
                    return PingInternal();
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }

        public override bool OpenPing()
        {
            // Over TCP Open already pinged, so the existing state is returned; serial connections
            // are pinged here.
            if (!_tcpConnectionUsed)
                _isInitialized = Ping();

            return IsInitialized;
        }

        public override bool Close()
        {
            CloseInternal();
            // The flag is cleared even if the library fails to close the port.
            _isInitialized = false;
            return true;
        }

        public override bool Ping()
        {
            // Over TCP no traffic is sent; the state from the last ping is returned.
            if (!_tcpConnectionUsed)
                return PingInternal();
            return IsInitialized;
        }

        private bool PingInternal()
        {
            // Waits up to PayOperationTimeout for a running purchase to finish, then pings anyway.
            PurchasePending.WaitOne(PayOperationTimeout);
            _isInitialized = ExecuteCommand(() =>
                {
                    ResponseEvent.Reset();
                    _lib.PosPing();
                    // Success needs a completion within 10 s with code 0; the connection is left
                    // open for later commands.
                    return WaitResponse(out var authCode, 10) && authCode == OkResult;
                }, needOpenConnection: true, needCloseConnection: false);

            return _isInitialized;
        }

        public override string GetModel()
        {
            return "POS Verifone";
        }

        public override string GetSerial()
        {
            try
            {
                // Once a serial is cached, later calls return it without querying the terminal.
                if (!string.IsNullOrEmpty(LastPosSerial))
                    return LastPosSerial;

                // Waits without timeout for any in-flight purchase, so the query cannot interleave
                // with a payment.
                PurchasePending.WaitOne();
                var info = ExecuteCommand(() => _lib.PosGetInfo());

                LastPosSerial = info;

                return info;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }

            return LastPosSerial;
        }

        public override void Abort()
        {
            try
            {
                // A signalled PurchasePending means no purchase is running, so the abort is
                // skipped.
                if (PurchasePending.WaitOne(0))
                {
                    Logger.Info("Nothing to abort. No purchase performing");
                    return;
                }

                // Opening the gate lets this command run at once instead of waiting up to 30 s
                // behind the purchase holding it.
                _operationLocker.Set();
                ExecuteCommand(() =>
                {
                    // Set before the abort command so the next completion callback is swallowed
                    // instead of storing a result or waking a waiter; the connection is reopened
                    // only over TCP and only when not already open.
                    _abortCalled = true;
                    _lib.PosAbortTrx();
                    return true;
                }, needOpenConnection: !_isOpen, needCloseConnection: false);

                // Gives the purchase 15 ms to finish; finally clears the flag even if no callback
                // consumed it.
                PurchasePending.WaitOne(15);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                Logger.Error(e);
            }
            finally
            {
                _abortCalled = false;
            }
        }

        public override bool Purchase(decimal sum, decimal commissionSum, byte merchantId)
        {
            PurchasePending.Reset();
            ResponseEvent.Reset();

            var purchaseResult = false;
            try
            {
                // Merchant 1 is sent as 0; any other id passes through, so 2 stays 2.
                byte merchant = merchantId == 1 ? (byte)0 : merchantId;

                purchaseResult = ExecuteCommand(() =>
                {
                    // The library takes the total as a double: sum 100.50 plus commission 1.50 is
                    // sent as 102.0.
                    _lib.PosPurchaseMer(Convert.ToDouble(sum + commissionSum), 0, merchant);
                    return WaitResponse(out var authCode) && authCode == OkResult;
                });

                return purchaseResult;
            }
            catch (Exception e)
            {
                Logger.Error("Помилка під час Purchase!", e);
                purchaseResult = false;
                return false;
            }
            finally
            {
                // A successful purchase leaves PurchasePending reset; in this class only Confirm
                // sets it again.
                if (!purchaseResult)
                    PurchasePending.Set();
            }
        }

        public override bool Confirm()
        {
            try
            {
                // Reconnect is skipped so the confirm uses the connection left open by the
                // purchase.
                return ExecuteCommand(() =>
                {
                    ResponseEvent.Reset();
                    _lib.PosConfirm();
                    return WaitResponse(out var authCode) && authCode == OkResult;
                }, needOpenConnection: false, needCloseConnection: false);
            }
            finally
            {
                // Ends the purchase whether the confirm succeeds, fails or throws.
                PurchasePending.Set();
            }
        }

        public override bool CheckConnection(int timeout)
        {
            ResponseEvent.Reset();

            return ExecuteCommand(() =>
            {
                _lib.PosEchoTest();
                // Success needs a completion within timeout seconds and the last status message
                // containing the expected text; the result code itself is not compared.
                return WaitResponse(out var authCode, timeout) && _statusMessage.Contains("СХВАЛЕНО");
            });
        }

        public override bool Settlement(byte? merchantId)
        {
            ResponseEvent.Reset();

            return ExecuteCommand(() =>
            {
                if (merchantId != null)
                    _lib.PosSettleReportedMer(merchantId.Value);
                else
                    _lib.PosSettleReported();

                // Any completion counts as success, whatever its code; only a timeout fails.
                if (!WaitResponse(out var errorCode))
                    return false;

                CollectTotals();
                
                return true;
            });
        }

        public override PaymentInfo CollectPaymentInfo(PaymentInfo cardInfo)
        {
            // Builds a fresh record from the library's last-transaction properties; ResponseCode
            // is the last code stored by OnTrxComplete, not the timeout code WaitResponse reports.
            var transaction = new PaymentInfo
            {
                CardHolderName = _lib.CardName,
                CardNumber = _lib.TrxPANp,
                TransactionRrn = _lib.TrxRRNp,
                Amount = _lib.LastTrxAmount.ToString(CultureInfo.InvariantCulture),
                AuthCode = _lib.ApprovalCode,
                CurrencyCode = _lib.CurrencyCode.ToString(),
                ExpDate = $"{_lib.CardExpireMonth}/{_lib.CardExpireYear}",
                InvoiceNum = _lib.InvoceNumber.ToString(),
                IssuerName = _lib.IssuerName,
                PosTerminalId = _lib.TerminalID,
                PosMerchantId = _lib.MerchantId,
                ResponseCode = AuthCode.ToString(),
                PosSerial = LastPosSerial,
                LibVersion = _lib.DLLVersion
            };

            if (cardInfo == null)
                return transaction;

            // Merging keeps each non-empty value already in cardInfo and fills only gaps: with an
            // RRN present and no AuthCode, the RRN stays and AuthCode comes from the library.
            foreach (var key in PosDataKeys.PaymentInfoKeys)
            {
                if (!string.IsNullOrEmpty(cardInfo.Value(key)))
                    continue;

                var value = transaction.Value(key);
                if (!string.IsNullOrEmpty(value))
                    cardInfo.SetValue(key, value);
            }

            return cardInfo;
        }

        public override SettlementInfo CollectTotals()
        {
            try
            {
                return new SettlementInfo
                {
                    TotalsDebitAmt = _lib.LastTrxAmount,
                    TotalsDebitNum = (uint) _lib.SalesCount,
                    TotalsCreditNum = (uint) _lib.TotalTrxCount,
                    TotalsCreditAmt = _lib.LastTrxTotalAmount,
                    TotalsCancelledAmt = _lib.LastTrxAddAmount,
                    TotalsCancelledNum = (uint) _lib.RefundsCount
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return new SettlementInfo();
            }
        }

        public override bool UpdateFirmware()
        {
            return false;
        }

        private bool OpenInternal()
        {
            try
            {
                if (_isOpen)
                    return true;

                // Uses the address stored by Open; the library is switched to TCP and opened, then
                // given 50 ms to settle.
                if (short.TryParse(_port, out var portNum) && !string.IsNullOrEmpty(_ipAddres))
                {
                    _lib.PosIP = _ipAddres;
                    _lib.PosPort = (ushort) portNum;
                    _lib.TransportType = 2; // TCP

                    _lib.PosOpen(0);
                    Thread.Sleep(OpenCloseTimeoutMilliseconds);
                    _tcpConnectionUsed = true;
                    _isOpen = true;

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return false;
            }
        }

        private bool CloseInternal()
        {
            if (!_isOpen)
                return true;

            try
            {
                _lib.PosClose();

                // On a library error _isOpen stays true and false is returned; the 50 ms pause
                // follows every attempt.
                _isOpen = false;
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            finally
            {
                Thread.Sleep(OpenCloseTimeoutMilliseconds);
            }

            return false;
        }

        private void Reconnect()
        {
            // Only TCP connections are recycled; a serial port stays as opened.
            if (!_tcpConnectionUsed)
                return;

            CloseInternal();
            OpenInternal();
        }

        private T ExecuteCommand<T>(Func<T> command, bool needOpenConnection = true, bool needCloseConnection = false)
        {
            // Waits at most 30 s for the previous command, then takes the gate regardless of the
            // wait result.
            _operationLocker.WaitOne(CommadTimeoutMilliseconds);
            try
            {
                _operationLocker.Reset();

                // With needOpenConnection on TCP, the link is closed and reopened before the
                // command.
                if (_tcpConnectionUsed && needOpenConnection)
                    Reconnect();

                return command == null ? default : command.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                throw;
            }
            finally
            {
                // Exceptions are logged and rethrown; the gate is reopened either way.
                if (_tcpConnectionUsed && needCloseConnection)
                    CloseInternal();

                _operationLocker.Set();
            }
        }

        private bool WaitResponse(out uint autCode, int? timeoutSec = null)
        {
            if (timeoutSec == null)
                timeoutSec = _waitOperationTimeoutSeconds;

            if (ResponseEvent.WaitOne(TimeSpan.FromSeconds(timeoutSec.Value)))
            {
                autCode = AuthCode;
                return true;
            }

            // On timeout the stored code is reported unless it is 0, which becomes
            // CustomFailedAuthCode, so stored 0 gives 50020. The event is left set, which is why
            // waiting commands reset it first.
            autCode = AuthCode == 0 ? CustomFailedAuthCode : AuthCode;
            ResponseEvent.Set();
            Logger.Info($"Timeout {timeoutSec} occured");

            return false;
        }

        private void LibOnOnTrxComplete(uint authCode)
        {
            // A callback following an abort is dropped once and the flag cleared.
            if (_abortCalled)
            {
                _abortCalled = false;
                return;
            }

            Logger.Info($"LibOnOnTrxComplete authCode = {authCode}");

            // Stores the code before setting the event so a woken WaitResponse reads this
            // completion's code.
            AuthCode = authCode;
            ResponseEvent.Set();
        }

        private void LibOnOnMsgReceived(string statusMessage)
        {
            // Reinterprets the string's bytes in the system default encoding as windows-1251 text.
            var message = ChangeEncoding(statusMessage, Encoding.Default, Encoding.GetEncoding("windows-1251"));
            // Repeated messages are dropped; the check is repeated under the lock before the state
            // is changed and raised.
            if (_statusMessage == message)
                return;

            lock (StatusLocker)
            {
                if (message == _statusMessage)
                    return;

                _statusMessage = message;
                _currentState = GetState(_statusMessage);
                // Raised inside the lock, so state events go out in the order messages were
                // accepted.
                OnPaymentStateChanged(new PaymentStateEventArgs(_currentState));
            }
            Logger.Info($"statusMessage = {message}");
        }

        private static PosOperationStatus GetState(string statusMessage)
        {
            return VerifoneTextStatusDictionary.GetState(statusMessage);
        }

        private static string ChangeEncoding(string text, Encoding sourceEncoding, Encoding targetEncoding)
        {
            var bytes = sourceEncoding.GetBytes(text);
            return targetEncoding.GetString(bytes);
        }


    }
}
