using System;
using System.Collections.Generic;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.CashValidator.Objects;
using Garvifen.BusinessObjects;

namespace Interfaces.CashValidator
{
    /// <summary>
    /// Интерфейс средства приема и выдачи наличных
    /// </summary>
    public interface ICashValidator : IBaseCashValidator
    {
        #region Events

        /// <summary>
        /// включения
        /// </summary>
        event EventHandler<PowerUpEventArgs> PowerUp;

        /// <summary>
        /// инициализации
        /// </summary>
        event EventHandler Initializing;

        /// <summary>
        /// ожидания
        /// </summary>
        event EventHandler Idling;

        /// <summary>
        /// ожидания выполнения принятия купюры (на работе устройства эту информацию детектировать невозможно)
        /// </summary>
        event EventHandler AcceptingBill;

        /// <summary>
        /// заталкивания в кассету
        /// </summary>
        event EventHandler StackingBill;

        /// <summary>
        /// возврата
        /// </summary>
        event EventHandler ReturningBill;

        /// <summary>
        /// удержания
        /// </summary>
        event EventHandler HoldingBill; 

        /// <summary>
        /// блокировки
        /// </summary>
        event EventHandler Disabled;

        /// <summary>
        /// обработки
        /// </summary>
        event EventHandler<BusyEventArgs> Busy;

        /// <summary>
        /// отвержения купюры
        /// </summary>
        event EventHandler<RejectingBillEventArgs> RejectingBill;

        /// <summary>
        /// кассета заполнена
        /// </summary>
        event EventHandler CassetteFull;

        /// <summary>
        /// кассета отсутствует
        /// </summary>
        event EventHandler CassetteRemoved;

        /// <summary>
        /// застревания купюры в стекере модуля
        /// </summary>
        event EventHandler<BillJammedEventArgs> BillJammed;

        /// <summary>
        /// попытки мошенничества
        /// </summary>
        event EventHandler Cheated;

        /// <summary>
        /// паузы
        /// </summary>
        event EventHandler Pause;

        /// <summary>
        /// ошибки
        /// </summary>
        event EventHandler<FailureEventArgs> Failure;

        /// <summary>
        /// принятия купюры в escrow (только для conditional-stack ITL и бумажных JCM) 
        /// </summary>
        event EventHandler<EscrowBillEventArgs> EscrowBill;

        /// <summary>
        /// завершения заталкивания купюры в кассету или рецеркулятор
        /// </summary>
        event EventHandler<BillStackedEventArgs> BillStacked;

        /// <summary>
        /// возврата купюры пользователю
        /// </summary>
        event EventHandler BillReturned;

        /// <summary>
        /// ошибки валидатора
        /// </summary>
        event EventHandler<ValidatorErrorEventArgs> ValidatorError;

        #region Payout

        /// <summary>
        /// выдачи купюры
        /// </summary>
        event EventHandler<DispensingBillEventArgs> BillDispensed;

        /// <summary>
        /// выдачи купюры в процессе
        /// </summary>
        event EventHandler<DispensingBillEventArgs> BillDispensing;

        /// <summary>
        /// обработки выдачи купюры-реверса
        /// </summary>
        event EventHandler<DispensingBillEventArgs> Floated;

        /// <summary>
        /// обработки выдачи купюры
        /// </summary>
        event EventHandler<DispensingBillEventArgs> Floating;

        /// <summary>
        /// очистка кассеты
        /// </summary>
        event EventHandler Emptying;

        /// <summary>
        /// очистки выполнена
        /// </summary>
        event EventHandler Emptied;

        /// <summary>
        /// очистка кассет
        /// </summary>
        event EventHandler<DispensingBillEventArgs> SmartEmptying;

        /// <summary>
        /// очистки кассет выполнена
        /// </summary>
        event EventHandler<DispensingBillEventArgs> SmartEmptied;

        #endregion
        
        /// <summary>
        /// не выполнена выдача (до)загрузки рецеркулятора
        /// </summary>
        event EventHandler<IncompleteEventArgs> IncompleteFloat;

