/*
 * View model for the payment summary error page. The constructor wires the save-as-template,
 * receipt and notification commands and counts a client. Initialize picks the main payment from
 * PrintPaymentsModel, so that model must be assigned first. The receipt command shows the
 * validation window, then on a background thread finishes any open receive, delivers pending
 * payments and fetches receipts for all payments. It then reopens the
 * "MultiplyServices/PaymentSummary" page with the receipts attached. Uninitialize finishes the
 * receive if possible and refreshes the payout bills.
 */
using System.Linq;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Interfaces.DB;
using Interfaces.Modules;
using Interfaces.Network.Clients;
using Garvifen.BusinessObjects.Payments;
using System.Threading;
using Dispatcher.Xaml.VelroTia;
using Interfaces.PaymentReceiver;
using log4net;
using Network.ServiceClients.Model;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.Validation;
using Utilities;
using Utilities.Evaluation;
using Utilities.ExtensionHelpers;
using KioskPropertyKeys = Interfaces.DB.Enums.KioskPropertyKeys;

namespace Dispatcher.Xaml.MultiplyServices.ViewModels
{
    public class PaymentSummaryErrorViewModel : Controls.PageVM, Controls.IInitializableModel, Controls.IUninitializableModel
    {
        private readonly IPaymentsSender _paymentsSender = DependencyManager.Resolve<IPaymentsSender>();
        private readonly IPaymentsReceiver _paymentsReceiver;
        private readonly IDBKioskData _dbKioskData = DependencyManager.Resolve<IDBKioskData>();
        private PrintPaymentsModel _printPaymentsModel;
        private readonly IDBPaymentManager _paymentManager = DependencyManager.Resolve<IDBPaymentManager>();
        private long _mainPaymentId;
        private bool _loadingActive;

        /// <summary>
        /// The value is cached in a static field on first read and shared by all instances. Only
        /// the exact value "1" hides the personal area; null or any other value shows it.
        /// </summary>
        private static bool? _hidePersonalArea;
        public bool HidePersonalArea
        {
            get { return (_hidePersonalArea ?? (_hidePersonalArea = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.KeyPersonalAreaUsingHidden) == "1")).Value; }
        }

        public PaymentSummaryErrorViewModel(IPaymentsReceiver paymentsReceiver, IPersonalAreaService personalAreaService, PersonalAreaSession personalAreaSession)
        {
            _paymentsReceiver= paymentsReceiver;
            LoadPaymentReceiptCommand=new RelayCommand(LoadPaymentReceiptExecute, CanLoadPaymentCheckExecute);
            SavePaymentAsTemplate = new SavePaymentAsTemplateCommand(personalAreaService, personalAreaSession).SavePaymentAsTemplate;
            // The command parameter is converted with ToNullableLong before it is handed to the
            // EmailEnter or PhoneEnter popup.
            SendEmailNotificationCommand = new RelayCommand(o => UIDispatcher.ShowMessageBox(new EmailEnter(o.ToNullableLong(), NotificationContentType.Payment)));
            SendSmsNotificationCommand = new RelayCommand(o => UIDispatcher.ShowMessageBox(new PhoneEnter(o.ToNullableLong())));
            TerminalEvaluationHelper.IncreaseClientCount();
        }

        public void Initialize()
        {
            // The main payment is the first one with no ParentPayID, or the first in the list if
            // every payment has one. For payments 7 (parent 3) and 3 (no parent), the main payment
            // is 3. An empty list leaves the id at 0.
            if (_printPaymentsModel.Payments.Count > 0)
            {
                MainPaymentId = _printPaymentsModel.Payments.FirstOrDefault(p => !p.ParentPayID.HasValue)?.PayID ?? _printPaymentsModel.Payments.First().PayID;
            }
        }

        public RelayCommand SavePaymentAsTemplate { get; }
        public RelayCommand LoadPaymentReceiptCommand { get; }
        public RelayCommand SendEmailNotificationCommand { get; }
        public RelayCommand SendSmsNotificationCommand { get; }

        public long MainPaymentId
        {
            get { return _mainPaymentId; }
            set
            {
                if (_mainPaymentId == value)
                    return;

                _mainPaymentId = value;
                NotifyPropertyChanged("MainPaymentId");
            }
        }

        public bool IsSmsButtonEnabled
        {
            get
            {
                var notificationsEnabled = _dbKioskData.GetKioskProperty(KioskPropertyKeys.KeyNotificationsEnabled);
                // This is read on every get and not cached. A null or empty value, or any value
                // other than "0", enables the button.
                return string.IsNullOrEmpty(notificationsEnabled) || notificationsEnabled != "0";
            }
        }

        public PrintPaymentsModel PrintPaymentsModel
        {
            get { return _printPaymentsModel; }
            set
            {
                if (_printPaymentsModel == value)
                    return;

                _printPaymentsModel = value;
                NotifyPropertyChanged("PrintPaymentsModel");
            }
        }

        private void LoadPaymentReceiptExecute(object obj)
        {
            UIDispatcher.ShowValidationWindow();
            LoadReceipts();
        }

        private void LoadReceipts()
        {
            Run.OnBackgroundThread(() =>
            {
                // Any receive that can be closed is completed first, then undelivered payments are
                // sent, and only then are receipts requested for every PayID in the model.
                if (_paymentsReceiver.CouldBeClosed()) {
                    _paymentsReceiver.CompleteReceive(true, false);
                }
                _paymentsSender.DeliverUndeliveredPayments();

                // The flag disables the receipt command through CanLoadPaymentCheckExecute while
                // the request runs.
                _loadingActive = true;
                var receipts = _paymentsReceiver.GetPaymentCheck(_printPaymentsModel.Payments.Select(p =>p.PayID).ToArray());
                _loadingActive = false;

                // A null result shows a text message after the validation ad and leaves the
                // current page in place.
                if (receipts == null)
                {
                    ModuleContext.ClientServiceManager.WaitValidationAd();
                    UIDispatcher.ShowTextMessageBox(1912, 30);
                    return;
                }

                _printPaymentsModel.Payments.Foreach(p =>
                {
                    // Each payment takes the receipt with its own PayId. A payment with no match
                    // gets a null receipt and is not allowed to print.
                    var receipt = receipts.FirstOrDefault(r => r.PayId == p.PayID);
                    p.Receipt = receipt?.Receipt;
                    p.ReceiptPrintingAllowed = receipt?.AllowPrint ?? false;
                });

                ModuleContext.ClientServiceManager.WaitValidationAd();
                UIDispatcher.LoadPage<PrintPaymentsModel>("MultiplyServices/PaymentSummary", _printPaymentsModel);

            }, 2, ThreadPriority.Normal);
        }

        private bool CanLoadPaymentCheckExecute(object obj)
        {
            return !_loadingActive;
        }

        public void Uninitialize()
        {
            // Same closing step as in LoadReceipts, followed by a refresh of the bills available
            // for payout.
            if(_paymentsReceiver.CouldBeClosed())
            {
                _paymentsReceiver.CompleteReceive(true, false);
            }
            _paymentsReceiver.UpdatePayoutAvailableBills();
        }
    }
}
