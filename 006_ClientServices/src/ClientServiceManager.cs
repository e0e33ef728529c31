/*
 * Keeps the ordered list of client services for one payment session and derives from it the sums,
 * limits and verification flags that the UI binds to. The constructor attaches a ListChanged
 * handler to the BindingList and then calls Clear, which seeds the list with a placeholder service
 * built from a private default ServiceInfo. AddVariable and RemoveVariable pass their list edits
 * to Run.OnUiThread, raise notifications for the grouped sums, move the current index to the last
 * service and raise VariablesChanged. ServicesListChanged turns property changes on single
 * services into PropertyChanged events for the aggregates built from them. Category limits are
 * merged into a dictionary keyed by common category id, attached to services, and then read by the
 * count and amount checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using ClientServices.Annotations;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Language;
using Interfaces.UI;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Verification;
using Utilities;
using Utilities.ExtensionHelpers;

namespace ClientServices
{
    /// <summary>
    /// Менеджер сервісів клієнта(змінних)
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal class ClientServiceManager : INotifyPropertyChanged, IClientServiceManager, IReseolveAfterInstall
    {
        #region Не сериализуемые данные

        /// <summary>
        /// Session-wide variables that are not tied to one service; Clear empties them, and
        /// CheckVerificationRequired looks here for "verification_required".
        /// </summary>
        public IList<Variable> GlobalVariables { get; } = new List<Variable>();

        /// <summary>
        /// Merged limits keyed by CommonCategoryId. UpsertCategoryLimit fills it and Clear empties
        /// it; the count and amount checks read it when no limit is passed in.
        /// </summary>
        public Dictionary<int, CommonCategoryLimit> CategoryLimits { get; } = new Dictionary<int, CommonCategoryLimit>();

        /// <summary>
        /// The list is created and its handler attached before Clear runs, because Clear and the
        /// AddVariable call inside it work on ClientServices.
        /// </summary>
        public ClientServiceManager()
        {
            ClientServices = new BindingList<IClientService>();
            ClientServices.ListChanged += ServicesListChanged;
            Clear();
        }

        /// <summary>
        /// A service with no UserMoneyInput adds zero; inputs of 100, null and 50 give 150.
        /// </summary>
        public decimal TotalPaySum => ClientServices.Sum(x => x.UserMoneyInput ?? 0);

        /// <summary>
        /// Adds up TotalCommSum of every service, with no per-service cap or floor.
        /// </summary>
        public decimal TotalCommission => ClientServices.Sum(x => x.TotalCommSum);

        /// <summary>
        /// With TotalPaySum 150 and TotalCommission 4.50 this gives 154.50.
        /// </summary>
        public decimal TotalPaySumWithCommission => TotalPaySum + TotalCommission;

        /// <summary>
        /// Сумма комиссий по платежам для отображения на экране регистрации (без учёта максимальной комиссии <= 9.00)
        /// </summary>
        public decimal GroupedTotalCommSum => ClientServices.Sum(x => Math.Max(x.TotalCommSum, x.CommissionByPaySum));

        /// <summary>
        /// Полная сумма платежей
        /// </summary>
        public decimal GroupedTotalPaySum => ClientServices.Sum(x => x.TotalPaySum);

        /// <summary>
        /// Полная сумма платежей с комиссией. 
        /// Используется для отображения на экране регистрации (графа Сумма с учётом комис.), для проверок лимитов.
        /// </summary>
        public decimal GroupedTotalPaySumWithCommission => ClientServices.Sum(x => Math.Max(x.TotalPaySum, x.UserMoneyInput ?? 0) + x.Commission);

        /// <summary>
        /// Полная сумма платежей без комиссии
        /// Используется для вывода сумм перевода
        /// </summary>
        public decimal GroupedTotalPaySumWithoutCommission => ClientServices.Sum(x => Math.Max(x.TotalPaySum, x.UserMoneyInput ?? 0));

        /// <summary>
        /// Номер последней квитанции
        /// </summary>
        public long LastReceiptPayId { get; set; }

        /// <summary>
        /// Номер телефона, указанный клиентом при последнем вводе
        /// </summary>
        public string LastEnteredPhone { get; set; }

        /// <summary>
        /// Отменить проверку ВИН платежей включенных в пакет
        /// </summary>
        public bool SkipCardBinsCheck { get; set; }

        /// <summary>
        /// Время показа рекламы(UTC)
        /// </summary>
        public DateTime AdTime { get; set; }

        /// <summary>
        /// Флаг показывающий что нужно ждать валидации
        /// </summary>
        public bool InWaitValidation => _inWaitValidation;

        /// <summary>
        /// Only per-item property changes are handled here; adds, removes and resets return at
        /// once, which is why AddVariable, RemoveVariable and NotifyCurrentServiceChanged raise
        /// their own notifications. Each case maps one service property to the aggregate properties
        /// computed from it, so bound views refresh without polling.
        /// </summary>
        private void ServicesListChanged(object sender, ListChangedEventArgs e)
        {
            // BindingList reports ItemChanged with a PropertyDescriptor when an item raises its
            // own property change; any other change type, or an item change with no descriptor, is
            // ignored.
            if (e.ListChangedType != ListChangedType.ItemChanged || e.PropertyDescriptor == null) return;

            switch (e.PropertyDescriptor.Name)
            {
                // MaxPossibleCash is the sum of this same property over all services.
                case nameof(IClientService.MaxPossibleCash):
                    NotifyPropertyChanged(nameof(MaxPossibleCash));
                    break;
                // UserMoneyInput feeds AllMoneyReceived and every sum that uses the entered
                // amount, both raw and grouped.
                case nameof(IClientService.UserMoneyInput):
                    NotifyPropertyChanged(nameof(AllMoneyReceived));
                    NotifyPropertyChanged(nameof(GroupedTotalPaySumWithCommission));
                    NotifyPropertyChanged(nameof(TotalPaySum));
                    NotifyPropertyChanged(nameof(TotalPaySumWithCommission));
                    NotifyPropertyChanged(nameof(GroupedTotalPaySumWithoutCommission));
                    break;
                // Delivery services are skipped by AllMoneyReceived, so toggling IsDelivery can
                // change that flag even when no money is entered.
                case nameof(IClientService.IsDelivery):
                    NotifyPropertyChanged(nameof(HasPaymentForDelivery));
                    NotifyPropertyChanged(nameof(AllMoneyReceived));
                    break;
                // TotalCashSum feeds PaidCash and the grouped pay sums that take it through each
                // service's TotalPaySum.
                case nameof(IClientService.TotalCashSum):
                    NotifyPropertyChanged(nameof(PaidCash));
                    NotifyPropertyChanged(nameof(GroupedTotalPaySum));
                    NotifyPropertyChanged(nameof(GroupedTotalPaySumWithoutCommission));
                    NotifyPropertyChanged(nameof(GroupedTotalPaySumWithCommission));
                    break;
                // RequiredCash rounds up the sum of MinRequiredCash, so any change to one
                // service's minimum may move it.
                case nameof(IClientService.MinRequiredCash):
                    NotifyPropertyChanged(nameof(RequiredCash));
                    break;
                case nameof(IClientService.TotalCommSum):
                    NotifyPropertyChanged(nameof(GroupedTotalCommSum));
                    NotifyPropertyChanged(nameof(TotalCommission));
                    break;
                // Only TotalPaySum is raised here, although the grouped sums also read each
                // service's TotalPaySum.
                case nameof(IClientService.TotalPaySum):
                    NotifyPropertyChanged(nameof(TotalPaySum));
                    break;
                // CanBeVerified returns false once any service has passed verification, so this
                // change must reach the UI.
                case nameof(IClientService.VerificationPassed):
                    NotifyPropertyChanged(nameof(CanBeVerified));
                    break;
            }
        }

        /// <summary>
        /// Clears the delivery flag on every service except the one passed in. A service that was a
        /// delivery first has its cash and entered money restored through RestoreCashAndInputMoney.
        /// Passing null handles every service.
        /// </summary>
        public void ClearDelivery(IClientService service = null)
        {
            foreach (var clientService in ClientServices)
            {
                // The match is by reference, so only that exact instance is left untouched.
                if (service != null && clientService == service) continue;
                if (clientService.IsDelivery)
                    clientService.RestoreCashAndInputMoney(true, true);
                // Assigned for every visited service, including those that were not deliveries.
                clientService.IsDelivery = false;
            }
        }

        #endregion Не сериализуемые данные

        #region Текущий рабочий цикл

        /// <summary>
        /// Created once in the constructor and never replaced; being a BindingList lets bound views
        /// see adds, removes and item changes.
        /// </summary>
        public BindingList<IClientService> ClientServices { get; }

        /// <summary>
        /// Возвращает по PayId (table PAYED in DB)
        /// </summary>
        public IClientService this[long payId] => ClientServices.FirstOrDefault(cs => cs.PayId == payId || cs.KioskLockId == payId);

        /// <summary>
        /// The index of the service being edited. It may be -1 when the list is empty, and every
        /// set raises NotifyCurrentServiceChanged.
        /// </summary>
        public int CurrentIndex
        {
            get { return _currentItemIndex; }

            set
            {
                // Values above the last index are clamped and logged: with 3 services, setting 5
                // stores 2. Negative values pass through unchanged, and with an empty list any
                // value becomes -1.
                if (value > ClientServices.Count - 1)
                {
                    Logger.WarnFormat("Попытка установить значение больше допустимого ({0} > {1})", value, ClientServices.Count - 1);
                    value = ClientServices.Count - 1;
                }
                _currentItemIndex = value;
                NotifyCurrentServiceChanged();
            }
        }

        /// <summary>
        /// Returns the first service whose Service equals the given ServiceInfo, or null.
        /// </summary>
        public IClientService ClientServiceByServiceInfo(ServiceInfo info)
        {
            return ClientServices.FirstOrDefault(o => o.Service == info);
        }

        /// <summary>
        /// Текущая переменная
        /// </summary>
        public IClientService CurrentItem
        {
            // ElementAtOrDefault gives null for an out-of-range index such as -1, so CurrentItem
            // can be null after the last service is removed.
            get => ClientServices.ElementAtOrDefault(_currentItemIndex);
            // IndexOf gives -1 for a service not in the list, so assigning an unknown service
            // makes CurrentItem null.
            set => CurrentIndex = ClientServices.IndexOf(value);
        }

        /// <summary>
        /// Возвращает переменную по индексу
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public IClientService this[int idx]
        {
            // Unlike CurrentItem, this indexer throws when idx is out of range.
            get { return ClientServices[idx]; }
            set { ClientServices[idx] = value; }
        }

        /// <summary>
        /// Последняя переменная в списке
        /// </summary>
        public IClientService LastItem
        {
            // Reads index Count - 1, so it throws on an empty list.
            get { return ClientServices[LastItemIndex]; }
            set { ClientServices[LastItemIndex] = value; }
        }

        /// <summary>
        /// Предыдущая переменная
        /// </summary>
        public IClientService PreviousItem => ClientServices[PreviousItemIndex];

        /// <summary>
        /// Верификация пройдена
        /// </summary>
        public bool IsVerified
        {
            // True as soon as one service reports IsVerified.
            get => ClientServices.Any(x => x.IsVerified);
        }

        /// <summary>
        /// Есть ли верифицированная или разрешенная к верификации ОСМП
        /// </summary>
        public bool IsPaymentMethodVerified
        {
            // Reads Service.Service on every item and throws if one of them is null.
            get => ClientServices.Any(x => x.Service.Service.IsPaymentMethodVerified);
        }

        /// <summary>
        /// Последний индекс в колекции клиентских сервисов
        /// </summary>
        public int LastItemIndex => ClientServices.Count - 1;

        /// <summary>
        /// Индекс предыдущей переменной
        /// </summary>
        public int PreviousItemIndex
        {
            get
            {
                // Stays on the current index when there is at most one service or the first one is
                // current; with current index 2 it returns 1.
                if (ClientServices.Count <= 1 || CurrentIndex == 0)
                    return CurrentIndex;
                return CurrentIndex - 1;
            }
        }

        /// <summary>
        /// Получены все входные данные при внесении налички 
        /// (успешно выполнена валидация, нужное кол-во денег внесено)
        /// </summary>
        public bool AllMoneyReceived => !ClientServices.Any(o => o.UserMoneyInput == null && !o.IsDelivery);

        /// <summary>
        /// Есть ли среди сервисов платеж за доставку
        /// </summary>
        public bool HasPaymentForDelivery => ClientServices.Any(o => o.IsDelivery);

        /// <summary>
        /// Максимальная сумма наличного расчета
        /// </summary>
        public decimal MaxPossibleCash => ClientServices.Sum(o => o.MaxPossibleCash);

        // верификация по сервису
        public decimal GroupedTotalPayMax
        {
            // When nothing is verified, the cash cap of the services is returned. Otherwise each
            // verification category adds the smaller of its PayMaxOverride and the sum of its
            // services' PayMax, using 4999 when PayMax is null. A group with override 3000 holding
            // services with PayMax 2000 and null adds min(3000, 6999) = 3000. The total is then
            // capped by VerificationInfo.TotalPayMax.
            get
            {
                if (!IsVerified) return MaxPossibleCash;
                // Categories come from the shared verification info, not from this manager's
                // CategoryLimits dictionary.
                var categories = ClientServiceContext.VerificationInfo.CategoriesLimits;

                var groupMax = categories.Sum(x =>
                {
                    var serviceGroupMax = x.PaymentsLimitGroup.Sum(s => s.Service.Service.PayMax ?? 4999);
                    return Math.Min(x.PayMaxOverride, serviceGroupMax);
                });
                // When a change service is present and exactly one service has no category group,
                // that service is taken to be LastItem and its own PayMax is added.
                if (ClientServiceContext.ContainsChangeService && categories.Count == ClientServices.Count - 1)
                {
                    groupMax += ClientServiceContext.ClientServiceManager.LastItem.PayMax;
                }

                return Math.Min(groupMax, ClientServiceContext.VerificationInfo.TotalPayMax);
            }
        }

        // верификация по сервису
        public decimal GroupedPayMin => ClientServices.Sum(x => x.PayMin);

        /// <summary>
        /// Plain sum of the per-service maximums, with no verification caps.
        /// </summary>
        public decimal GroupedPayMax => ClientServices.Sum(x => x.PayMax);

        /// <summary>
        /// Допустимый размер платежа без учёта платежа клиента
        /// </summary>
        public decimal GroupedTotalPayMaxWithoutComission => ClientServices.Sum(o => o.VerificationMaxPossibleCashWithoutComission);

        /// <summary>
        /// Допустимая сумма платежей для добавления
        /// </summary>
        public decimal GroupedPossiblePayMax => GroupedTotalPayMax - ClientServices.Sum(x => x.TotalPaySum);

        /// <summary>
        /// Максимальная сумма платежа
        /// </summary>
        public decimal TotalPayMax
        {
            get
            {
                // A service with no Service, no inner Service or no PayMax adds its
                // MaxPossibleCash instead.
                return ClientServices.Sum(o => o.Service?.Service?.PayMax ?? o.MaxPossibleCash);
            }
        }

        /// <summary>
        /// Итоговая сумма, необходимая для внесения за заказ
        /// </summary>
        public decimal RequiredCash
        {
            get
            {
                // The sum of minimums is rounded up to a whole amount and never drops below what
                // was paid: minimums 10.20 and 5.30 give 16, but if 20 is already paid the result
                // is 20.
                return Math.Max(Math.Ceiling(ClientServices.Sum(variable => variable.MinRequiredCash)), PaidCash);
            }
        }

        /// <summary>
        /// Сумма внесения за заказ
        /// </summary>
        public decimal PaidCash
        {
            get
            {
                // Sum of the cash recorded on each service.
                return ClientServices.Sum(o => o.TotalCashSum);
            }
        }

        /// <summary>
        /// Возвращает переменные с установленным сервисом (ReSTInfo)
        /// </summary>
        /// <returns></returns>
        public IClientService AdditionalMobileService(decimal? additionalAmount)
        {
            // Builds a mobile top-up service for the phone number the client entered; the result
            // is not added to the list. First it looks for a non-null tel_number on the last
            // service.
            var phoneVar = LastItem.Variables.FirstOrDefault(o => o.Name == "tel_number" && o.Value != null);
            // Если платеж в копилку то нужен номер телефона из того сервиса где ввели номер цели разбивки 
            var parcelServiceVar = ClientServices.FirstOrDefault(r => r.PropsStr.Contains("tel_number") && r.PropsStr.Contains("parcelcode"));
            // A service whose props mention both tel_number and parcelcode supplies its own phone
            // variable.
            var parcelCodeVar = parcelServiceVar?.Variables.FirstOrDefault(o => o.Name == "tel_number" && o.Value != null);

            // When such a parcel service exists, its phone replaces the last service's phone, even
            // if that phone is null. Otherwise the last service's phone is kept.
            if (phoneVar == null || parcelServiceVar != null)
                phoneVar = parcelCodeVar;
            if (phoneVar != null)
            {
                // The lookup takes the extra amount into account. When it finds nothing and a
                // parcel phone exists, a second lookup without the amount is tried.
                var serviceInfo = ServiceDictionary.FindMobileAdditionalService(phoneVar.Value.ToString(), false, additionalAmount);

                // Если добавляют в копилку и телефон целевой цели не входит в список дополнительных, то установить обычные категории для этой цели
                if (serviceInfo == null && parcelCodeVar != null)
                    serviceInfo = ServiceDictionary.FindMobileAdditionalService(parcelCodeVar.Value.ToString(), false);

                if (serviceInfo != null)
                {
                    // The display name of the found service is set to the phone number, so lists
                    // show the number instead of the service name.
                    serviceInfo.Service.ServiceName = phoneVar.Value.ToString();
                    // The returned service is marked valid and carries a new Variable built from
                    // the phone variable, so the caller can add it without a validation step.
                    return new ClientServiceData(serviceInfo)
                    {
                        Variables = { new Variable(phoneVar) },
                        DisplayData = phoneVar.Value.SafeString(),
                        IsValid = true
                    };
                }
            }
            // Null means either no phone was entered or no additional service matches it.
            return null;
        }

        /// <summary>
        /// Сервисы из списка дополнительных услуг
        /// </summary>
        public IEnumerable<IClientService> AdditionalServices => ServiceDictionary.AdditionalServices.Take(4).Select(o => new ClientServiceData(o) { IsValid = true, DisplayData = o.Service.ServiceName });

        /// <summary>
        /// Reads go to the provider's GetLastAd and writes go to its LastAd; WaitValidationAd sets
        /// this to null once the ad wait is over.
        /// </summary>
        public AdData LastAd
        {
            get { return _adProvider.GetLastAd(); }
            set { _adProvider.LastAd = value; }
        }

        /// <summary>
        /// Создает словарь на основе ID сервиса
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public IClientService CreateVariable(ServiceInfo service)
        {
            // Builds a service from the given info without adding it. EntryPage is read from
            // service parameters keyed by the service id.
            var res = new ClientServiceData(service);
            res.EntryPage = ServiceParametersProvider.GetValue<string>(res.ServiceId, "EntryPage");
            return res;
        }

        /// <summary>
        /// Обновляет словарь с учетом сервиса переданного как параметр
        /// </summary>
        /// <param name="servVariable"></param>
        /// <param name="service"></param>
        public IClientService UpdateVariable(IClientService servVariable, ServiceInfo service)
        {
            // Service is assigned before the EntryPage lookup, so the lookup reads ServiceId after
            // the new service is set.
            servVariable.Service = service;
            servVariable.EntryPage = ServiceParametersProvider.GetValue<string>(servVariable.ServiceId, "EntryPage");
            return servVariable;
        }

        /// <summary>
        /// Добавить словарь сервиса
        /// </summary>
        /// <param name="service"></param>
        public void AddService(ServiceInfo service)
        {
            // Same as CreateVariable followed by AddVariable, so the new service becomes current.
            AddVariable(CreateVariable(service));
        }

        /// <summary>
        /// Добавить сервис
        /// </summary>
        /// <param name="mVar"></param>
        public void AddVariable(IClientService mVar)
        {
            // Copies verification_id from the first service that has a non-null one, so every
            // service added later shares that verification.
            var verifiedService = ClientServices.FirstOrDefault(cs => cs.HasNotNullVariable("verification_id")); // в PayVerification сохраняется под этим именем
            if (verifiedService != null)
                mVar["verification_id", VariableType.Int] = verifiedService["verification_id"];

            // The first service's payment method is forced onto the new one, keeping one method
            // across the whole package.
            var firstService = ClientServices.FirstOrDefault();
            if (firstService != null)
                mVar.PaymentMethod = firstService.PaymentMethod;

            Logger.Info($"Добавляем сервис {mVar}");

            // для обновления bindings
            Run.OnUiThread(this, () =>
            {
                // Shared client data is copied right after the add, so the new service gets
                // confirmation, full-name and payer variables taken from the others.
                ClientServices.Add(mVar);
                FillServiceData();
                NotifyPropertyChanged(nameof(GroupedPayMax));
                NotifyPropertyChanged(nameof(GroupedPayMin));

                // The newly added service becomes current; the setter also raises the
                // current-service notifications.
                CurrentIndex = ClientServices.Count - 1;
                // Subscribers hear of the change only after the list and the index are updated.
                VariablesChanged?.Invoke(this, EventArgs.Empty);
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs the three copy steps in a fixed order. Each step catches and logs its own
        /// exceptions, so one failure does not stop the others.
        /// </summary>
        private void FillServiceData()
        {
            FillClientConfirmation();
            FillClientFullname();
            FillPayerName();
        }

        /// <summary>
        /// Удалить домашнюю переменную из контекста
        /// </summary>
        /// <param name="mVar"></param>
        public void RemoveVariable(IClientService mVar)
        {
            // Removal runs through the UI thread for the same binding reasons as AddVariable.
            Logger.InfoFormat("Удаляем сервис {0}", mVar);

            // для обновления bindings
            Run.OnUiThread(this, () =>
            {
                ClientServices.Remove(mVar);
                // The service is also removed from its verification category group, so
                // GroupedTotalPayMax stops counting it.
                RemoveVerificationGroup(mVar);
                NotifyPropertyChanged(nameof(GroupedTotalPayMax));
                NotifyPropertyChanged(nameof(GroupedPayMin));
                NotifyPropertyChanged(nameof(GroupedTotalPayMaxWithoutComission));
                NotifyPropertyChanged(nameof(GroupedPossiblePayMax));
                NotifyPropertyChanged(nameof(GroupedPayMax));

                // The last remaining service becomes current; if the list is now empty this stores
                // -1.
                CurrentIndex = ClientServices.Count - 1;
                VariablesChanged?.Invoke(this, EventArgs.Empty);
            }, DispatcherPriority.Normal);

            // A negative index means no services are left, and Clear restores the placeholder so
            // the manager is never left with an empty package.
            if (CurrentIndex < 0)
            {
                Clear();
            }
        }

        private void RemoveVerificationGroup(IClientService mVar)
        {
            // Finds the first verification group holding this service; if the verification info or
            // its categories are null, nothing happens.
            var group = ClientServiceContext.VerificationInfo?.CategoriesLimits?.FirstOrDefault(x => x.PaymentsLimitGroup.Contains(mVar));
            if (group == null) return;
            group.PaymentsLimitGroup.Remove(mVar);
            // A group left without payments is dropped, so it stops adding its override to
            // GroupedTotalPayMax.
            if (group.PaymentsLimitGroup.IsEmpty())
                ClientServiceContext.VerificationInfo.CategoriesLimits.Remove(group);
        }

        /// <summary>
        /// Очистить контекст от всех данных
        /// </summary>
        public void Clear()
        {
            // для обновления bindings
            Run.OnUiThread(this, () => ClientServices.Clear(), DispatcherPriority.Normal);

            // After emptying, the placeholder service built from _defaultServiceInfo is added,
            // which makes IsDefaultState true again.
            AddVariable(new ClientServiceData(_defaultServiceInfo));
            GlobalVariables.Clear();
            CategoryLimits.Clear();

            // ContextCleared is raised only after the global variables and category limits are
            // emptied.
            ContextCleared?.Invoke(this, EventArgs.Empty);

            // Clearing the server decision makes CanBeVerified work its result out again from the
            // services.
            ServerAllowedVerification = null;
        }

        /// <summary>
        /// Добавляет сервис для уже введенной суммы
        /// </summary>
        public void AddChewedService()
        {
            // Adds a placeholder service. ContainsChewedService later recognises it as the last
            // item with the default info, service id 0 and non-zero cash.
            AddVariable(new ClientServiceData(_defaultServiceInfo));
        }

        /// <summary>
        /// Обновляет данные сервиса
        /// </summary>
        public void NotifyCurrentServiceChanged()
        {
            // Raises the properties that depend on which service is current.
            NotifyPropertyChanged(nameof(CurrentIndex));
            NotifyPropertyChanged(nameof(CurrentItem));
            NotifyPropertyChanged(nameof(GroupedTotalPayMax));
            NotifyPropertyChanged(nameof(GroupedPossiblePayMax));

            // The calculator flag is cached for one service, so the cache is reset here to force a
            // fresh read for the new current service.
            _isCalculatorButtonDisabled = null;
        }

        /// <summary>
        /// Подтверждает подлинность телефонного номера клиента
        /// </summary>
        public void FillClientConfirmation()
        {
            // Does nothing in the default state or when the current service has no Service. Only
            // when some services have a non-empty fin_tel_number and others do not, the listed
            // confirmation variables are copied from the first confirmed service to each
            // unconfirmed one. Errors are logged, not thrown.
            try
            {
                // проверяем, была ли подтверждена ранее подлинность ср
                if (CurrentItem?.Service != null && !IsDefaultState)
                {
                    if (ClientServices.Any(x => !string.IsNullOrEmpty(x.Variables.ValueFor<string>("fin_tel_number"))))
                    {
                        if (ClientServices.Any(x => string.IsNullOrEmpty(x.Variables.ValueFor<string>("fin_tel_number"))))
                        {
                            var confirmedService =
                                ClientServices.FirstOrDefault(
                                    x =>
                                        !string.IsNullOrEmpty(x.Variables.ValueFor<string>("fin_tel_number")));
                            // The two Any checks above already imply a match, so this return only
                            // guards against the list changing in between.
                            if (confirmedService == null) return;

                            ClientServices?.Where(
                                x => string.IsNullOrEmpty(x.Variables.ValueFor<string>("fin_tel_number")))
                                .Foreach(serv =>
                                    {
                                        FillClientConfirmationService(confirmedService, serv);
                                    });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Подтверждает подлинность телефонного номера клиента
        /// </summary>
        public void FillClientConfirmation(IClientService clientService)
        {
            // проверяем, была ли подтверждена ранее подлинность ср
            if (!clientService.Variables.HasVariable("fin_tel_number"))
            {
                // Works on a single target and acts only when that target has no fin_tel_number
                // variable at all; the bulk overload checks for an empty value instead. Exceptions
                // are not caught here.
                if (ClientServices.Any(x => !string.IsNullOrEmpty(x.Variables.ValueFor<string>("fin_tel_number"))))
                {
                    var confirmedService =
                        ClientServices.FirstOrDefault(
                            x => !string.IsNullOrEmpty(x.Variables.ValueFor<string>("fin_tel_number")));
                    if (confirmedService == null) return;

                    FillClientConfirmationService(confirmedService, clientService);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as FillClientConfirmation for full-name data. It triggers when
        /// some services have client_full_name_id and some lack it, and copies VarsToFillFullName
        /// from the first service that has it.
        /// </summary>
        public void FillClientFullname()
        {
            try
            {
                // проверяем, была ли подтверждена ранее подлинность ср
                if (CurrentItem?.Service != null && !IsDefaultState)
                {
                    if (ClientServices.Any(x => x.Variables.HasVariableName("client_full_name_id")))
                    {
                        if (ClientServices.Any(x => !x.Variables.HasVariableName("client_full_name_id")))
                        {
                            // The source is picked with HasVariable, while the two checks above
                            // use HasVariableName.
                            var confirmedService = ClientServices.FirstOrDefault(x => x.Variables.HasVariable("client_full_name_id"));
                            if (confirmedService == null)
                                return;

                            ClientServices?.Where(x => !x.Variables.HasVariable("client_full_name_id"))
                                .Foreach(serv =>
                                {
                                    FillFullNameService(confirmedService, serv);
                                });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies payer_name, keeping its type, from the first service that has it to every service
        /// that lacks it. It skips the default state and a current service with no Service.
        /// </summary>
        public void FillPayerName()
        {
            try
            {
                if (CurrentItem?.Service is null || IsDefaultState)
                {
                    return;
                }

                var serviceWithPayerName = ClientServices.FirstOrDefault(x => x.Variables.HasVariable("payer_name"));
                if (serviceWithPayerName is null)
                {
                    return;
                }

                var payerNameVariable = serviceWithPayerName.Variables.FirstOrDefault(x => x.Name == "payer_name");
                if (payerNameVariable is null)
                {
                    return;
                }

                var payerNameNullVariableServices = ClientServices.Where(x => !x.Variables.HasVariable("payer_name"));
                foreach (var clientService in payerNameNullVariableServices)
                {
                    // The two-key indexer writes the value under the given name and variable type
                    // on the target service.
                    clientService[payerNameVariable.Name, payerNameVariable.VarType] = payerNameVariable.Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the flag only for services with a PayMaxWithoutClientConfirmation. The write goes
        /// to each service's inner Service object, not to the client service wrapper.
        /// </summary>
        public void SetUseMaxNonIdentifiedSumToAllServices(bool value)
        {
            ClientServices?.Where(x => x.PayMaxWithoutClientConfirmation != null)
                .Foreach(x => x.Service.Service.UseMaxNonIdentifiedSum = value);
        }

        #endregion Текущий рабочий цикл

        #region Данные мета - методы

        /// <summary>
        /// For each listed name with a non-null value on the source, writes it to the target. A
        /// null type in the map becomes default(VariableType).
        /// </summary>
        private void FillClientConfirmationService(IClientService confirmedService, IClientService clientServiceToSet)
        {
            VarsToFillClientConfirmation?.Foreach(x =>
                {
                    if (confirmedService[x.Key] != null)
                        clientServiceToSet[x.Key, x.Value ?? default(VariableType)] = confirmedService[x.Key];
                });
        }

        /// <summary>
        /// Same copy rule as FillClientConfirmationService, using the full-name list.
        /// </summary>
        private void FillFullNameService(IClientService confirmedService, IClientService clientServiceToSet)
        {
            VarsToFillFullName?.Foreach(x =>
                {
                    if (confirmedService[x.Key] != null)
                        clientServiceToSet[x.Key, x.Value ?? default(VariableType)] = confirmedService[x.Key];
                });
        }

        #endregion Данные мета - методы

        /// <summary>
        /// Blocks the calling thread until an ad shown in the wait-information slot has been on
        /// screen for its full time. LastAd.AdTime is multiplied by 1000 to get milliseconds: with
        /// AdTime 10, shown 3.5 s ago, it sleeps 6500 ms. The ad state is then reset.
        /// </summary>
        public void WaitValidationAd()
        {
            if (LastAd?.AdPlace == AdPlace.AdvertOnWaitInformation)
            {
                // The flag is volatile so that other threads reading InWaitValidation see the wait
                // while Sleep runs.
                _inWaitValidation = true;

                TimeSpan diff = DateTime.UtcNow.Subtract(AdTime);
                // Elapsed milliseconds are capped at int.MaxValue before the cast. When AdTime is
                // DateTime.MinValue the difference is huge, and the cap keeps the cast from
                // overflowing.
                int diffMs = (int)Math.Min(diff.TotalMilliseconds, int.MaxValue);
                int totstalTime = (LastAd.AdTime * 1000) - diffMs;

                // A negative or zero remainder means the ad has already run its time, so there is
                // no sleep.
                if (totstalTime > 0)
                {
                    System.Threading.Thread.Sleep(totstalTime);
                }

                // Resetting AdTime and LastAd means a second call does not wait again for the same
                // ad.
                AdTime = DateTime.MinValue;
                LastAd = null;
                _inWaitValidation = false;
            }
        }

        /// <summary>
        /// True only when the single service is the placeholder, compared with the
        /// _defaultServiceInfo instance held by this manager.
        /// </summary>
        public bool IsDefaultState => ClientServices.Count == 1 && CurrentItem.Service == _defaultServiceInfo;

        /// <summary>
        /// Matches the state AddChewedService creates once cash has been inserted: the last service
        /// is still the placeholder, has id 0 and holds a non-zero cash sum.
        /// </summary>
        public bool ContainsChewedService
            => ClientServices?.Any() == true
                && LastItem.Service == _defaultServiceInfo
                && LastItem.ServiceId == 0
                && LastItem.TotalCashSum != decimal.Zero;

        #region Fields

        /// <summary>
        /// Resolved once when the manager is constructed; used only to read the accepted banknotes.
        /// </summary>
        private readonly IDBBillsManager _billsManager = DependencyManager.Resolve<IDBBillsManager>();

        private readonly ILanguageContext _languageContext = DependencyManager.Resolve<ILanguageContext>();

        private readonly IAdProvider _adProvider = DependencyManager.Resolve<IAdProvider>();

        /// <summary>
        /// Backing value for CurrentIndex; -1 means no service is current.
        /// </summary>
        private int _currentItemIndex;

        private volatile bool _inWaitValidation;

        /// <summary>
        /// Resolved on first use rather than at construction.
        /// </summary>
        protected IServiceParametersProvider ServiceParametersProvider => _serviceParametersProvider ?? (_serviceParametersProvider = DependencyManager.Resolve<IServiceParametersProvider>());
        private IServiceParametersProvider _serviceParametersProvider;

        protected IUIManager UIManager => _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>());
        private IUIManager _uiManager;

        private IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());
        private IDBKioskData kioskData;

        // Для проверки количество разных CC-платежей (по категории) или просто разных CC-платежей.
        // Проверка работает, только если является true или флаг установлен в true через change service (BO limit_payment_batch_count=1)
        // Работает для других ПС, если установлен флаг change service.
        private static bool? _enablePaymentBatchCountLimitCheck;
        public bool EnablePaymentBatchCountLimitCheck
        {
            // Any value other than "0" enables the check, including a missing property or a null
            // KioskData, because null != "0" is true.
            get => _enablePaymentBatchCountLimitCheck ?? (_enablePaymentBatchCountLimitCheck = KioskData?.GetKioskProperty(KioskPropertyKeys.EnablePaymentBatchCountLimitCheck) != "0").Value;
        }

        /// <summary>
        /// Lazily resolved; GroupedTotalPayMax and NeedPhoneConfirmation read verification info and
        /// the pay method through it.
        /// </summary>
        protected IClientServiceContext ClientServiceContext => _clientServiceContext ?? (_clientServiceContext = DependencyManager.Resolve<IClientServiceContext>());
        /// <summary>
        /// Null means not yet read for the current service; NotifyCurrentServiceChanged resets it.
        /// </summary>
        private bool? _isCalculatorButtonDisabled;
        private IClientServiceContext _clientServiceContext;

        /// <summary>
        /// Variables copied from a phone-confirmed service to the others. A null type means
        /// default(VariableType) is used when writing.
        /// </summary>
        private readonly Dictionary<string, VariableType?> VarsToFillClientConfirmation = new Dictionary<string, VariableType?>
        {
            { "client_confirmed", null },
            { "fin_tel_number", VariableType.String },
            { "welvito_code_ft", VariableType.String },
            { "client_cns_id", VariableType.DecimalGroup }
        };

        /// <summary>
        /// Variables copied from the service holding the client's full name to the others.
        /// </summary>
        private readonly Dictionary<string, VariableType?> VarsToFillFullName = new Dictionary<string, VariableType?>
        {
            { "full_name_comfirmed", null },
            { "payer_first_name", VariableType.String },
            { "payer_surname", VariableType.String },
            { "payer_patronymic", VariableType.String },
            { "client_full_name_id", VariableType.DecimalGroup },
            { "payer_fio", VariableType.String }
        };

        /// <summary>
        /// The placeholder service info. Its instance identity marks the default state and the
        /// placeholder service, so it must not be replaced.
        /// </summary>
        private readonly ServiceInfo _defaultServiceInfo = new ServiceInfo
        {
            Service = new Garvifen.BusinessObjects.Service.Service { Activated = true }
        };

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Raised on the calling thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Duplicate check. Returns true when another service with the same ServiceId has every
        /// string variable except pay_sum matched by name and string value in the given service. A
        /// service with account=123 matches a new one with account=123 and comment=x. Another
        /// service with no string variables matches as well, since All over nothing is true.
        /// </summary>
        public bool ContainsVariable(IClientService service)
        {
            // A service with allow_duplicate_payments set to "1" is never reported as a duplicate.
            if (service.HasVariable<string>("allow_duplicate_payments", "1"))
                return false;

            var servUserVars = service.Variables.Where(x => x.VarType == VariableType.String && x.Name != "pay_sum");

            return ClientServices.Where(x => x.ServiceId == service.ServiceId && x != service)
                .Any(s => s.Variables.Where(x => x.VarType == VariableType.String && x.Name != "pay_sum").All(p => servUserVars.Any(v => v.Name == p.Name && v.Value.ToString() == p.Value.ToString())));
        }

        /// <summary>
        /// Ignores null limits and category 0. A new category stores the given instance. An
        /// existing one keeps the smaller non-null payment count (5 and 3 give 3; null and 3 give
        /// 3) and the larger pay max (1000 and 2000 give 2000). The merged limit is then attached
        /// to services.
        /// </summary>
        public void UpsertCategoryLimit(CommonCategoryLimit limit, IClientService service = null)
        {
            if (limit == null || limit.CommonCategoryId == 0) return;
            if (CategoryLimits.TryGetValue(limit.CommonCategoryId, out CommonCategoryLimit existLimit))
            {
                existLimit.FMPaymentsCount = existLimit.FMPaymentsCount != null && limit.FMPaymentsCount != null ? Math.Min(limit.FMPaymentsCount.Value, existLimit.FMPaymentsCount.Value)
                        : existLimit.FMPaymentsCount == null && limit.FMPaymentsCount != null ? limit.FMPaymentsCount
                        : existLimit.FMPaymentsCount;
                existLimit.PayMaxForCommonCatrgory = Math.Max(existLimit.PayMaxForCommonCatrgory, limit.PayMaxForCommonCatrgory);
            }
            else
            {
                CategoryLimits.Add(limit.CommonCategoryId, limit);
            }

            // The dictionary entry is passed on, not the argument, so services get the merged
            // object.
            FillCategoryLimitsToServices(CategoryLimits[limit.CommonCategoryId], service);
        }

        /// <summary>
        /// Attaches the limit to every listed service of that category that has no limit yet. It
        /// then does the same for the given service, or the current one, if that service is not in
        /// the list.
        /// </summary>
        private void FillCategoryLimitsToServices(CommonCategoryLimit limit, IClientService service = null)
        {
            ClientServices?.Where(x => (x.CategoryLimit == null && x.CommonCategoryId == limit.CommonCategoryId)).Foreach(x =>
                  {
                      x.CategoryLimit = limit;
                  });

            service = service ?? CurrentItem;
            // This covers a service still being prepared, which the list-wide pass above cannot
            // reach.
            if (!ClientServices.Any(x => x == service) && service?.CategoryLimit == null && service?.CommonCategoryId == limit.CommonCategoryId)
            {
                service.CategoryLimit = limit;
            }
        }

        /// <summary>
        /// Проверка по максимально возможному количеству платежей по общей категории лимита
        /// </summary>
        /// <param name="message"></param>
        /// <param name="commonCategoryLimit"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        public bool CheckCountCommonCategoryLimit(out string message, CommonCategoryLimit commonCategoryLimit = null, IClientService service = null)
        {
            message = string.Empty;

            // На проводке текущего сервиса в коллекции нет и проверка не для группового платежа - коллекция ClientServices
            service = service ?? CurrentItem;
            // The service under check counts as one extra payment when it is not yet in the list;
            // if it is already listed it is counted by the query below.
            var serviceCnt = !ClientServices.Any(x => x == service) ? 1 : 0;

            // If any service carries enable_payment_batch_count_limit_check, the first such
            // service decides, and only the value "1" enables the check; otherwise the kiosk-wide
            // setting applies.
            var setPaymentBatchCountLimitService = ClientServices.FirstOrDefault(x => x.HasVariable("enable_payment_batch_count_limit_check"));
            // Если был установлен хотя бы для одного сервиса в пакете этот флаг, то проверка только по платежам с этим флагом
            // В противном случае, если проверка не запущена, проверка по все платежам.                        
            var enablePaymentBatchCountLimitCheck = setPaymentBatchCountLimitService != null ?
                setPaymentBatchCountLimitService.ValueForOrDefault<string>("enable_payment_batch_count_limit_check") == "1"
                : EnablePaymentBatchCountLimitCheck;

            // Counts same-category services. When the check is enabled, CashCard payments count
            // only if valid and other payments always count; when disabled, only non-CashCard
            // payments count. The && binds tighter than ||, giving (CashCard && IsValid) ||
            // !CashCard.
            var cnt = ClientServices.Count(x =>
            {
                // Если проверка запущена (для установленного сервиса, KioskProperty 142 = 1, изменения сервиса), то проверка по платежам с установленным флагом платежа enablePaymentBatchCountLimitCheck.
                return (enablePaymentBatchCountLimitCheck ? EnumHelper.HasFlag(x.PaymentSource, PaymentSource.CashCard) && x.IsValid || !EnumHelper.HasFlag(x.PaymentSource, PaymentSource.CashCard)
                : !EnumHelper.HasFlag(x.PaymentSource, PaymentSource.CashCard))
                  && x.CommonCategoryId == service.CommonCategoryId;
            });

            // Fails only when the service has a category, a limit is found and the total exceeds
            // FMPaymentsCount. With limit 3, two listed plus a new one gives 3 and passes, while
            // three plus a new one gives 4 and fails. A null FMPaymentsCount makes the comparison
            // false, so the check passes.
            if (service.CommonCategoryId != null && (commonCategoryLimit != null || CategoryLimits.TryGetValue(service.CommonCategoryId.Value, out commonCategoryLimit)) && cnt + serviceCnt > commonCategoryLimit.FMPaymentsCount)
            {
                // The category's enum name is added to the log text only when the id parses to
                // CommonServiceCategory.
                var catIsDefined = service.CommonCategoryId.ToString().TryParseEnum(out CommonServiceCategory category);
                var errorStr = $"Перевищено ліміт кількості платежів по категорії {service.CommonCategoryId}{(catIsDefined ? $" ({category})" : string.Empty)}.";
                Logger.Error(errorStr);
                // The log keeps the detailed text, while the client sees a translated message, or
                // this default text when no translation exists.
                message = _languageContext.TranslateWithDefault(Uids.CountCommonCategoryLimitExceeded, "Перевищено допустимий ліміт кількості платежів по категорії сервісу.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Проверка по максимально возможной сумме платежей по общей категории лимита
        /// </summary>
        /// <param name="message"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        public bool CheckAmountCommonCategoryLimit(out string message, IClientService service = null)
        {
            // Passes when the service has no category or no stored limit. A service counted inside
            // the category limit fails only when the available amount is negative; other services
            // fail when the available amount is below their PayMin, e.g. 50 available and PayMin
            // 100.
            message = string.Empty;

            service = service ?? CurrentItem;
            if (service.CommonCategoryId.HasValue && CategoryLimits.TryGetValue(service.CommonCategoryId.Value, out CommonCategoryLimit limit))
            {
                // для проверки комиссии
                if ((service.IncludedInCategoryLimit && limit.AvaliablePayMaxForCommonCatrgory < 0)
                    || (!service.IncludedInCategoryLimit && limit.AvaliablePayMaxForCommonCatrgory < service.PayMin))
                {
                    var catIsDefined = service.CommonCategoryId.ToString().TryParseEnum(out CommonServiceCategory category);
                    var errorStr = $"Доступна сума для внесення по категорії {service.CommonCategoryId}{(catIsDefined ? $" ({category})" : string.Empty)} "
                            + $"менша мінімальної по сервісу PayMaxCategory : {limit.AvaliablePayMaxForCommonCatrgory:N2}₴ PayMin: {service.PayMin:N2}₴.";
                    Logger.Error(errorStr);
                    message = _languageContext.TranslateWithDefault(Uids.AmountCommonCategoryLimitExceeded, "Перевищено допустимий ліміт суми платежів по категорії сервісу.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Для группового пакета, заменяет дочерние сервисы на родительский (AggregatedPaymentId)
        /// </summary>
        /// <param name="parentService"></param>
        public void ReplaceChildervicesWithParentService(IClientService parentService)
        {
            // Removes every service whose ParentService is the given one, then adds the parent
            // through AddVariable, so it gets the shared variables and becomes current. The
            // removal happens directly on the list, not through Run.OnUiThread.
            var service = parentService;
            ClientServices.RemoveWhere(x => x.ParentService == service);
            AddVariable(service);
        }

        /// <summary>
        /// Opens the verification start page only when verification is possible and the global
        /// variables request it; returns whether that page was opened.
        /// </summary>
        public bool CheckVerificationRequired()
        {
            if (CanBeVerified && GlobalVariables.HasVariable("verification_required"))
            {
                Logger.Info($"Необхідна верифікація, розпочинаємо верифікацію...");
                UIManager.LoadStartVerificationPage(null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raised after AddVariable or RemoveVariable have updated the list and the current index.
        /// </summary>
        public event EventHandler VariablesChanged;

        /// <summary>
        /// Raised by Clear after session data is reset.
        /// </summary>
        public event EventHandler ContextCleared;
        #endregion Fields

        #region Verification

        /// <summary>
        /// Верификация пройдена хотя бы для одного сервиса
        /// </summary>
        public bool VerificationPassed => ClientServices.ToArray().Any(s => s.VerificationPassed ?? false);

        /// <summary>
        /// Enumerates a ToArray snapshot, so list changes made during the scan do not break the
        /// enumeration.
        /// </summary>
        private bool AllowVerification => ClientServices.ToArray().Any(x => x.HasVariable("allowverification", "1"));

        /// <summary>
        /// Можно ли запускать верификацию
        /// </summary>
        public bool CanBeVerified
        {
            // Evaluated in order: an explicit server decision wins; any passed verification gives
            // false; any service allowing verification while none has a verified payment method
            // gives true; otherwise the allowverification variable decides. Any exception, such as
            // a null Service, gives false.
            get
            {
                try
                {
                    if (ServerAllowedVerification.HasValue)
                        return ServerAllowedVerification.Value;

                    if (VerificationPassed)
                        return false;

                    if (ClientServices.ToArray().Any(s => s.Service.Service.VerificationAllowed)
                        && ClientServices.ToArray().All(s => !s.Service.Service.IsPaymentMethodVerified))
                        return true;

                    return AllowVerification;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Set from outside; Clear resets it to null so the service-based rules apply again.
        /// </summary>
        public bool? ServerAllowedVerification { get; set; }

        /// <summary>
        /// Only logs that a banknote was credited through the card reader; no totals are changed.
        /// </summary>
        public void StackInCardReader(long payId, decimal denomination)
        {
            Logger.InfoFormat("Платіж №{0}: купюру {1} зараховано через картрідер", payId, denomination);
        }

        public string DenominationMessage
        {
            get
            {
                // The translated text is used as a format string, and the banknote list or the
                // error text fills its {0} slot.
                var message = _languageContext.Translate(2185); //внесено / дозволені купюри {0} /
                // If the acceptor reports no banknotes, the translated error text is shown instead
                // of an empty list.
                var banknotes = _billsManager.GetAcceptedBills();
                var str = string.Empty;
                if (banknotes != null && banknotes.Any())
                {
                    // Joined with "," here but with ", " in AllowedDenominationsOfBanknotes.
                    str = String.Join(",", banknotes.Select(x => x.ToString()).ToArray());
                }
                else
                {
                    str = _languageContext.Translate(2231); // помилка акцептора, всі купюри заборонено.
                }

                return string.Format(message, str);
            }
        }

        public string AllowedDenominationsOfBanknotes
        {
            get
            {
                // Returns the same banknote list as DenominationMessage without the surrounding
                // template.
                var banknotes = _billsManager.GetAcceptedBills();
                var str = string.Empty;
                if (banknotes != null && banknotes.Any())
                {
                    str = String.Join(", ", banknotes.Select(x => x.ToString()).ToArray());
                }
                else
                {
                    str = _languageContext.Translate(2231); // помилка акцептора, всі купюри заборонено.
                }

                return str;
            }
        }

        /// <summary>
        /// Cached per current service. Only the parameter value "1" disables the button: "1" gives
        /// true, while "0", "yes" or a missing value give false. CurrentItem must not be null on
        /// the first read.
        /// </summary>
        public bool IsCalculatorButtonDisabled
        {
            get
            {
                if (_isCalculatorButtonDisabled != null)
                    return (bool)_isCalculatorButtonDisabled;

                var par = ServiceParametersProvider.GetValue<string>(CurrentItem.ServiceId, "IsCalculatorButtonDisabled");
                if (string.IsNullOrEmpty(par))
                {
                    _isCalculatorButtonDisabled = false;
                }
                else
                {
                    int num;
                    _isCalculatorButtonDisabled = int.TryParse(par, out num) && num == 1;
                }
                return (bool)_isCalculatorButtonDisabled;
            }
        }

        public bool NeedPhoneConfirmation
        {
            get
            {
                // Applies only when the current service requires phone confirmation and the pay
                // method is the information terminal type.
                if (CurrentItem.Service.Service.NeedPhoneConfirmation &&
                    ClientServiceContext.PayMethod.PayMethodType() == PaymentMethodTypes.InformationTerminal.GetId())
                {
                    // Confirmation is still needed only if no service in the package has
                    // client_confirmed equal to "1".
                    return ClientServices.All(x => x.Variables.ValueFor<string>("client_confirmed") != "1");
                }
                return false;
            }
        }

        /// <summary>
        /// Falls back to 0 when the current service has no client_cns_id.
        /// </summary>
        public long? ClientCnsId => CurrentItem.Variables.ValueOrDefault("client_cns_id", (long)0);

        /// <summary>
        /// Static and shared by all instances under the "ClientServiceManager" logger name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger("ClientServiceManager");
        private IServiceDictionary _serviceDictionary;

        #endregion

        /// <summary>
        /// Lazily resolved dictionary used for additional and mobile service lookups.
        /// </summary>
        protected IServiceDictionary ServiceDictionary => _serviceDictionary ?? (_serviceDictionary = DependencyManager.Resolve<IServiceDictionary>());
    }
}