        /// <summary>
        /// не выполнена выдача (при работе с валидатором)
        /// </summary>
        event EventHandler<IncompleteEventArgs> IncompletePayout;

        /// <summary>
        /// купюра удержана в чековой секции
        /// </summary>
        event EventHandler<NoteHeldInBezelEventArgs> NoteHeldInBezel;

        /// <summary>
        /// купюра успешно сохранена во избежание фальши
        /// </summary>
        event EventHandler NoteStored;

        /// <summary>
        /// попытка удаление бумаги или монет, заблокированных транспортом устройства
        /// </summary>
        event EventHandler JamRecovery;

        /// <summary>
        /// не выполнена выдача (валидатор не подтвердил реверс купюры)
        /// </summary>
        event EventHandler<ErrorDuringPayoutEventArgs> ErrorDuringPayout;

        /// <summary>
        /// valid note is discovered when device is reset. valid note is placed into store
        /// </summary>
        event EventHandler<DispensingBillEventArgs> NoteIntoStoreAtReset;

        /// <summary>
        /// valid note is discovered when device is reset. valid note is placed into stacker
        /// </summary>
        event EventHandler<DispensingBillEventArgs> NoteIntoStackerAtReset;

        /// <summary>
        /// valid note is discovered when device is reset. valid note is returned to the customer
        /// </summary>
        event EventHandler<DispensingBillEventArgs> NoteDispensedAtReset;

        /// <summary>
        /// банкнота существует в валидаторе и выбирается оператором
        /// </summary>
        event EventHandler<BillTransferedToStackerEventArgs> BillTransferedToStacker;

        /// <summary>
        /// сброса устройства
        /// </summary>
        event EventHandler OnResetedEvent;

        /// <summary>
        /// застревания купюры в кассете
        /// </summary>
        event EventHandler<DispensingBillEventArgs> HopperJammed;

        /// <summary>
        /// остановки выдачи
        /// </summary>
        event EventHandler<DispensingBillEventArgs> PayoutHalted;

        /// <summary>
        /// блокировки валидатора
        /// </summary>
        event EventHandler<VlaidatorBlockedEventArgs> VlaidatorBlocked;

        #endregion

