/*
 * Backs the page where the amount for a non-cash payment is entered and checked. The amount setter
 * writes the input back to the current client service when editing is allowed, then recalculates
 * commission and total. CanValidate compares the amount with the summed pay limits and gates the
 * next command. Next either sends the client to verification when the service maximum is exceeded,
 * or starts the NCP on a background thread and moves to the next page on success. Uninitialize
 * clears an entry that was never used.
 */
using System.Linq;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class OneServiceAmountEnterViewModel : NcpBase, IUninitializableModel
    {
        private decimal _payAmount;
        private decimal _commissionByPaySum;
        private decimal _paySumWithCommission;
        /// <summary>
        /// Set only by the StartNcp success callback; when it is true, Uninitialize keeps the
        /// entered amount.
        /// </summary>
        private bool _success;

        /// <summary>
        /// Текущий ServiceId
        /// </summary>
        public int CurrentServiceId => ClientServiceContext.CurrentServiceID;

        /// <summary>
        /// Команда перехода к следующей странице
        /// </summary>
        public RelayCommand NextCommand { get; private set; }

        /// <summary>
        /// Команда возвращения к предыдущей странице
        /// </summary>
        public RelayCommand BackCommand { get; }

        public RelayCommand LoadMultiServicesPageCommand { get; }

        public OneServiceAmountEnterViewModel()
        {
            // Runs before EditSumWasAllowed is assigned below, so this first set does not write
            // back to the service. It uses a stored UserMoneyInput value when there is one, and
            // otherwise the sum of all services' inputs.
            PayAmount = ClientService["ClientService.UserMoneyInput"] as decimal? ?? ClientServiceManager.ClientServices.Sum(x => x.UserMoneyInput ?? 0);

            NextCommand = new RelayCommand(o =>
            {
                // The validation window appears first, even when ExecuteNextCommand then goes to
                // verification instead.
                UIDispatcher.ShowValidationWindow();

                ExecuteNextCommand();
            }, CanExecuteNextCommand);

            BackCommand = new RelayCommand(o =>
            {
                ModuleContext.ClientServiceContext.EnsureCorrectPaymentMethod();
                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadPrevPage(UIDispatcher.CurrentPage);
            });

            LoadMultiServicesPageCommand = new RelayCommand(o =>
            {
                if (ClientService.UserMoneyInput.HasValue)
                {
                    // With an entered amount, both cash sums of the current service are set to its
                    // sum with commission before the multi-service page opens.
                    ClientService.UserMoneyCash = ClientService.TotalCashSum = ClientService.PaySumWithCommission;
                }
                UIDispatcher.LoadMultipleServicesPage(false);
            });
            // Editing is allowed only for a single service without a fixed price and outside
            // multi-service mode.
            EditSumWasAllowed = ClientServiceManager.ClientServices.Count == 1 &&
                                !ClientServiceManager.LastItem.IsFixedPrice &&
                                 !ClientServiceContext.IsMultiService;

            PayMethod = ClientServiceContext.PayMethod;

            // With the screen flag set and a single barcode-read service, the page moves on
            // straight from the constructor.
            if (UIDispatcher.ScreenPage.SkipPageWhenReadingBarcode
                && ClientServiceManager.ClientServices.Count == 1
                && ClientServiceManager.CurrentItem.BarcodeReaded)
            {
                Logger.Info("Пропуск сторінки по параметру SkipPageWhenReadingBarcode.");
                NextCommand.Execute(null);
            }
        }

        private int _payMethod;
        public int PayMethod
        {
            get => _payMethod;
            set
            {
                if (_payMethod != value)
                {
                    _payMethod = value;

                    NotifyPropertyChanged(nameof(PayMethod));
                }
            }
        }

        public bool EditSumWasAllowed { get; }

        /// <summary>
        /// Verification is never offered for the UniSbCardNumber payment type.
        /// </summary>
        public bool CanBeVerified =>
            ModuleContext.ClientServiceManager.CanBeVerified
         && PayMethod.PayMethodType() != Garvifen.BusinessObjects.Payments.PaymentMethodTypes.UniSbCardNumber.GetId();

        /// <summary>
        /// Example: summed PayMin 10 and PayMax 500 accept amounts from 10 to 500; above 500 the
        /// amount passes only when verification is possible. A missing limit counts as 0 in its
        /// sum.
        /// </summary>
        public bool CanValidate =>
            ClientServiceManager.ClientServices.Sum(cs => cs.Service.Service.PayMin ?? 0) <= PayAmount
            && (CanBeVerified || ClientServiceManager.ClientServices.Sum(cs => cs.Service.Service.PayMax ?? 0) >= PayAmount);

        public decimal PayAmount
        {
            get => _payAmount;
            set
            {
                if (EditSumWasAllowed)
                {
                    ClientService.UserMoneyInput = value;
                }

                _payAmount = value;

                // Commission is read after the write-back above, then added to the new amount to
                // give the total.
                CommissionByPaySum = ClientServiceManager.ClientServices.Sum(cs => cs.CommissionByPaySum);
                PaySumWithCommission = value + CommissionByPaySum;
                NotifyPropertyChanged(nameof(PayAmount));
                // Raised so that bindings on CanValidate follow each change of the amount.
                NotifyPropertyChanged(nameof(CanValidate));
            }
        }

        public decimal CommissionByPaySum
        {
            get => _commissionByPaySum;
            set
            {
                _commissionByPaySum = value;

                NotifyPropertyChanged(nameof(CommissionByPaySum));
            }
        }

        public decimal PaySumWithCommission
        {
            get
            {
                // For UniSbCardNumber the bare amount is returned and the stored total with
                // commission is ignored.
                return PayMethod.PayMethodType() == PaymentMethodTypes.UniSbCardNumber.GetId() ? PayAmount : _paySumWithCommission;
            }
            set
            {
                _paySumWithCommission = value;

                NotifyPropertyChanged(nameof(PaySumWithCommission));
            }
        }

        private void ExecuteNextCommand()
        {
            var service = ClientService.Service;

            // Verification is chosen only when the current service's own maximum is exceeded and
            // verification is possible. Otherwise the start request is sent, even above the
            // maximum.
            if (service.Service.PayMax != null && PayAmount > service.Service.PayMax.Value)
            {
                //Если сумма оплаты больше максимальный суммы для данного платежа, то
                //возможно проверить, то пользователь будет проверен
                if (CanBeVerified)
                {
                    WindowCommands.LoadStartVerificationPage.Execute(null);
                    return;
                }
            }

            Logger.Info("Введення суми: " + PayAmount.ToString("N2"));

            // StartNcp blocks, so it runs off the UI thread. Passing false skips the ad wait and
            // the window close after success.
            Run.OnBackgroundThread(() =>
            {
                InStartNcpArgs args = CreateInStartNcpArgs();

                // The router is chosen before the request, from the payment method current at that
                // moment.
                var router = RouterFactory.GetRouter(ClientServiceContext.PayMethod);

                StartNcp(args, () =>
                {
                    _success = true;
                    router.LoadNextPage(UIDispatcher.CurrentPage);
                }, false);
            }, 2);
        }

        private bool CanExecuteNextCommand(object obj)
        {
            return CanValidate;
        }

        /// <summary>
        /// Drops the command and notifies bindings. Unless the start succeeded, an editable entry
        /// is cleared from the service.
        /// </summary>
        public void Uninitialize()
        {
            NextCommand = null;
            NotifyPropertyChanged(nameof(NextCommand));

            if (_success)
            {
                return;
            }

            if (EditSumWasAllowed)
            {
                ClientService.UserMoneyInput = null;
            }
        }
    }
}
