/*
 * View model for the error result page of a payment lookup. It takes the payments from the page
 * parameter and exposes them with a found flag for binding. It offers two relay commands: one
 * reprints receipts through the PaymentSummary page and one pays the same service again. Pay-again
 * is enabled only for a single payment whose service is known and currently Available, which lets
 * its handler take that payment with Single.
 */
using System.Collections.Generic;
using System.Linq;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.InfoPages.ParameterModels;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Utilities;

namespace Dispatcher.Xaml.InfoPages.ViewModels
{
    public class ErrorPaymentInfoResultVM : PageVM
    {
        private readonly PaymentInfoResultModel _paymentInfoResultModel;
        
        private bool _paymentFound;
        private List<Payment> _payments;
        public ErrorPaymentInfoResultVM(PaymentInfoResultModel paymentInfo)
        {
            _paymentInfoResultModel = paymentInfo;
            PrintCheckCommand = new RelayCommand(PrintCheckCommandExecute, PrintCheckCommandCanExecute);
            PayAgainCommand = new RelayCommand(PayAgainCommandExecute, PayAgainCommandCanExecute);
            this.Payments = _paymentInfoResultModel.Payments;
            // An empty list sets PaymentFound to false.
            this.PaymentFound = Payments.Any();
        }

        #region Properties

        public bool PaymentFound
        {
            get
            {
                return this._paymentFound;
            }
            private set
            {
                this._paymentFound = value;
                this.NotifyPropertyChanged("PaymentFound");
            }
        }

        public List<Payment> Payments
        {
            get
            {
                return _payments;
            }
            private set
            {
                _payments = value;
                NotifyPropertyChanged("Payments");
            }
        }
        #endregion

        #region Commands

        public RelayCommand PrintCheckCommand { get; }
        public RelayCommand PrintEncashmentCheckCommand { get; }
        public RelayCommand PayAgainCommand { get; }

        private void PrintCheckCommandExecute(object obj)
        {
            // ?? binds tighter than ?:, so a missing list, a missing first payment or a missing
            // flag each yield true and pick Duplicate; only an explicit IsDuplicateReceipt of
            // false picks First.
            var checkType = Payments?.FirstOrDefault()?.IsDuplicateReceipt.GetValueOrDefault(true) ?? true ? CheckType.Duplicate : CheckType.First;
            var prm = new PrintPaymentsModel()
            {
                Payments = Payments,
                CheckType = checkType,
                IsPaymentInfo = true
            };
            UIDispatcher.LoadPage<PrintPaymentsModel>(@"MultiplyServices/PaymentSummary",
                prm);
        }

        private bool PrintCheckCommandCanExecute(object obj)
        {
            // Printing is allowed when at least one payment has a non-empty receipt, and
            // PrintCheckCommandExecute then passes the whole list, not only those payments.
            return Payments != null && Payments.Any(p => !string.IsNullOrEmpty(p.Receipt));
        }

        private void PayAgainCommandExecute(object obj)
        {
            // Single succeeds here because PayAgainCommandCanExecute admits exactly one payment.
            PaymentHelper.LoadService(this.Payments.Single(), false);
        }

        private bool PayAgainCommandCanExecute(object obj)
        {
            if (Payments == null)
                return false;
            if (Payments.Count != 1)
                return false;

            Payment payment = this.Payments.Single();
            // The service is looked up by the payment's ServiceID on every can-execute query; a
            // missing service or any status other than Available disables the command.
            ServiceInfo service = DBContext.ServiceManager.GetServiceInfo(payment.ServiceID);
            return service != null && ModuleContext.ClientServiceContext.GetServiceStatus(service) == ServiceStatus.Available;
        }

        #endregion

    }
}
