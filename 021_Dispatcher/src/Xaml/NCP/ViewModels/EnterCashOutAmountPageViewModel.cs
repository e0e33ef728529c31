/*
 * Drives the page where a customer enters a cash amount to be paid out. The constructor seeds the
 * amount from the services' stored inputs and checks that the validator, its stock of bills and
 * the service all allow payout; only then does it fill the denomination list and the min/max
 * values. The Next command checks the amount against service limits and against the bills that can
 * actually be dispensed. StartNcp then builds the payout arguments on a background thread and
 * moves on through NextAction. Editability and continuations are shared with other pages through
 * the global variables "EditSumWasAllowed", "NextAction" and "ActionAfterClientIdentification",
 * and Uninitialize clears an unused edited amount when the page is left.
 */
namespace Dispatcher.Xaml.NCP.ViewModels
{
    using System;
    using System.Linq;
    using Dispatcher.Commands;
    using Dispatcher.Context;
    using Dispatcher.Controls;
    using Dispatcher.Controls.Commands;
    using Dispatcher.Helpers;
    using Dispatcher.Xaml.NCP;
    using Interfaces.ClientService;
    using Garvifen.BusinessObjects;
    using Garvifen.BusinessObjects.Payments;
    using Utilities;
    using Utilities.ExtensionHelpers;

    public class EnterCashOutAmountPageViewModel : NcpBase, IUninitializableModel
    {
        private decimal _payAmount;
        private decimal _commissionByPaySum;
        private decimal _paySumWithCommission;
        /// <summary>
        /// Set only by the success callback in StartNcp; Uninitialize reads it to keep the entered
        /// amount once a payout has started.
        /// </summary>
        private bool _success;

        /// <summary>
        /// Перемикач на наступну сторінку.
        /// </summary>
        public Action<object> NextAction { get; set; }

        /// <summary>
        /// Ідентифікатор обраного сервісу
        /// </summary>
        public int CurrentServiceId
        {
            get { return Dispatcher.Controls.PageVM.ClientServiceContext.CurrentServiceID; }
        }

        #region Commands

        /// <summary>
        /// Comma-separated list of stocked nominals built by UpdateUIProperties; it stays null when
        /// a constructor check fails, and it is shown in the Next command's error message.
        /// </summary>
        private string _availableDenominations;

        private PaymentMethod _payMethod;
        private decimal _payoutMinSum;
        private decimal _payoutMaxSum;

