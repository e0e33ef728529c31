using Interfaces.ClientService.Data;
using Interfaces.DataStructures;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Verification;
using System;
using System.Collections.Generic;

namespace Interfaces.ClientService
{
    public interface IClientServiceContext : IReseolveAfterInstall
    {
        #region Variables

        /// <summary>
        /// Возвращает скомпонованный тип процессингового интерфейса для получения переменных текущей услуги
        /// </summary>
        IServiceVariableProxy AllVariables { get; }

        /// <summary>
        /// Возвращает переменные пользователя
        /// </summary>
        IServiceVariableProxy UserVariables { get; }

        #endregion

        #region OverrideUid

        /// <summary>
        /// Возвращает привязываемое хранилище для переопределяемых идесификаторов UID
        /// </summary>
        IBindableStorage OverrideUids { get; }

        #endregion

        #region OtherContexts

        /// <summary>
        /// Возвращает менеджер вводимых клиентом услуг
        /// </summary>
        IClientServiceManager ClientServiceManager { get; }

        /// <summary>
        /// Возвращает провайдер параметров для текущей услуги
        /// </summary>
        IServiceParametersProvider ServiceParametersProvider { get; }

        #endregion

        #region Properties

        /// <summary>
        /// Идентификатор текущей услуги
        /// </summary>
        int CurrentServiceID { get; }

        /// <summary>
        /// Идентификатор последней услуги
        /// </summary>
        int LatestServiceID { get; }

        /// <summary>
        /// Возвращает контекст операций НЦП, выполняемых в терминале. 
        /// Может содержать NULL, тогда операция считается не связанной с таковой
        /// </summary>
        INCPContext NCPContext { get; }

        /// <summary>
        /// Способ проивзодимой оплаты
        /// </summary>
        int PayMethod { get; set; }

        void EnsureCorrectPaymentMethod();
        

        /// <summary>
        /// Статус оплаты текущей услуги
        /// </summary>
        ServiceStatus CurrentServiceStatus { get; }

        /// <summary>
        /// Указывает, что операция выполняется для платежа разбитого на сервисы
        /// </summary>
        bool IsMultiService { get; set; }

        /// <summary>
        /// Указывает, что операция выполняется для пакетного платежа
        /// </summary>
        bool IsBatchContext { get; set; }

        /// <summary>
        /// Указывает, что контекст добавления шаблона, а не оплаты
        /// </summary>
        bool IsAddTemplate { get; set; }

        /// <summary>
        /// Указывает, что оплата была установлена на паузу из меню партнера во время обработки транзакции в платежном потоке
        /// </summary>
        bool IsPaymentPaused { get; }

        /// <summary>
        /// Указывает, что продукт берественный
        /// </summary>
        bool IsValidationForChangeService { get; }

        /// <summary>
        /// Указывает, что в поток бесперебойников добавлен продукт берественный
        /// </summary>
        bool ContainsChangeService { get; }

