/*
 * Records client service payments for a kiosk terminal. Each payment is opened in the local
 * payment store with a PayId and an open time, gets its sums and status, and is closed, with
 * receipts optionally printed for the last payment group. When several services are handled
 * together, the first service's PayId is made first and passed as the parent id to every open
 * call, so the records are linked; LoadPaymentsForCheck later gathers that parent and its
 * children. Dependencies are resolved lazily through DependencyManager and cached in fields. The
 * _transaction field carries the open SQLite transaction from opening until commit or rollback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Printers;
using Garvifen.BusinessObjects.Service;
using Garvifen.Terminal.Modules.Helper;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.ClientService;
using Interfaces.Device;
using Interfaces.Device.Dispenser;
using Interfaces.Device.CoinAcceptor;
using Interfaces.DB;
using Interfaces.Language;
using Interfaces.Modules;
using Interfaces.Printers;
using Interfaces.RequisitesValidation;
using Interfaces.Statistic;
using Interfaces.UI;
using log4net;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.TerminalServer.PaymentsService;
using SettingsConfig;
using Timer = System.Timers.Timer;
using System.Data.SQLite;
using Garvifen.BusinessObjects.Payments;
using PaymentsSender.Senders;
using Interfaces.Device.Readers.ETicket;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class PaymentsReceiver : Interfaces.PaymentReceiver.IPaymentsReceiver, System.ComponentModel.INotifyPropertyChanged, Interfaces.IInitializable
    {
        private readonly System.TimeSpan _payBeginTimeOut = TimeSpan.FromMinutes(5);
        private readonly object _searchPrinter = new object();
        /// <summary>
        /// Created signaled, so waits on this event pass until it is reset; the other
        /// ManualResetEvent fields below also start signaled.
        /// </summary>
        private readonly ManualResetEvent _holdBillEvent = new ManualResetEvent(true);
        private readonly ManualResetEvent _completeReceiveEvent = new ManualResetEvent(true);
        private Timer _initializeValidatorTimer;
        private Timer _autoSearchPrintersTimer;
        private volatile PR_ERROR_TYPE _errorType = PR_ERROR_TYPE.PR_ERRC_NONE;
        private volatile PR_DEVICE_ERROR_TYPE _deviceErrorType = PR_DEVICE_ERROR_TYPE.Disabled;
        private HashSet<ValidatorState> CashFlowBNFAllowedCloseStates = new HashSet<ValidatorState>
        {
            ValidatorState.EscrowPosition,
            ValidatorState.Returning,
            ValidatorState.BillReturned,
            ValidatorState.Rejecting,
        };
        private IPaymentsSender _paymentsSender;
        private bool _serviceMenuActive;
        private volatile PrState _state;
        private bool _canTestPrint = true;
        private bool _canPayout = true;
        private bool _isCassetteRemoved;
        private DateTime? _payBegin;
        private DateTime _billReturnTime;
        private long? _parentPayId;
        /// <summary>
        /// OpenPayment and PayClientService share this one field, so it holds only the most
        /// recently opened transaction.
        /// </summary>
        private SQLiteTransaction _transaction;
        private bool _canSearchPrinter;
        public List<BillsInfo> LastCashboxPayoutOperationData { get; private set; } = new List<BillsInfo>();
        private Dictionary<int, int> _payoutAvailableBills;
        private readonly CashPaymentSender _cpSender;
        private readonly NonCashPaymentSender _ncpSender;
        private readonly PayoutSender _payoutSender;
        private readonly IDBKioskData _dbKioskData = DependencyManager.Resolve<IDBKioskData>();
        private readonly IDBServiceManager _serviceManager = DependencyManager.Resolve<IDBServiceManager>();
        /// <summary>
        /// Holds the same three states as MovingStates, in a different order.
        /// </summary>
        private readonly PrState[] FloatingStates = { PrState.PR_PAYM, PrState.PR_PAYMNCHARGE, PrState.PR_PAYRECV, };
        /// <summary>
        /// Membership is checked through a set; it holds two error types.
        /// </summary>
        protected readonly HashSet<PR_ERROR_TYPE> NotClosePaymentErrors = new HashSet<PR_ERROR_TYPE>
        {
            PR_ERROR_TYPE.PR_ERRC_CASHBOX_FULL,
            PR_ERROR_TYPE.PR_ERRC_CASHBOX_OPENED,
        };
        public List<IPrinter> Printers { get; } = new List<IPrinter>(1);
        private List<KeyValuePair<PR_DEVICE_ERROR_TYPE, bool>> ErrorTypesAfterDefaultPage = new List<KeyValuePair<PR_DEVICE_ERROR_TYPE, bool>>();
        private volatile bool _needClosePayments;
        private IClientServiceManager _clientServiceManager;
        private IClientServiceContext _clientServiceContext;
        private volatile bool ValidatorNotInitialized = true;
        private static DateTime _lastValidatorReInitialization;
        protected readonly PrState[] MovingStates = { PrState.PR_PAYRECV, PrState.PR_PAYM, PrState.PR_PAYMNCHARGE, };
        private ILanguageContext _languageContext;
        private Interfaces.ICashSnapshotManager _cashSnapshotManager;
        private IDeviceSearchManager<Interfaces.Device.CoinAcceptor.ICoinAcceptor> _coinAcceptorManager;
        private Interfaces.IRemoteController _remoteController;
        private IConnectionManager _connectionManager;
        private IDBPaymentContext _paymentContextManager;
        private IDBPayoutManager _payoutContextManager;
        private IDBEventManager _eventManager;
        private IDBSettingsConfig _dbSettingsConfig;
        private IStatisticAccounter _statisticAccounter;
        private ManualResetEvent billStackingAllowEvent = new ManualResetEvent(true);
        private ManualResetEvent _inStackingProcess = new ManualResetEvent(true);
        private ManualResetEvent _markingNoteInPayout = new ManualResetEvent(true);
        private ManualResetEvent _waitNoteStoredEvent = new ManualResetEvent(true);
        private ManualResetEvent _onValidatorIdleEvent = new ManualResetEvent(true);
        private IRequisitesValidator _requisitesValidator;
        private ManualResetEvent _moveAllBillsFromPayoutToStackerEvent = new ManualResetEvent(true);
        private decimal? currentDenomination;
        private const int _markingNoteInPayoutTimeout = 11000;
        private const int _inStackingProcessTimeout = 10000;
        private const int _billStackingAllowEventTimeout = 15000;
        private DateTime _lastSaveBillsHistory;
        private const int _saveBillsHistoryInterval = 1500;
        private const int _moveAllBillsFromPayoutToStackerEventTimeout = 300000;
        private int? _waitNoteStoredTimeout;
        private volatile bool _storedInPayout;
        private bool? _haltPayoutIfDispansedEqual;
        private volatile bool IsNewCassette;
        private Dictionary<int, bool> _banknoteRouting;
        private ulong? _escrowBill;
        private bool? _saveReturnBillHistory;
        private static IDBKioskData kioskData;
        private IUIManager uiManager;
        private IDBBillsManager billsManager;

        /// <summary>
        /// The senders are built from the PaymentContextManager and ConnectionManager properties,
        /// so both dependencies are first resolved and cached during construction.
        /// </summary>
        public PaymentsReceiver()
        {
            _cpSender = new CashPaymentSender(PaymentContextManager, ConnectionManager);
            _ncpSender = new NonCashPaymentSender(PaymentContextManager, ConnectionManager);
            _payoutSender = new PayoutSender(PayoutContextManager, ConnectionManager);
        }

        public int TerminalId { get; private set; }

        public event EventHandler OnNeedFinalizePayments;

        /// <summary>
        /// Counts the subscribed handlers, giving 0 when there are none.
        /// </summary>
        public int OnNeedFinalizePaymentsInvocationCount => OnNeedFinalizePayments == null ? 0 : OnNeedFinalizePayments.GetInvocationList().Length;

        public bool CanSearchPrinter
        {
            get => _canSearchPrinter;
            set
            {
                _canSearchPrinter = value;
                OnPropertyChanged(nameof(CanSearchPrinter));
            }
        }

        public string PaymentReceiverError { get; set; }

        public bool CanTestPrint
        {
            get => _canTestPrint;
            set
            {
                _canTestPrint = value;
                OnPropertyChanged(nameof(CanTestPrint));
            }
        }

        public Dictionary<int, int> PayoutAvailableBills
        {
            // A cached dictionary is returned as is. When none is cached,
            // UpdatePayoutAvailableBills is asked to fill it. If it is still null, a new empty
            // dictionary is returned without being stored, so the next read tries the update
            // again.
            get
            {
                if (_payoutAvailableBills != null)
                    return _payoutAvailableBills;
                UpdatePayoutAvailableBills();
                return _payoutAvailableBills ?? new Dictionary<int, int>();
            }
            private set
            {
                _payoutAvailableBills = value;
                OnPropertyChanged(nameof(PayoutAvailableBills));
            }
        }

        public bool CanPayout
        {
            get => _canPayout;
            set
            {
                _canPayout = value;
                OnPropertyChanged(nameof(CanPayout));
            }
        }

        /// <summary>
        /// Static, and backed by the shared printer settings, so a write affects every reader of
        /// those settings; only the setter is public.
        /// </summary>
        public static bool WorkWithoutPrinter
        {
            private get => Settings.PrintersSettings.WorkWithoutPrinter;
            set => Settings.PrintersSettings.WorkWithoutPrinter = value;
        }

        public IClientService CurrentItem => ClientServiceManager.CurrentItem;

        /// <summary>
        /// The ?? assignment resolves the manager on first access and reuses the cached instance
        /// afterwards; the later lazy properties follow the same pattern.
        /// </summary>
        protected IClientServiceManager ClientServiceManager => _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>());

        protected IClientServiceContext ClientServiceContext => _clientServiceContext ?? (_clientServiceContext = DependencyManager.Resolve<IClientServiceContext>());

        /// <summary>
        /// Not cached: the SettingsManager is resolved again on every access.
        /// </summary>
        private static Settings Settings => DependencyManager.Resolve<SettingsManager>().Settings;

        protected ILanguageContext LanguageContext => _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());

        protected Interfaces.ICashSnapshotManager CashSnapshotManager => _cashSnapshotManager ?? (_cashSnapshotManager = DependencyManager.Resolve<Interfaces.ICashSnapshotManager>());

        public bool IsInitialized { get; private set; }

        public PrState State => _state;

        public PR_ERROR_TYPE ErrorType => _errorType;

        public PR_ERROR_TYPE? LastErrorType { get; set; }

        public ICashValidator Validator { get; private set; }

        public IDeviceSearchManager<Interfaces.Device.CoinAcceptor.ICoinAcceptor> CoinAcceptorManager => _coinAcceptorManager ?? (_coinAcceptorManager = DependencyManager.Resolve<IDeviceSearchManager<Interfaces.Device.CoinAcceptor.ICoinAcceptor>>());

        public IDispenserManager Dispenser { get; private set; }

        public IDeviceSearchManager<IETicketCardReader> CardReader { get; private set; }

        /// <summary>
        /// Null when no printer has been added to Printers.
        /// </summary>
        public IPrinter DefaultPrinter => Printers.FirstOrDefault();

        public Interfaces.IRemoteController RemoteController => _remoteController ?? (_remoteController = DependencyManager.Resolve<Interfaces.IRemoteController>());

        public IConnectionManager ConnectionManager => _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>());

        public IDBPaymentContext PaymentContextManager => _paymentContextManager ?? (_paymentContextManager = DependencyManager.Resolve<IDBPaymentContext>());

        public IDBPayoutManager PayoutContextManager => _payoutContextManager ?? (_payoutContextManager = DependencyManager.Resolve<IDBPayoutManager>());

        public IDBEventManager EventManager => _eventManager ?? (_eventManager = DependencyManager.Resolve<IDBEventManager>());

        private IDBSettingsConfig DbSettingsConfig => _dbSettingsConfig ?? (_dbSettingsConfig = DependencyManager.Resolve<IDBSettingsConfig>());

        /// <summary>
        /// Any exception from printing is only logged by message and not rethrown, so CloseItem
        /// goes on closing a payment even after a print failure.
        /// </summary>
        public void PrintChecks(ICollection<string> checks)
        {
            try
            {
                PrintChecksInternal(checks);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// With no unpaid current item, a fatal entry with the service count is logged and nothing
        /// is opened. Otherwise the item is opened, then closed. An exception from OpenPayment
        /// propagates, so the close step is skipped.
        /// </summary>
        public void PayAndCloseCurrentItem(bool printChecks = false, bool isPaid = true)
        {
            var currentItem = ClientServiceManager.CurrentItem;
            if (currentItem == null)
            {
                Logger.FatalFormat("В списке платежей (количество = {0}) не удалось найти неоплаченый. ", ClientServiceManager.ClientServices.Count);
                return;
            }

            Logger.InfoFormat("Оплата текущего сервиса #{0}", currentItem.PayId);

            OpenPayment(currentItem);
            CloseCurrentItem(printChecks, isPaid);
        }

        /// <summary>
        /// For more than one service, the first item's PayId is made in advance and used as the
        /// parent for all of them. For example, with three services the first gets id X and all
        /// three open with parent X. The first keeps X because OpenPayment does not make a new id
        /// when PayId equals the parent. A single service opens with no parent.
        /// </summary>
        public void OpenAllCurrentItems()
        {
            long? parentPayId = null;

            var items = ClientServiceManager.ClientServices;
            Logger.Info($"Создание {items.Count} платежей");
            if (items.Count > 1)
            {
                parentPayId = AttachParentPayId(items[0]);
                Logger.InfoFormat("Кол-во сервисов > 1, формируем parentPayId = {0}", parentPayId);
            }

            foreach (var item in items)
            {
                OpenPayment(item, parentPayId);
            }
        }

        public void PayAllCurrentItems(bool isPaid, ICollection<IClientService> clientServices)
        {
            Logger.Info($"Оплата {clientServices.Count} платежей");
            foreach (var item in clientServices)
            {
                Logger.InfoFormat("Оплата текущего сервиса #{0}", item?.PayId);


                // The chained assignment puts PaySumWithCommission into both UserMoneyCash and
                // TotalCashSum.
                item.UserMoneyCash = item.TotalCashSum = item.PaySumWithCommission;
                // The status is replaced only in a non-cash context, that is when an NCPId is set:
                // 17 when paid, 21 when not. Otherwise the service keeps its existing status.
                if (ClientServiceContext.NCPContext?.NCPId != null)
                {
                    item.StatusCodeId = isPaid ? 17 : 21;
                }
                // Saves the new sums and status to the stored payment before the log line reports
                // the outcome.
                PaymentContextManager.ChangePayment(item.PayId, item.StatusCodeId, item.TotalCashSum, item.TotalPaySum, item.TotalCommSum);
                if (item.StatusCodeId == 21)
                {
                    Logger.Info($"Платеж #{item.PayId} не оплачен. Статус = {item.StatusCodeId}");
                }
                else
                {
                    Logger.Info($"Платеж #{item.PayId} оплачен. Статус = {item.StatusCodeId}");
                }
            }
        }

        /// <summary>
        /// Each service is closed in turn. Only one idle state change and one closed event follow,
        /// after all of them.
        /// </summary>
        public void CloseAllCurrentItems(ICollection<IClientService> clientServices, bool printChecks, bool isPaid)
        {
            Logger.Info($"Закрытие {clientServices.Count} платежей");

            var remaining = clientServices.Count;
            foreach (var item in clientServices)
            {
                // Receipts are requested only for the last item: with three items, remaining goes
                // to 2, 1, then 0, so only the third call prints. When printChecks is false,
                // short-circuiting skips the decrement, which is then not needed.
                CloseItem(item, printChecks && --remaining == 0, isPaid);
            }

            SetState(PrState.PR_IDLESTATE);
            OnPaymentOkClosed();

            Logger.Debug("Закрытие сервисов завершено");
        }

        public void CloseCurrentItem(bool printChecks, bool isPaid)
        {
            CloseItem(ClientServiceManager.CurrentItem, printChecks, isPaid);

            SetState(PrState.PR_IDLESTATE);
            OnPaymentOkClosed();

            Logger.Debug("Закрытие текущего сервиса завершено");
        }

        /// <summary>
        /// The order matters: mark paid, log, print, store the signature, check amounts, set and
        /// persist the close time, then close the record with that time.
        /// </summary>
        private void CloseItem(IClientService clientService, bool printChecks, bool isPaid)
        {
            clientService.IsPaid = isPaid;

            // The received total is logged as zero for an unpaid service.
            Logger.InfoFormat("Всего получено: {0:n2}. Комиссия: {1:n2}. К оплате: {2:n2}", isPaid ? clientService.TotalCashSum : decimal.Zero, clientService.TotalCommSum, clientService.TotalPaySum);
            Logger.DebugFormat("Оплата текущего сервиса, печать чеков: {0}", printChecks);
            if (printChecks)
            {
                // Receipts come from LoadPaymentsForCheck, so they cover the whole parent and
                // child group of the last stored payment, not only this service.
                PrintChecks(LoadPaymentsForCheck().Select(p => p.Receipt).ToList());
            }

            if (!string.IsNullOrEmpty(DigitalSignature))
            {
                PaymentContextManager.InsertPaymentParam(clientService.PayId, "DigitalSignature", DigitalSignature);
            }

            CheckPaymentsAmount(clientService);
            SetPayCloseTime(clientService);
            PaymentContextManager.ClosePayment(clientService.PayId, clientService.StatusCodeId, clientService.PayDesc, clientService.PayCloseTime, null, clientService);
            Logger.InfoFormat("Платеж  #{0} закрыт", clientService.PayId);
        }

        /// <summary>
        /// Unlike AttachParentPayId, which keeps an existing open time, this method always
        /// recomputes it.
        /// </summary>
        private void OpenPayment(IClientService clientService, long? parentPayId = null)
        {
            clientService.PayOpenTime = GetPayOpenTime(clientService);

            if (ClientServiceContext.NCPContext?.NCPId != null)
            {
                // In a non-cash context the payment is created with status 21, before the record
                // is inserted.
                clientService.StatusCodeId = 21;
            }

            var terminalID = Certificates.GetTerminalID();

            // When a kiosk lock exists, its id becomes the PayId and the lock is marked as sent.
            // Otherwise a new id is made from the terminal id. An id already made for this item
            // as the parent is kept.
            if (parentPayId.HasValue && clientService.PayId == parentPayId.Value)
            {
            }
            else if (clientService.KioskLockId != 0)
            {
                // The lock is marked as sent once its id has been taken, in the same way as in
                // AttachParentPayId.
                Logger.Info("Для формирования номера платежа используется блокировка");
                clientService.PayId = clientService.KioskLockId;
                PaymentContextManager.MarkKioskLockAsSent(clientService.KioskLockId);
            }
            else
            {
                clientService.PayId = DispatcherCommon.GetUniqueId(terminalID);
            }

            if (!string.IsNullOrEmpty(DigitalSignature))
            {
                // The signature is passed into the service variables before the record is created,
                // so OpenPayment receives it.
                clientService["DigitalSignature", VariableType.VAR_CLOB_OUT] = DigitalSignature;
            }

            try
            {
                // The requisites check is skipped only when the service's OnlineValidation is
                // true. A missing or null flag still runs it, and a null validator makes the
                // null-conditional call do nothing.
                if (clientService.Service?.Service?.OnlineValidation != true)
                {
                    RequisitesValidator?.CheckingNfcCardNumber(clientService);
                }

                // Создание платежа
                _transaction = PaymentContextManager.OpenPayment(clientService, parentPayId);

                // A null transaction ends the method with no commit and no log entry.
                if (_transaction == null)
                    return;
                // The field is cleared after commit so that the rollback in the catch block cannot
                // touch a committed transaction.
                _transaction.CheckAndCommit(true);
                _transaction = null;
                Logger.Info($"Платеж #{clientService.PayId} открыт. Статус = {clientService.StatusCodeId}");
            }
            catch (Exception e)
            {
                // The error is logged and any open transaction rolled back. Callers then get a
                // plain Exception carrying only the message, not the original type or stack.
                Logger.Error(e.Message);
                _transaction?.CheckAndRollback(false);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// The service connection is disposed after the call. Any failure is logged and gives null
        /// rather than an empty list, so callers must tell the two apart; the two methods below
        /// behave the same way.
        /// </summary>
        public List<PaymentReceipt> GetPaymentCheck(long[] payIds)
        {
            try
            {
                using (var paymentsService = ConnectionManager.PaymentsService)
                {
                    return paymentsService.GetPaymentReceipts(payIds);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return null;
            }
        }

        public List<PaymentReceipt> GetPaymentCheckByNcpIds(long[] ncpIds)
        {
            try
            {
                using (var paymentsService = ConnectionManager.PaymentsService)
                {
                    return paymentsService.GetPaymentReceiptsByNcpId(ncpIds);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return null;
            }
        }

        public List<Payment> LoadPaymentsByNcpId(long[] ncpIds)
        {
            try
            {
                using (var paymentsService = ConnectionManager.PaymentsService)
                {
                    return paymentsService.GetPaymentsByNcpId(ncpIds);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Works like OpenAllCurrentItems, but each service is opened and closed right away in its
        /// own transaction through PayClientService. The payment method comes from the context, and
        /// a given status overrides each service's own status.
        /// </summary>
        public void PayClientServices(StatusCodes? status = null)
        {
            long? sharedPayId = null;
            var services = ClientServiceManager.ClientServices;
            if (services.Count > 1)
            {
                sharedPayId = AttachParentPayId(services[0]);
                Logger.InfoFormat("Кол-во сервисов > 1, формируем parentPayId = {0}", sharedPayId);
            }

            Logger.InfoFormat("Оплата сервисов...");
            foreach (var service in services)
            {
                service.PaymentMethod = ClientServiceContext.PayMethod;
                if (status.HasValue)
                    service.StatusCodeId = (int)status.Value;
                PayClientService(service, sharedPayId);

            }
            Logger.InfoFormat("Сервисы оплачены успешно");

        }

        /// <summary>
        /// Opens and closes one payment inside a single transaction and commits it. IsPaid is set
        /// only after that succeeds; any failure rolls back and rethrows.
        /// </summary>
        public void PayClientService(IClientService service, long? sharedPayId = null)
        {

            Logger.InfoFormat("Оплата сервиса {0}", service.ServiceId);
            // A service without an id gets its own here. The returned id is discarded, since only
            // the PayId and open time that AttachParentPayId sets on the service are needed.
            if (service.PayId == 0)
            {
                AttachParentPayId(service);
                Logger.InfoFormat("PayId создан {0} - {1}", service.PayId, service.PayOpenTime);
            }

            try
            {
                if (service.Service?.Service?.OnlineValidation != true)
                {
                    RequisitesValidator.CheckingNfcCardNumber(service);
                }

                Logger.InfoFormat("Открытие платежа, сервис {0}", service.ServiceId);
                _transaction = PaymentContextManager.OpenPayment(service, sharedPayId);
                Logger.InfoFormat("Платеж открыт, сохранение... (сервис {0})", service.ServiceId);
                SetPayCloseTime(service);
                // Closing uses the same transaction that OpenPayment returned, so the open and the
                // close are committed or rolled back together.
                PaymentContextManager.ClosePayment(service, _transaction);
                Logger.InfoFormat("Платеж сохранен (сервис {0})", service.ServiceId);

                _transaction?.Commit();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                _transaction?.CheckAndRollback(false);
                throw new Exception(e.Message);
            }

            service.IsPaid = true;
        }

        /// <summary>
        /// Collects the group of the last stored payment. If it is a child C of parent P, the list
        /// is P followed by P's children, which include C. If it has no parent, the list is the
        /// payment followed by its own children. With no stored payment, the list is empty.
        /// </summary>
        public List<Payment> LoadPaymentsForCheck()
        {
            var receiptList = new List<Payment>();
            var payment = PaymentContextManager.GetLastPayment();
            if (payment == null) return receiptList;
            if (payment.ParentPayID != null)
            {
                receiptList.Add(PaymentContextManager.GetPayment(payment.ParentPayID.Value));
                receiptList.AddRange(PaymentContextManager.GetChildPayments(payment.ParentPayID.Value));
            }
            else
            {
                receiptList.Add(payment);
                receiptList.AddRange(PaymentContextManager.GetChildPayments(payment.PayID));
            }
            return receiptList;
        }

        /// <summary>
        /// A PayId is made only when the service has none, preferring the kiosk lock id over a new
        /// unique id. The open time is filled only when unset. Calling this twice returns the same
        /// id.
        /// </summary>
        private long AttachParentPayId(IClientService service)
        {
            Logger.InfoFormat("Создание PayID для сервиса {0}", service.ServiceId);
            if (service.PayId == 0)
            {
                Logger.InfoFormat("PayID пуст, генерация нового (сервис {0})", service.ServiceId);
                if (service.KioskLockId != 0)
                {
                    Logger.Info("Для формирования номера платежа используется блокировка");
                    service.PayId = service.KioskLockId;
                    PaymentContextManager.MarkKioskLockAsSent(service.KioskLockId);
                }

                else
                    service.PayId = DispatcherCommon.GetUniqueId(Certificates.TerminalID);

                Logger.InfoFormat("PayID = {0} (сервис {1})", service.PayId, service.ServiceId);
            }
            else
                Logger.InfoFormat("PayId уже создан {0} (сервис {1})", service.PayId, service.ServiceId);
            if (!service.PayOpenTime.HasValue)
            {
                service.PayOpenTime = GetPayOpenTime(service);
            }
            Logger.InfoFormat("PayOpenTime = {0} (сервис {1})", service.PayOpenTime, service.ServiceId);

            return service.PayId;
        }

        /// <summary>
        /// The pay_open_interval variable is read as "start-end" in seconds. The service's
        /// TimeOffset is set to a random value between 10 and 15 when the manager's current index
        /// is 0, and between start and end otherwise. The open time is the previous item's close
        /// time, or else its open time, plus that offset, then shifted by the terminal work
        /// schedule. For example, "30-60" with an offset of 45 and a previous close at 12:00:00
        /// gives 12:00:45 before the shift.
        /// </summary>
        private DateTime GetPayOpenTime(IClientService service)
        {
            var currentTimeUtc = DateTime.UtcNow;
            if (service.Variables.ValueFor<string>("pay_open_interval", out string timeOffset))
            {
                var times = timeOffset.Split('-');
                if (times.Length >= 2
                    && int.TryParse(times[0], out int start)
                    && int.TryParse(times[1], out int end))
                {
                    service.TimeOffset = ClientServiceManager.CurrentIndex == 0
                        ? Utilities.RandomHelper.Get(10, 15)
                        : Utilities.RandomHelper.Get(start, end);

                    var previousItem = ClientServiceManager.PreviousItem;
                    var previousTime = previousItem.PayCloseTime ?? previousItem.PayOpenTime;

                    if (previousTime != null)
                    {
                        var openTime = previousTime.Value.AddSeconds(service.TimeOffset.Value);
                        //Коррекция времени открытия согласно расписанию работы терминала
                        var openTimeWithCorrection = Utilities.TerminalWorkScheduleHelper.CorrectionPayOpenTimeAccordingToTerminalSchedule(openTime);
                        return openTimeWithCorrection;
                    }
                }
            }
            // The current UTC time is returned when the variable is absent or unparsable, or when
            // the previous item has neither time. TimeOffset may already have been set by then.
            return currentTimeUtc;
        }

        private void SetPayCloseTime(IClientService service)
        {
            // An existing close time is kept. Otherwise the service's own computed time is used,
            // falling back to the current UTC time with milliseconds trimmed. The result is then
            // persisted with the other payment properties.
            service.PayCloseTime = service.PayCloseTime ?? service.GetPayCloseTime() ?? DateTime.UtcNow.TrimMilliseconds();
            PaymentContextManager.UpdatePaymentProps(service);
        }
    }
}