        public EnterCashOutAmountPageViewModel()
        {
            // This runs before EditSumWasAllowed is computed, so the setter does not write back to
            // the service here. It only seeds the amount and commission from what the services
            // already hold, with null inputs counted as 0.
            PayAmount = Dispatcher.Controls.PageVM.ClientServiceManager.ClientServices.Sum(x => x.UserMoneyInput ?? 0);

            NextCommand = new RelayCommand(o =>
            {
                UIDispatcher.ShowValidationWindow();
                ExecuteNextCommand();
            }, CanExecuteNextCommand);

            BackCommand = new RelayCommand(o =>
            {
                ModuleContext.ClientServiceContext.EnsureCorrectPaymentMethod();
                UIDispatcher.GoToPreviousPage();
            });

            LoadMultiServicesPageCommand = new RelayCommand(o =>
            {
                // Only when an amount was entered are the user cash and total cash sums both set
                // to the service's PaySumWithCommission before the multi-service page opens.
                if (ClientService.UserMoneyInput != null) ClientService.UserMoneyCash = ClientService.TotalCashSum = ClientService.PaySumWithCommission;
                UIDispatcher.LoadMultipleServicesPage();
            });

            // Editing is allowed only for a single, non-fixed-price, non-multi-service payment,
            // and not when the global flag is true. The post-identification continuation in
            // StartNcp sets that flag, so a page recreated after client identification keeps the
            // amount read-only.
            EditSumWasAllowed = Dispatcher.Controls.PageVM.ClientServiceManager.ClientServices.Count == 1 && !Dispatcher.Controls.PageVM.ClientServiceManager.LastItem.IsFixedPriceReal && !Dispatcher.Controls.PageVM.ClientServiceContext.IsMultiService &&
                !Dispatcher.Controls.PageVM.ClientServiceManager.GlobalVariables.PopValue<bool>("EditSumWasAllowed").GetValueOrDefault();

            PayMethod = Dispatcher.Controls.PageVM.ClientServiceContext.PayMethod.GetPayMethodById();

            // Each of the four checks below logs, shows a message and returns early.
            // UpdateUIProperties is then never reached, so AvailableDenominations, PayoutMinSum
            // and PayoutMaxSum keep their defaults.
            if (ModuleContext.PaymentsReceiver.Validator.CurrentState == Interfaces.CashValidator.Enums.ValidatorState.Error)
            {
                Logger.Warn("Видача готівки неможлива по причині повної касети.");
                UIDispatcher.ShowInfoMessageBox(ModuleContext.LanguageContext.Translate(2828.ToString(), "Видача готівки не доступна!"), 20, true);
                return;
            }
            if (!ModuleContext.PaymentsReceiver.Validator.IsPayout)
            {
                Logger.Warn("Валідатор не підтримує виплату!");
                UIDispatcher.ShowInfoMessageBox(ModuleContext.LanguageContext.Translate(2765.ToString(), "Валідатор не підтримує виплату."), 20, true);
                return;
            }

            // The available bills are refreshed before CanPayout is read, and before
            // UpdateUIProperties uses PayoutAvailableBills.
            ModuleContext.PaymentsReceiver.UpdatePayoutAvailableBills();
            if (!ModuleContext.PaymentsReceiver.CanPayout)
            {
                Logger.Warn("Відсутні банкноти для видачі!");
                UIDispatcher.ShowInfoMessageBox(ModuleContext.LanguageContext.Translate(2828.ToString(), "Видача готівки не доступна!"), 20, true);
                return;
            }

            if (!ClientService.IsPayoutService)
            {
                Logger.Warn("Сервіс не підтримує виплату!");
                UIDispatcher.ShowInfoMessageBox(ModuleContext.LanguageContext.Translate(2833.ToString(), "Сервіс не підтримує виплату!"), 20, true);
                return;
            }

            UpdateUIProperties();
        }

        /// <summary>
        /// Команда на виконання оплати і перехід на сторінку успіху або провалу.
        /// </summary>
        public RelayCommand NextCommand { get; private set; }

        /// <summary>
        /// Команда на перехід на попередню сторінку.
        /// </summary>
        public RelayCommand BackCommand { get; }

        /// <summary>
        /// Команда на перехід на сторінку мультіплатежей.
        /// </summary>
        public RelayCommand LoadMultiServicesPageCommand { get; }

        /// <summary>
        /// Спосіб оплати.
        /// </summary>
        public PaymentMethod PayMethod
        {
            get { return _payMethod; }
            set
            {
                if (_payMethod != value)
                {
                    _payMethod = value;
                    NotifyPropertyChanged("PayMethod");
                }
            }
        }

        public decimal PayoutMinSum
        {
            get { return _payoutMinSum; }
            set
            {
                if (_payoutMinSum != value)
                {
                    _payoutMinSum = value;
                    NotifyPropertyChanged(nameof(PayoutMinSum));
                }
            }
        }

        public decimal PayoutMaxSum
        {
            get { return _payoutMaxSum; }
            set
            {
                if (_payoutMaxSum != value)
                {
                    _payoutMaxSum = value;
                    NotifyPropertyChanged(nameof(PayoutMaxSum));
                }
            }
        }

        /// <summary>
        /// Edit cash sum was allowed
        /// </summary>
        public bool EditSumWasAllowed { get; private set; }

        #region Properties

