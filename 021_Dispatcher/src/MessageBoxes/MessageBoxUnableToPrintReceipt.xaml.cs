/*
 * Message box shown when a receipt cannot be printed, for a main payment and its child payments.
 * The constructors resolve the receiver, payment manager and sender, then load the child payments.
 * The email button finishes receiving and delivers pending payments on a background thread while
 * opening an email-entry box. The load button shows the validation window. Then, on a background
 * thread, it finishes receiving, delivers payments, fetches receipts for every child payment and
 * attaches them, waits, opens the payment summary in duplicate mode and closes the dialog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dispatcher.Helpers;
using Dispatcher.Xaml.VelroTia;
using Interfaces.DB;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Garvifen.BusinessObjects.Payments;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.MessageBoxes
{
    public partial class MessageBoxUnableToPrintReceipt
    {
        #region Read-only fields

        private readonly IPaymentsReceiver _paymentsReceiver;

        #endregion

        #region Private fields

        private IDBPaymentManager _paymentManager;
        private IPaymentsSender _paymentsSender;

        #endregion

        #region Properties

        private IEnumerable<Payment> _payments;

        private long? _mainPaymentId;
        public long? MainPaymentId
        {
            get
            {
                return _mainPaymentId;
            }
            set
            {
                if (_mainPaymentId == value)
                    return;
                _mainPaymentId = value;
                NotifyPropertyChanged("MainPaymentId");
            }
        }
        #endregion

        #region Constructor

        public MessageBoxUnableToPrintReceipt()
        {
            InitializeComponent();
            
            // Dependencies are resolved once here, before any handler can use them.
            _paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>();
            _paymentManager = DependencyManager.Resolve<IDBPaymentManager>();
            _paymentsSender = DependencyManager.Resolve<IPaymentsSender>();
        }

        public MessageBoxUnableToPrintReceipt(long? mainPayId)
            : this()
        {
            MainPaymentId = mainPayId;
            // Only this constructor fills _payments; LoadReceipts relies on it.
            // MainPaymentId.Value throws InvalidOperationException when mainPayId is null.
            _payments = _paymentManager.GetChildPayments(MainPaymentId.Value, true);
        }

        #endregion

        #region Event Handlers

        private void SendEmailNotification_Click(object sender, RoutedEventArgs e)
        {
            // The background work is not awaited, so the email box opens while receiving and
            // delivery may still be running.
            Run.OnBackgroundThread(() =>
            {
                // Receiving is completed only when the receiver reports it can be closed; delivery
                // runs either way.
                if (_paymentsReceiver.CouldBeClosed())
                {
                    _paymentsReceiver.CompleteReceive(true, false);
                }
                _paymentsSender.DeliverUndeliveredPayments();
            });

            UIDispatcher.ShowMessageBox(new EmailEnter(this.MainPaymentId), 240);
        }

        private void LoadPaymentReceipt_Click(object sender, RoutedEventArgs e)
        {
            LoadPaymentReceiptExecute();
        }

        #endregion

        #region Private Methods

        private void LoadPaymentReceiptExecute()
        {
            // The validation window is shown on the calling thread before the background work
            // starts.
            UIDispatcher.ShowValidationWindow();
            LoadReceipts();
        }

        private void LoadReceipts()
        {
            // Receiving is finished and pending payments delivered before receipts are requested.
            Run.OnBackgroundThread(() =>
            {
                if (_paymentsReceiver.CouldBeClosed())
                {
                    _paymentsReceiver.CompleteReceive(true, false);
                }
                _paymentsSender.DeliverUndeliveredPayments();

                // Receipts for all child payments are fetched in one call, keyed by PayID.
                List<Garvifen.BusinessObjects.KioskApi.Data.Receipt.PaymentReceipt>
                    receipts = _paymentsReceiver.GetPaymentCheck(_payments.Select(x => x.PayID).ToArray());

                _payments.Foreach(p =>
                {
                    // Payments with no matching receipt get a null Receipt and printing is not
                    // allowed. If two receipts share a PayId, the first one wins.
                    var receiptForPayment = receipts.FirstOrDefault(r => r.PayId == p.PayID);
                    p.Receipt = receiptForPayment?.Receipt;
                    p.ReceiptPrintingAllowed = receiptForPayment?.AllowPrint ?? false;
                });
                
                // Navigation waits until this call returns.
                ClientServiceManager.WaitValidationAd();
                // The summary gets a fresh list of the same payment objects, marked as a duplicate
                // check.
                UIDispatcher.LoadPage("MultiplyServices/PaymentSummary",
                    new Xaml.MultiplyServices.ParameterModels.PrintPaymentsModel()
                    {
                        CheckType = Commands.CheckType.Duplicate,
                        Payments = _payments.ToList()
                    });
                UIDispatcher.CloseDialogWindow();
            });
        }

        #endregion

    }
}
