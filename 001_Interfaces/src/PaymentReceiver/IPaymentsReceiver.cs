/*
 * Contract for the cash and receipt side of a payment. It exposes the bill validator, dispenser,
 * card reader and printers, a PrState with error types, and events named for bill acceptance,
 * holding, stacking and payout. Reception is driven by BeginReceive, ContinueReceive, PauseReceive
 * and CompleteReceive, and payout by OpenPayout, PayoutAmount or PayoutByDenomination, and
 * ClosePayout. Purchased items travel as IClientService instances through the Deliver, Pay and
 * Close methods. It extends INotifyPropertyChanged and IInitializable.
 */
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.ClientService;
using Interfaces.Device;
using Interfaces.Device.Dispenser;
using Interfaces.Device.Readers.ETicket;
using Interfaces.DB;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Interfaces.PaymentReceiver.Event;
using Garvifen.BusinessObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;

namespace Interfaces.PaymentReceiver
{
    public interface IPaymentsReceiver : INotifyPropertyChanged, IInitializable
    {
        PrState State { get; }

        PR_ERROR_TYPE ErrorType { get; }
        /// <summary>
        /// Nullable and settable, unlike the read-only ErrorType above, so callers can clear it to
        /// null.
        /// </summary>
        PR_ERROR_TYPE? LastErrorType { get; set; }

        ICashValidator Validator { get; }
        IDispenserManager Dispenser { get; }

        IDeviceSearchManager<IETicketCardReader> CardReader { get; }

        IPrinter DefaultPrinter { get; }
        List<IPrinter> Printers { get; }

        string PaymentReceiverError { get; set; }

        PrinterState PrinterState { get; }

        bool ServiceMenuActive { get; set; }

        bool IsCassettedRemoved { get; set; }

        /// <summary>
        /// A WaitHandle that a caller can block on with WaitOne, alongside the plain
        /// IsBillStackingInProgress flag.
        /// </summary>
        WaitHandle BillStackingHandle { get; }
        bool IsBillStackingInProgress { get; }

        bool CanSearchPrinter { get; set; }
        bool CanTestPrint { get; set; }
        Dictionary<int, int> PayoutAvailableBills { get; }
        bool CanPayout { get; set; }
        int? UnsuccessfulTries { get; set; }

        event EventHandler StateError;
        event EventHandler StateIdle;
        event EventHandler PaymentAllowed;
        event EventHandler PaymentProhibited;

        event EventHandler<PaymentEventArgs> BillAccepted;
        event EventHandler PaymentOkClosed;
        event EventHandler PaymentCancelClosed;


        event EventHandler ValidatorIdle;
        event EventHandler ValidatorBusy;
        event EventHandler<NominalEventArgs> FirstBillIncorrect;
        event EventHandler<NominalEventArgs> BillIncorrect;
        event EventHandler<MessageEventArgs> MessageShow;
        event EventHandler<AmountEventArgs> PaymentAmountExceeded;

        event EventHandler<AmountEventArgs> AllPaymentAmountMoreAllMaxPay;

        event EventHandler Initialized;

        event EventHandler NeedAdditionalService;
        event EventHandler<CommandResult<CardData>> CardInserted;

        event EventHandler CardRemoved;

        event EventHandler OnNeedFinalizePayments;

        event EventHandler<NominalEventArgs> NoteHeldInBezel;

        event EventHandler<PayoutAmountEventArgs> BillDispensed;
        event EventHandler<PayoutAmountEventArgs> BillDispensing;

        event EventHandler NoteStored;

        event EventHandler<ErrorPayoutEventArgs> ErrorDuringPayout;

        int OnNeedFinalizePaymentsInvocationCount { get; }

        decimal? CurrentDenomination { get; }

        List<BillsInfo> LastCashboxPayoutOperationData { get; }
        void SearchPrinters(int? nextAttemptToFindPrinter = null);

        /// <summary>
        /// The token is a nullable CancellationToken that defaults to null, so reception can start
        /// with no token at all.
        /// </summary>
        void BeginReceive(CancellationToken? cancellationToken = null);
        void ContinueReceive();
        void PauseReceive();
        /// <summary>
        /// Both flags default to false, so CompleteReceive() is the plain form; the bool result
        /// reports the outcome to the caller.
        /// </summary>
        bool CompleteReceive(bool force = false, bool ncp = false);
        void ClearAllImportantVars();