        /// <summary>
        /// Gets value indicating if payment can be verified.
        /// </summary>
        public bool CanBeVerified => ModuleContext.ClientServiceManager.CanBeVerified && PayMethod.Type() != PaymentMethodTypes.Cash;

        /// <summary>
        /// Метод перевіряє чи можливо перевірити введена сума. Якщо істина - активує кнопку Далі.
        /// </summary>
        public bool CanValidate
        {
            get
            {
                // Limits are summed over all services, with a missing PayMin or PayMax counted as
                // 0. When verification is possible only the minimum applies; otherwise the amount
                // must lie between min and max inclusive. Example: PayMin 100 and PayMax 5000
                // accept 300, and accept 6000 only when CanBeVerified is true.
                var buf = PayAmount;
                var minAmount = Dispatcher.Controls.PageVM.ClientServiceManager.ClientServices.Sum(cs => cs.Service.Service.PayMin ?? 0);
                var maxAmount = Dispatcher.Controls.PageVM.ClientServiceManager.ClientServices.Sum(cs => cs.Service.Service.PayMax ?? 0);
                return (CanBeVerified && minAmount <= buf) || (minAmount <= buf && maxAmount >= buf);
            }
        }

        /// <summary>
        /// Сума оплати введена користувачем.
        /// </summary>
        public decimal PayAmount
        {
            get { return _payAmount; }
            set
            {
                // Якщо суму можна змінювати зберігаємо дані і в ЕКС користувача.
                if (EditSumWasAllowed)
                {
                    ClientService.UserMoneyInput = value;
                }
                _payAmount = value;
                // Суму комісії синхронізуємо з сумою оплати.
                CommissionByPaySum = Dispatcher.Controls.PageVM.ClientServiceManager.ClientServices.Sum(cs => cs.CommissionByPaySum);
                // Суму оплати з комісією синхронізуємо із сумою оплати
                PaySumWithCommission = value + CommissionByPaySum;
                // CanValidate is announced as well, because it depends on PayAmount and is what
                // enables the Next command.
                NotifyPropertyChanged(nameof(PayAmount));
                NotifyPropertyChanged(nameof(CanValidate));
            }
        }

        /// <summary>
        /// Сума комісії з оплати введеної сумою користувача.
        /// </summary>
        public decimal CommissionByPaySum
        {
            get { return _commissionByPaySum; }
            set
            {
                _commissionByPaySum = value;
                NotifyPropertyChanged(nameof(CommissionByPaySum));
            }
        }

        /// <summary>
        /// Сума з комісією без комісії банку
        /// </summary>
        public decimal PaySumWithCommission
        {
            get
            {
                // For cash payments the commission is ignored and the plain amount is returned,
                // whatever the setter stored.
                return PayMethod.Type() == PaymentMethodTypes.Cash ? PayAmount : _paySumWithCommission;
            }
            set
            {
                _paySumWithCommission = value;
                NotifyPropertyChanged(nameof(PaySumWithCommission));
            }
        }

        /// <summary>
        /// Доступні для видачі номінали
        /// </summary>
        public string AvailableDenominations
        {
            get
            {
                return _availableDenominations;
            }
            set
            {
                _availableDenominations = value;
                NotifyPropertyChanged(nameof(AvailableDenominations));
            }
        }

        #endregion

