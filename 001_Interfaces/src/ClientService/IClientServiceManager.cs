using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Garvifen.BusinessObjects.Ad;

namespace Interfaces.ClientService
{
    public interface IClientServiceManager : IReseolveAfterInstall
    {
        /// <summary>
        /// Being a BindingList, adding or removing items raises ListChanged, which WPF bindings
        /// listen to.
        /// </summary>
        BindingList<IClientService> ClientServices { get; }

        /// <summary>
        /// Two indexers share the name: an int argument picks this[int idx] below, so look up a pay
        /// id with a long (e.g. 42L) or an int variable is taken as a position.
        /// </summary>
        IClientService this[long payId] { get; }

        int CurrentIndex { get; set; }

        IClientService ClientServiceByServiceInfo(ServiceInfo info);

        IClientService CurrentItem { get; set; }
        IClientService LastItem { get; set; }

        int LastItemIndex { get; }
        IClientService PreviousItem { get; }
        int PreviousItemIndex { get; }

        // денег трубуемое и полученное
        bool AllMoneyReceived { get; }

        // оплата доставки среди услуги
        bool HasPaymentForDelivery { get; }

        // сколько денег (с комиссией всех) нужно ввести
        decimal RequiredCash { get; }

        // сколько денег пользователь уже внес (с комиссией всех)
        decimal PaidCash { get; }

        // сколько денег (с комиссией всех) вводил пользователь, в том числе для переплат обязательных услуг.
        decimal MaxPossibleCash { get; }

        /// <summary>
        /// Общая сумма для всех услуг сверхлимит
        /// </summary>
        decimal TotalPayMax { get; }

        IEnumerable<IClientService> AdditionalServices { get; }

        /// <summary>
        /// needAddAmount is nullable and defaults to null, so a call without it passes no amount.
        /// </summary>
        IClientService AdditionalMobileService(decimal? needAddAmount = null);

        /// <summary>
        /// Признак, что в системе не запущена ни одна услуга для которой пользователь может задать сумму
        /// </summary>
        bool IsDefaultState { get; }

        /// <summary>
        /// Содержит информацию об измененных услугах
        /// </summary>
        bool ContainsChewedService { get; }

        /// <summary>
        /// Общая сумма для услуг с общими лимитами
        /// </summary>
        decimal GroupedTotalPayMax { get; }

        /// <summary>
        /// Возможная сумма для услуг с общими лимитами
        /// </summary>
        decimal GroupedPossiblePayMax { get; }

        /// <summary>
        /// Общая сумма (без комиссии (оплаты сервиса) для ввода) для услуг с общими уровнями
        /// </summary>
        decimal GroupedTotalPayMaxWithoutComission { get; }

        bool IsVerified { get; }
        bool CanBeVerified { get; }

        AdData LastAd { get; set; }
        DateTime AdTime { get; set; }
        bool InWaitValidation { get; }


        void ClearDelivery(IClientService service = null);

        void WaitValidationAd();

        /// <summary>
        /// Position-based indexer, and settable, unlike the pay-id one above.
        /// </summary>
        IClientService this[int idx] { get; set; }

        long LastReceiptPayId { get; set; }
        string LastEnteredPhone { get; set; }
        bool SkipCardBinsCheck { get; set; }

        /// <summary>
        /// Метод добавления пользовательской переменной
        /// </summary>
        void AddVariable(IClientService mVar);
        bool ContainsVariable(IClientService service);

        IClientService CreateVariable(ServiceInfo service);
        IClientService UpdateVariable(IClientService servVariable, ServiceInfo service);

        /// <summary>
        /// Метод добавления пользовательской услуги
        /// </summary>
        void AddService(ServiceInfo service);

        /// <summary>
        /// Метод удаления переменной из списка
        /// </summary>
        void RemoveVariable(IClientService mVar);

        /// <summary>
        /// Метод очистки всех выбранных пользователем услуг
        /// </summary>
        void Clear();

        /// <summary>
        /// Загружает измененные услуги
        /// </summary>
        void AddChewedService();