        void PrintChecks(ICollection<string> checks);
        bool PrintCheck(string check, bool fullCut = true);

        void SetErrorType(PR_DEVICE_ERROR_TYPE setErrorType, bool set);
        /// <summary>
        /// The other overload takes a device-level PR_DEVICE_ERROR_TYPE; this one takes
        /// PR_ERROR_TYPE plus needToUpdateLastErrorType, which is true when omitted.
        /// </summary>
        void SetErrorType(PR_ERROR_TYPE setErrorType, bool set, bool needToUpdateLastErrorType = true);

        /// <summary>
        /// HoldBill takes a limit in seconds; HoldBillInfinite has none.
        /// </summary>
        void HoldBill(int seconds);
        void HoldBillInfinite();

        void SetState(PrState prState);

        void TryInstallNewCassette();

        void PayClientServices(Garvifen.BusinessObjects.StatusCodes? status = null);
        void PayAndCloseCurrentItem(bool printChecks = false, bool isPaid = true);

        bool SendPaymentNotification(PaymentNotification paymentNotification);

        /// <summary>
        /// Two overloads exist: this one names the Validators device and port, and the later one
        /// takes only nextAttemptToFindValidator. Both default that value to null.
        /// </summary>
        void InitializeValidator(Validators device, string port, int? nextAttemptToFindValidator = null);

        List<Payment> LoadPaymentsForCheck();

        List<PaymentReceipt> GetPaymentCheck(long[] payIds);
        List<PaymentReceipt> GetPaymentCheckByNcpIds(long[] ncpIds);
        List<Payment> LoadPaymentsByNcpId(long[] ncpIds);

        bool DeliverCurrentPayment(IClientService variable);
        void PayAllCurrentItems(bool isPaid, ICollection<IClientService> clientServices);
        void OpenAllCurrentItems();
        void CloseAllCurrentItems(ICollection<IClientService> clientServices, bool printChecks = false, bool isPaid = true);
        bool CouldBeClosed();
        void AutoSearchPrinters(int? nextAttemptToFindPrinter = null);

        decimal? ChangeAmount { get; }
        bool InCompleteReceiveEvent { get; }

        IDBPayoutManager PayoutContextManager { get; }

        bool InWaitClosePayments { get; set; }

        void OpenPayout();
        void OpenPayout(IClientService service);

        void ClosePayout();
        void ClosePayout(IClientService service);

        /// <summary>
        /// isTestPayout defaults to true in both payout methods, so a caller wanting the non-test
        /// path must pass false explicitly.
        /// </summary>
        bool PayoutAmount(int sum, bool isTestPayout = true);
        bool PayoutByDenomination(Dictionary<int, int> denominations, bool isTestPayout = true);

        /// <summary>
        /// Returns a decimal and fills denominations through out; throwExeption is false when
        /// omitted.
        /// </summary>
        decimal GetPayoutAvailableBills(out Dictionary<int, int> denominations, bool throwExeption = false);

        void SetBillsRouting();
        void DisableBillsRouting();

        bool DeliverCurrentPayout(IClientService variable);

        /// <summary>
        /// The error text comes back through out, and prState defaults to PrState.Idle when
        /// omitted.
        /// </summary>
        bool MoveAllBillsFromPayoutToStacker(out string error, PrState prState = PrState.Idle);

        void UpdatePayoutAvailableBills();

        void ValidatorReInitialization();

        void InitializeValidator(int? nextAttemptToFindValidator = null);

        void EndBillMoving();

        void SetErrorTypeAfterDefaultPage(PR_DEVICE_ERROR_TYPE setErrorType, bool set);

        void ApplayErrorTypesAfterDefaultPage();

        void DeliverPayments();

        /// <summary>
        /// Unlike GetPayoutAvailableBills, reports success as a bool and passes both the dictionary
        /// and the decimal sum out.
        /// </summary>
        bool GetPayoutAvailableBillsWithRetry(out Dictionary<int, int> denominations, out decimal sum);
    }
}