        /// <summary>
        /// Перевірка введеної суми і запуск видачі готівки при натисканні на кнопку Далі.
        /// </summary>
        private void ExecuteNextCommand()
        {
            var serviceInfo = ClientService.Service;
            // An amount above the service's own PayMax is sent to client verification instead of
            // payout, but only when verification is possible; otherwise the payout check below
            // decides.
            if (serviceInfo.Service.PayMax != null && PayAmount > serviceInfo.Service.PayMax && ModuleContext.ClientServiceManager.CanBeVerified)
            {
                WindowCommands.LoadStartVerificationPage.Execute(null);
                return;
            }

            // The amount is truncated to whole units for the payout check, so 150.75 is tested as
            // 150.
            if (!ModuleContext.PaymentsReceiver.PayoutAmount((int)PayAmount, true))
            {
                // On failure the customer is offered the greedy nearest amount that can be
                // dispensed, followed by the list of stocked nominals.
                var nearestAmount =  GetNearestAmount(ModuleContext.PaymentsReceiver.PayoutAvailableBills, PayAmount);
                var message = $"{string.Format(ModuleContext.LanguageContext.Translate(2532), nearestAmount)}" +
                    $"\n{ModuleContext.LanguageContext.Translate(2829.ToString(), "Доступні номінали банкнот для видачі, грн:")}" +
                    $"\n{AvailableDenominations}";

                UIDispatcher.ShowInfoMessageBox(message, 20, true, true, false);

                Logger.Warn($"Введена сума: {PayAmount:N2} не доступна для видачі, для видачі доступно: {nearestAmount:N2}.");
                return;
            }

            Logger.Info("Введення суми: " + PayAmount.ToString("N2"));
            // This is written even when EditSumWasAllowed is false, the case in which the
            // PayAmount setter did not write it.
            ClientService.UserMoneyInput = PayAmount;

            StartNcp();
        }

        /// <summary>
        /// Запуск видачі готівки
        /// </summary>
        private void StartNcp()
        {
            // Cleared first, so that from here on the PayAmount setter no longer writes to the
            // service and Uninitialize no longer clears the input.
            EditSumWasAllowed = false;

            UIDispatcher.NcpCheckIfYouNeedToVerifyClient(() =>
                {
                    Run.OnBackgroundThread(() =>
                    {
                        var InStartNcpArgs = CreateInStartNcpArgs();

                        var payId = InStartNcpArgs.PayId.Value;
                        // If either the kiosk lock id or the payout id is still 0, all three ids
                        // on the current item take the new PayId. Otherwise the existing ids are
                        // kept, and the arguments reuse the current PayId.
                        if (ModuleContext.ClientServiceManager.CurrentItem.KioskLockId == 0 || ModuleContext.ClientServiceManager.CurrentItem.PayoutId == 0)
                        {
                            ModuleContext.ClientServiceManager.CurrentItem.KioskLockId = ModuleContext.ClientServiceManager.CurrentItem.PayoutId = ModuleContext.ClientServiceManager.CurrentItem.PayId = payId;
                        }

                        InStartNcpArgs.PayoutId = ModuleContext.ClientServiceManager.CurrentItem.PayId;
                        StartNcp(InStartNcpArgs,() =>
                        {
                            // _success keeps Uninitialize from clearing the amount. When
                            // NextAction is unset, the value saved by the second callback is
                            // popped from the global variables and invoked.
                            _success = true;
                            ClientService.IsFixedPrice = true;

                            if (ModuleContext.ClientServiceManager.CurrentItem.IsPayoutService)
                            {
                                ModuleContext.PaymentsReceiver.OpenPayout();
                            }

                            (NextAction ?? (NextAction = Dispatcher.Controls.PageVM.ClientServiceManager.GlobalVariables.PopValueFor<Action<object>>("NextAction")))?.Invoke(null);
                        });
                    },2);
                },
                () =>
                {
                    // Second callback: NextAction and a continuation are parked in global
                    // variables so they survive the page changes that happen before the
                    // continuation runs.
                    Dispatcher.Controls.PageVM.ClientServiceManager.GlobalVariables.SetValue("NextAction", NextAction);
                    Action actionAfterClientIdentification = () =>
                    {
                        // The continuation drops the verification pages from history and sets the
                        // flag that makes a recreated page read-only. It then returns to the
                        // previous page and calls StartNcp again, which repeats the verification
                        // check.
                        UIDispatcher.RemovePageHistoryAreas("PhoneNumberVerification");
                        Dispatcher.Controls.PageVM.ClientServiceManager.GlobalVariables.SetValue("EditSumWasAllowed", true);
                        UIDispatcher.GoToPreviousPage(null, regularClose: false);
                        StartNcp();
                    };
                    Dispatcher.Controls.PageVM.ClientServiceManager.GlobalVariables.SetValue("ActionAfterClientIdentification", actionAfterClientIdentification);
                });
        }