        /// <summary>
        /// Gets the part number.
        /// </summary>
        /// <value>
        /// The part number.
        /// </value>
        string PartNumber { get; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        string SerialNumber { get; }

        string ExtraParams { get; }

        /// <summary>
        /// Gets the asset number.
        /// </summary>
        /// <value>
        /// The asset number.
        /// </value>
        Byte[] AssetNumber { get; }

        /// <summary>
        /// Текущее состояние устройства
        /// </summary>
        ValidatorState CurrentState { get; }

        /// <summary>
        /// Maximum index acceptable to bill table 
        /// </summary>
        int MaxBillIndex { get; }

        /// <summary>
        /// Установлен ли порт (протокол SSP)
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// имеется у устройства выдача валют
        /// </summary>
        bool IsPayout { get; }
        
        /// <summary>
        /// каналов у устройства выдачи
        /// </summary>
        int PayoutChannels { get; }

        /// <summary>
        /// тип уподющего устройства
        /// </summary>
        Validators ValidatorType { get; }

        /// <summary>
        /// порт подключения
        /// </summary>
        string PortName { get; set; }

        /// <summary>
        /// В каком состоянии держим купюру (бумага / монета)
        /// </summary>
        bool InHoldingState { get; }

        /// <summary>
        /// Текущее состояние модуля хранения банкнот (NV_BNF)
        /// </summary>
        ValidatorBNFState BNFState { get; }

        /// <summary>
        /// есть у секретаря этот модуль
        /// </summary>
        bool HasBNF { get; }

        bool IsBlocked { get; }

        ValidatorState? BlockedState { get; set; }

        string DispalayInfo { get; }

        #region OnEvents

        /// <summary>
        /// Each method in this region is named after an event above and takes that event's argument
        /// type, or none for plain EventHandler events. They are public on the interface, so any
        /// holder of ICashValidator can raise them, not only the implementation.
        /// </summary>
        void OnPowerUp(PowerUpEventArgs e);

        void OnInitializing();

        void OnIdling();

        void OnAcceptingBill();

        void OnStackingBill();

        void OnReturningBill();

        void OnHoldingBill();

        void OnDisabled();

        void OnBusy(BusyEventArgs e);

        void OnRejectingBill(RejectingBillEventArgs e);

        void OnCassetteFull();

        void OnCassetteRemoved();

        void OnBillJammed(BillJammedEventArgs e);

        void OnCheated();

        void OnPause();

        void OnFailure(FailureEventArgs e);

        /// <summary>
        /// Per the note on EscrowBill, only conditional-stack ITL and paper JCM devices report
        /// escrow, so code waiting on this must not count on it for other types.
        /// </summary>
        void OnEscrowBill(EscrowBillEventArgs e);

        void OnBillStacked(BillStackedEventArgs e);

        void OnBillReturned();

        void OnValidatorError(ValidatorErrorEventArgs e);

        /// <summary>
        /// BillDispensing marks a payout still in progress and BillDispensed a finished one;
        /// subscribers rely on that order.
        /// </summary>
        void OnBillDispensed(DispensingBillEventArgs e);

        void OnBillDispensing(DispensingBillEventArgs e);

        /// <summary>
        /// Floating is the in-progress step and Floated the finished one, mirroring the Floating
        /// and Floated states.
        /// </summary>
        void OnFloating(DispensingBillEventArgs e);

        void OnFloated(DispensingBillEventArgs e);

        /// <summary>
        /// Emptying precedes Emptied, as SmartEmptying precedes SmartEmptied below.
        /// </summary>
        void OnEmptying();

        void OnEmptied();

        void OnSmartEmptying(DispensingBillEventArgs e);

        void OnSmartEmptied(DispensingBillEventArgs e);

        void OnHopperJammed(DispensingBillEventArgs e);

        void OnIncompleteFloat(IncompleteEventArgs e);

        void OnIncompletePayout(IncompleteEventArgs e);

        void OnNoteHeldInBezel(NoteHeldInBezelEventArgs e);

        void OnNoteStored();

        void OnJamRecovery();

        void OnErrorDuringPayout(ErrorDuringPayoutEventArgs e);

        /// <summary>
        /// These three report the three places a valid note found at reset can go: the store, the
        /// stacker or back to the customer.
        /// </summary>
        void OnNoteIntoStoreAtReset(DispensingBillEventArgs e);

        void OnNoteIntoStackerAtReset(DispensingBillEventArgs e);

        void OnNoteDispensedAtReset(DispensingBillEventArgs e);

        #endregion

        #region OnEvents Callback

        /// <summary>
        /// Every callback takes a single Object, so its signature fits WaitCallback and
        /// TimerCallback; arg has to be cast back to the expected type inside.
        /// </summary>
        void OnBillDispensedCallback(Object arg);
        void OnFloatingCallback(Object arg);

        void OnFloatedCallback(Object arg);

        void OnHopperJammedCallback(Object arg);

        void OnIncompleteFloatCallback(Object arg);

        void OnIncompletePatoutCallback(Object arg);

        void OnNoteHeldInBezelCallback(Object arg);

        void OnNoteStoredCallback(Object arg);

        void OnPowerUpCallback(Object arg);

        void OnInitializingCallback(Object arg);

        void OnIdlingCallback(Object arg);

        void OnAcceptingBillCallback(Object arg);

        void OnStackingBillCallback(Object arg);

        void OnReturningBillCallback(Object arg);

        void OnHoldingBillCallback(Object arg);

        void OnDisabledCallback(Object arg);

        void OnBusyCallback(Object arg);

        void OnRejectingBillCallback(Object arg);

        void OnCassetteFullCallback(Object arg);

        void OnCassetteRemovedCallback(Object arg);

        void OnBillJammedCallback(Object arg);

        void OnCheatedCallback(Object arg);

        void OnPauseCallback(Object arg);

        void OnFailureCallback(Object arg);

        void OnEscrowBillCallback(Object arg);

        void OnBillStackedCallback(Object arg);

        void OnBillReturnedCallback(Object arg);

        void OnValidatorErrorCallback(Object arg);

        void OnNoteDispensedAtResetCallback(Object arg);

        void OnNoteIntoStackerAtResetCallback(Object arg);

        void OnNoteIntoStoreAtResetCallback(Object arg);

        void OnErrorDuringPayoutCallback(Object arg);

        void OnJamRecoveryCallback(Object arg);

        void OnEmptyingCallback(Object arg);

        void OnEmptiedCallback(Object arg);

        void OnSmartEmptiedCallback(Object arg);

        void OnBillDispensingCallback(Object arg);
        #endregion

        #region Commands

        /// <summary>
        /// Open communication port
        /// </summary>
        void Open();

        /// <summary>
        /// гасит питание валидатора и закрывает порт
        /// </summary>
        void Close();

        /// <summary>
        /// perform a soft reset of the device
        /// </summary>
        void Reset();

        /// <summary>
        /// запрет приема всех банкнот, т.е. бумажных купюр и монет одновременно
        /// </summary>
        void Disable();

        /// <summary>
        /// разрешения для банкнот и монет
        /// </summary>
        void Enable(Boolean bEscrow);

        /// <summary>
        /// выбор банкноты в escrow
        /// </summary>
        void HoldBill();

        /// <summary>
        /// существует ли банкнота под соответсвующим индексом
        /// </summary>
        Boolean IsBillSupported(int index);

        /// <summary>
        /// Returns bill info for specified index
        /// </summary>
        BillInfo GetBillInfo(int index);

        /// <summary>
        /// Возвращает информацию о банкноте
        /// </summary>
        BillInfo GetBillInfo(UInt64 ulDenom, ValidatorCurrency validatorCurrency);

        /// <summary>
        /// Возвращает расшифровку причины отвержения купюры
        /// </summary>
        String GetRejectCodeDescr(ValidatorRejectCode code);

        /// <summary>
        /// Возвращает расшифровку причины ошибки
        /// </summary>
        String GetFailureCodeDescr(ValidatorFailureCode code);

        /// <summary>
        /// Возвращает индекс банкноты
        /// </summary>
        int GetBillIndex(UInt64 ulDenom, ValidatorCurrency validatorCurrency);

        /// <summary>
        /// вернуть код валюты
        /// </summary>
        ValidatorCurrency GetCurrency(char[] countryCode);

        /// <summary>
        /// опрос валидатора
        /// </summary>
        void Poll(ref ValidatorState validatorState, ref byte data);
        /// <summary>
        /// This overload returns data as object instead of byte and can report several responses
        /// from one poll in states. All three are ref, so the caller's variables, the list
        /// included, may be overwritten.
        /// </summary>
        void Poll(ref ValidatorState validatorState, ref object data, ref List<PollResponse> states);

        /// <summary>
        /// Определение наличия устройства
        /// </summary>
        void Detect();

        /// <summary>
        /// Идентификация устройства
        /// </summary>
        Boolean Identify();

        /// <summary>
        /// Initializes bill table
        /// </summary>
        void InitializeBillTable();

        /// <summary>
        /// Updates bill table
        /// </summary>
        void UpdateBillTable();

        /// <summary>
        /// получить текущую версию базы номинала принимаемых банкнот
        /// </summary>
        String GetDatasetVersion();

        #region Payout

        /// <summary>
        /// Включение выдачи банкнот
        /// </summary>
        Boolean EnablePayout();

        /// <summary>
        /// Отключение выдачи банкнот
        /// </summary>
        Boolean DisablePayout();

        /// <summary>
        /// dispaly on
        /// </summary>
        void DisplayOn();

        /// <summary>
        /// display off
        /// </summary>
        void DisplayOff();

        /// <summary>
        /// configure the color of LED's in the bezel
        /// </summary>
        void ConfigureBezel(byte red, byte green, byte blue, Boolean set = false);

        /// <summary>
        /// возвращает кол-во банкнот заданного номинала и валюты в кассете
        /// </summary>
        int GetNoteAmount(int denom, ValidatorCurrency currency = ValidatorCurrency.UAH);
        
        /// <summary>
        /// устанавливает информацию для распределения с каким типом (принятие, выдача и [принятие, выдача]) будет работас этим номиналом
        /// </summary>
        void SetRouting(int denom, Boolean set, ValidatorCurrency currency = ValidatorCurrency.UAH);
        
        /// <summary>
        /// проверяет с каким типом (принятие, выдача и [принятие, выдача]) будет работас этим номиналом
        /// </summary>
        bool GetRouting(int denom, ValidatorCurrency currency = ValidatorCurrency.UAH);
        
        /// <summary>
        /// payout amount with validator 
        /// </summary>
        /// <param name="sum">summ to pay</param>
        /// <param name="errorCode"> description of error</param>
        /// <param name="isRealPay">real payout = true, test = false</param>
        /// <param name="currency">currecny payout</param>
        /// <returns>result of payout sum</returns>
        bool PayoutAmount(int sum, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH);

        /// <summary>
        /// payout with validator
        /// </summary>
        /// <param name="denominations">denominations: key -> denomination, value -> count of bills</param>
        /// <param name="errorCode"> description of error</param>
        /// <param name="isRealPay">real payout = true, test = false</param>
        /// <param name="currency">currecny payout</param>
        /// <returns>result of payout sum</returns>
        bool PayoutByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH);
        