        /// <summary>
        /// Обновлет текущую услугу
        /// </summary>
        void NotifyCurrentServiceChanged();

        /// <summary>
        /// Запонкяет клиентское подтверждение согласно переменных
        /// </summary>
        void FillClientConfirmation();

        /// <summary>
        /// Запонкяет клиентское подтверждение согласно переменных
        /// </summary>
        void FillClientConfirmation(IClientService clientService);

        void SetUseMaxNonIdentifiedSumToAllServices(bool value);

        /// <summary>
        /// Заменяет дочерние услуги родительской услугой
        /// </summary>
        void ReplaceChildervicesWithParentService(IClientService parentService);

        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// событие на изменение переменных менеджера
        /// </summary>
        event System.EventHandler VariablesChanged;

        event System.EventHandler ContextCleared;

        string DenominationMessage { get; }

        string AllowedDenominationsOfBanknotes { get; }

        decimal TotalPaySum { get; }

        decimal TotalCommission { get; }

        decimal TotalPaySumWithCommission { get; }

        decimal GroupedTotalCommSum { get; }

        decimal GroupedTotalPaySum { get; }

        decimal GroupedTotalPaySumWithCommission { get; }

        decimal GroupedTotalPaySumWithoutCommission { get; }

        decimal GroupedPayMin { get; }

        decimal GroupedPayMax { get; }

        bool IsPaymentMethodVerified { get; }

        bool IsCalculatorButtonDisabled { get; }

        bool NeedPhoneConfirmation { get; }

        /// <summary>
        /// Код записи для 1Click
        /// </summary>
        long? ClientCnsId { get; }


        IList<Variable> GlobalVariables { get; }

        /// <summary>
        /// Лимиты на общие категории услуг, ключ - CategoryId
        /// </summary>
        Dictionary<int, CommonCategoryLimit> CategoryLimits { get; }

        /// <summary>
        /// Поле, обозначающее наличие лимитов, требующих и не требующих верификацию.
        /// Усваивается значением из ответа 'CalculationSumResult' от сервера в IClientServiceManager(как сигнал о возможности ускорения верификации)
        /// 
        /// null: Ошибка сети, или ошибка сервера.
        /// true: сервер видит лимиты оператора терминала, и они требуют верификаци
        /// false: сервер видит лимиты оператора терминала, но они не требуют верификации
        /// </summary>
        bool? ServerAllowedVerification { get; set; }

        /// <summary>
        /// Reports a bill stacked for the payment of a card-reader (country) service.
        /// </summary>
        void StackInCardReader(long payId, decimal denomination);

        /// <summary>
        /// Метод добавления и обновления лимита 
        /// </summary>
        void UpsertCategoryLimit(CommonCategoryLimit limit, IClientService service = null);

        /// <summary>
        /// Проверка превышения ограничения лимита по общим категориям на количество
        /// оплат в течении суток для выполняемых операций (OPERID оператора терминала)
        /// </summary>
        /// <returns>
        /// true – не превышен лимит или общий лимит отсутствует
        /// false – лимит превышен
        /// </returns>
        bool CheckCountCommonCategoryLimit(out string message, CommonCategoryLimit commonCategoryLimit = null, IClientService service = null);

        /// <summary>
        /// Проверка превышения ограничения лимита по общим категориям на сумму
        /// наличных/безналичных оплат в течении суток для выполняемых операций (OPERID оператора терминала)
        /// Если хоть одна из услуг нарушит лимит то выдаем ошибку и не позволяем оплатить
        /// </summary>
        /// <returns>
        /// true – не превышен лимит или общий лимит отсутствует
        /// false – лимит превышен
        /// </returns>
        bool CheckAmountCommonCategoryLimit(out string message, IClientService service = null);

        /// <summary>
        /// Проверка того, что хотя бы для одной из категорий в текущем списке услуг требуется верификация
        /// </summary>
        /// <returns></returns>
        bool CheckVerificationRequired();

        void FillClientFullname();
    }
}