        /// <summary>
        /// Перевіряє, чи можна виконати команду Далі.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecuteNextCommand(object obj) => CanValidate;

        #endregion

        /// <summary>
        /// Скидання команди та введеної суми при виході зі сторінки.
        /// </summary>
        public void Uninitialize()
        {
            // The command is dropped and announced so that bindings release it, even when the page
            // is left after a successful start.
            NextCommand = null;
            NotifyPropertyChanged(nameof(NextCommand));

            if (_success)
            {
                return;
            }

            // Only an amount this page itself wrote is cleared, that is, when editing was allowed
            // and no payout started.
            if (EditSumWasAllowed)
            {
                ClientService.UserMoneyInput = null;
            }
        }

        /// <summary>
        /// Greedily fills targetAmount from the largest nominal down, using at most the stocked
        /// count of each (the key is the nominal, the value is the count), and stops once the total
        /// is exact. Example: stock {500:1, 200:2, 100:0, 50:3} with target 1150 takes 500, then
        /// 2×200, skips 100, then takes 3×50, giving 1050.
        /// </summary>
        private decimal GetNearestAmount(System.Collections.Generic.Dictionary<int, int> banknotes, decimal targetAmount)
        {
            decimal result = 0;

            decimal remainingAmount = targetAmount;

            foreach (var banknote in banknotes?.OrderByDescending(x => x.Key))
            {
                if (banknote.Value > 0 && banknote.Key <= remainingAmount)
                {
                    decimal count = Math.Min(Math.Floor(remainingAmount / (decimal)banknote.Key), (decimal)banknote.Value);
                    decimal amount = count * banknote.Key;

                    if (amount <= remainingAmount)
                    {
                        result += amount;
                        remainingAmount -= amount;

                        if (targetAmount == result)
                        {
                            break;
                        }
                    }
                }
            }

            // если нет подходящих номиналов, то берем первый доступный
            if (result == decimal.Zero)
            {
                // When nothing fits, the first stocked nominal at or above the target, in the
                // dictionary's order, is returned; for example, stock {500:1} with target 100
                // gives 500. With no such entry the default pair's key, 0, is returned.
                result = banknotes?.FirstOrDefault(x => x.Key >= targetAmount && x.Value > 0).Key ?? 0;
            }

            return result;
        }

        private void UpdateUIProperties()
        {
            // Only nominals with stock are listed, in the dictionary's order, for example "500,
            // 200".
            AvailableDenominations = string.Join(", ", ModuleContext.PaymentsReceiver.PayoutAvailableBills.Where(x => x.Value > 0).Select(x => x.Key.ToString()).ToArray());

            // The smallest stocked nominal becomes the lower payout bound shown on the page.
            int minNominal = ModuleContext.PaymentsReceiver.PayoutAvailableBills.Where(x => x.Value > 0).Select(x => x.Key).Min();
            PayoutMinSum = minNominal;

            // PayMax может указывать на 25_000, но для случая когда у валидаторов есть в наличии в обом случае видать будут только 23_200 в это число и максимальная
            var payMax = (decimal)ClientService.PayMax;
            // The upper bound is the smaller of the service maximum and the greedy dispensable
            // total for it. For example, PayMax 3000 with stock {1000:2, 500:1} gives 2500.
            PayoutMaxSum = Math.Min(payMax, GetNearestAmount(ModuleContext.PaymentsReceiver.PayoutAvailableBills, payMax));
        }

    }
}