        /// <summary>
        /// Рассчитать сумму для файл валидатора, посмотреть сколько хватит купюр и выдать
        /// </summary>
        /// <param name="sum">сумма для выдачи</param>
        /// <param name="minPayout">минимальный номинал для выдачи</param>
        /// <param name="errorCode">код ошибки</param>
        /// <param name="isRealPay">реальная выополнить выдачу или просто расчитать сколько хватит купюр</param>
        /// <param name="currency">код валюты выдачи. !! на данный момент используем только гривну и на уппорах только гривна. а вот при выдаче возмещения можем в долларах указани выдать</param>
        /// <returns></returns>
        bool FloatAmount(int sum, int minPayout, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH);

        /// <summary>
        /// Takes the same denomination-to-count map as PayoutByDenomination: {100: 2, 50: 1} asks
        /// for two 100s and one 50, 250 in all. isRealPay again defaults to false and currency to
        /// UAH.
        /// </summary>
        bool FloatByDenomination(Dictionary<int, int> denominations, out PayoutAmountErrorCode errorCode, bool isRealPay = false, ValidatorCurrency currency = ValidatorCurrency.UAH);

        /// <summary>
        /// Показывает сколько банкнот какого номинала внутри секретаря
        /// </summary>
        /// <returns>номинал -> количество купюр</returns>
        Dictionary<int, int> GetAllLevelsNote();

        /// <summary>
        /// Послать команду на очистку кассеты купюроприемника, при этом закрыв кассету.
        /// (Все купюры загружаются вновь в кассету и проверяются.)
        /// Для физического эмптирования нужно вытащить кассету.
        /// </summary>
        /// <returns>удачно ли загружается команда на валидатор</returns>
        bool EmptyAll();

        /// <summary>
        /// Shares its name with the SmartEmptying and SmartEmptied events and states above.
        /// </summary>
        bool SmartEmpty();

        bool HaltPayout();

        List<BillsInfo> CashboxPayoutOperationData();
        bool ReInitialization();

        #endregion

        void OnBillTransferedToStackerCllback(Object arg); 

        void OnVlaidatorBlockedCallback(Object arg);
        void OnVlaidatorBlocked();
        /// <summary>
        /// Метод загружает родные баночки валидатора в инит поинт
        /// </summary>
        /// <returns></returns>
        bool UnlockValidator();

        #endregion
    }
}