        bool IsClientConfirmed { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Метод преобразования клиентсого сервиса
        /// </summary>
        void ChangeUpService(int serviceID);

        /// <summary>
        /// Метод загрузки услуги
        /// </summary>
        /// <param name="info">услуга для загрузки</param>
        /// <param name="showTimer">иметь возможность включать таймер</param>
        /// <param name="isBackProcess">переход назад?</param>
        /// <param name="reloadPage">необходимо перезагрузить страницу?</param>
        /// <param name="needCloseDialogWindow">необходимо закрыть диалоговое окно?</param>
        /// <returns>Значение true, если страница была загружена; в противном случае - значение false</returns>
        bool LoadService(ServiceInfo info, bool showTimer = true, bool isBackProcess = false, bool reloadPage = false, bool needCloseDialogWindow = true);

        /// <summary>
        /// Метод загрузки услуги без назначения пользовательских переменных
        /// </summary>
        /// <param name="info">услуга для загрузки</param>
        void LoadServiceOnly(ServiceInfo info);

        /// <summary>
        /// Unlike the ServiceInfo overload, this one returns no result and clears the service
        /// context unless clearServiceContext is false.
        /// </summary>
        void LoadService(int serviceID, bool clearServiceContext = true, bool showTimer = true, bool isBackProcess = false);

        void LoadChoosePaymentMethodPage(bool showTimer = true, bool isBackProcess = false);

        /// <summary>
        /// Метод определения статуса оплаты
        /// </summary>
        ServiceStatus GetServiceStatus(ServiceInfo serviceInfo);

        /// <summary>
        /// Добавить обязательную услугу в список выбора пользователя
        /// </summary>
        void AddChangeService(IClientService service, bool needOnlineValidation = true);

        void InvalidateLastService();

        string GetValidationPage();
        /// <summary>
        /// isBackProcess is nullable, so a caller must handle null as well as true and false.
        /// </summary>
        string GetValidationPage(IClientService service, out bool? isBackProcess);
        string GetPreviousPage(IClientService service);

        /// <summary>
        /// Попытка загрузки услуги по Uid
        /// </summary>
        bool LoadServiceByIdentity(string identity, bool showTimer = true);

        bool RemoveInvalidServices();
        /// <summary>
        /// Удаляет услуги, подходящие под условие predicate
        /// </summary>
        /// <param name="predicate">предикат</param>
        /// <returns>true - услуги удалены</returns>
        bool RemoveServicesWhere(Func<IClientService, bool> predicate);
        void Clear(bool inUiThread = true);
        void ClearContext(bool inUiThread = true);
        void ClearLastServiceValidation();
        void ClearLastServiceVariables();

        int[] AvailablePaymentMethods { get; }

        /// <summary>
        /// Метод загрузки услуги по номеру карты
        /// </summary>
        /// <param name="bin">BIN карты</param>
        /// <param name="showTimer">флаг необходимости в таймере</param>
        /// <returns>удалось ли загрузить услугу</returns>
        bool LoadServiceByCardBIN(string bin, bool showTimer = true);

        /// <summary>
        /// Метод загрузки услуги по номеру карты
        /// </summary>
        /// <param name="pan">номер карты</param>
        /// <param name="isDefaultFallback">не был загружен bin пользователя</param>
        /// <returns>удалось ли загрузить услугу</returns>
        bool LoadServiceByCardNumberBIN(string pan, out bool isDefaultFallback, bool showTimer = true);

        /// <summary>
        /// Counterpart of ContinuePayment; IsPaymentPaused has no setter here.
        /// </summary>
        void PausePayment();

        void ContinuePayment();

        void ClearNcpContext();

        /// <summary>
        /// Gives the variables of any given service, while AllVariables and UserVariables cover the
        /// current one.
        /// </summary>
        IServiceVariableProxy this[IClientService clientService] { get; }

        VerificationInfo VerificationInfo { get; }

        Dictionary<string, string> VarsForAnalytics { get; }
        string VarsForAnalyticsStr { get; }
        IBindableStorage OverrideUiText { get; }
        #endregion

        int PayMethodType { get; }
        int WithoutPayMethod { get; }
        long LatestPayId { get; }

        ClientCnsButtons ClientCnsButtons { get; set; }
        void SaveVerification(long verificationId, ICollection<VerificationMethod> verificationMethods);
        void UpdateOverrideUids(Dictionary<string, string> uids);
        void CheckServicesForClientConfirmation();
        void LoadFinTelVerificationPage();
        void UpdateVarsForAnalytics();
        void ClearVarsForAnalytics();
        /// <summary>
        /// UpdateOverrideUiText() with no argument binds to this overload. A bare null literal
        /// matches both overloads and will not compile, so cast it to the intended type.
        /// </summary>
        void UpdateOverrideUiText(IClientService service = null);
        void UpdateOverrideUiText(Dictionary<string, string> uids);
    }
}
