namespace Interfaces.CashValidator.Enums
{
    /// <summary>
    /// состояния валидатора
    /// </summary>
    public enum ValidatorState
    {
        /// <summary>
        /// Value 0, the default. States fall in three bands: 0x10 to 0x1C, 0x41 to 0x47 and 0x80 to
        /// 0x99.
        /// </summary>
        Undefined = 0x00,
        PowerUp = 0x10,
        PowerUpWithBillInValidator = 0x11,
        PowerUpWithBillInStacker = 0x12,
        Initialize = 0x13,
        Idling = 0x14,
        Accepting = 0x15,
        /// <summary>
        /// 0x16 is unused; Stacking follows Accepting at 0x17.
        /// </summary>
        Stacking = 0x17,
        Returning = 0x18,
        Disabled = 0x19,
        Holding = 0x1A,
        
        /// <summary>
        /// обработка валидатором
        /// </summary>
        Busy = 0x1B,
        Rejecting = 0x1C,
        CassetteFull = 0x41,
        CassetteRemoved = 0x42,
        ValidatorJammed = 0x43,
        BillJammed = 0x44,
        Cheated = 0x45,
        Pause = 0x46,
        Failure = 0x47,
        /// <summary>
        /// From Escrow on, the values run without gaps up to BillTransferedToStacker at 0x99.
        /// </summary>
        Escrow = 0x80,
        BillStacked = 0x81,
        BillReturned = 0x82,

        /// <summary>
        /// выдача купюры
        /// </summary>
        Dispensing = 0x83,

        /// <summary>
        /// купюра выдана пользователю
        /// </summary>
        Dispensed = 0x84,

        /// <summary>
        /// банкнота застряла в кассете
        /// </summary>
        HopperJammed = 0x85,
        Halted = 0x86,

        /// <summary>
        /// До устройства пытался достучаться, но безуспешно
        /// </summary>
        Timeout = 0x87,

        /// <summary>
        /// не выполнена выдача
        /// </summary>
        IncompletePayout = 0x88,
        Emptying = 0x89,

        /// <summary>
        /// очистка кассеты выполнена
        /// </summary>
        Emptied = 0x8A,
        SmartEmptying = 0x8B,

        /// <summary>
        /// очистки кассет выполнена
        /// </summary>
        SmartEmptied = 0x8C,

        /// <summary>
        /// купюра успешно сохранена во избежание фальши
        /// </summary>
        NoteStored = 0x8D,

        /// <summary>
        /// issued when note is stored but in the wrong direction with NV11
        /// </summary>
        NotePathOpen = 0x8E,
        Floating = 0x8F,
        Floated = 0x90,

        /// <summary>
        /// прервавна выдача (до)загрузки рецеркулятора
        /// </summary>
        IncompleteFloat = 0x91,

        /// <summary>
        /// купюра удержана в чековой секции
        /// </summary>
        NoteHeldInBezel = 0x92,
        JamRecovery = 0x93,

        /// <summary>
        /// во время выдачи(reversable) проблема
        /// </summary>
        ErrorDuringPayout = 0x94,
        NoteIntoStoreAtReset = 0x95,
        NoteIntoStackerAtReset = 0x96,
        NoteDispensedAtReset = 0x97,

        /// <summary>
        /// не отвечает устройство
        /// </summary>
        NotRespond = 0x98,

        BillTransferedToStacker = 0x99,

        #region Names the drivers and the kiosk use for the states above

        /// <summary>
        /// Aliases: each takes the value of the state it names, so a raw device code cast to
        /// ValidatorState compares equal under either name.
        /// </summary>
        None = Undefined,
        Unknown = Undefined,
        UNKNOWN = Undefined,
        UNDEF = Undefined,
        UnInitState = Undefined,
        Power_Up = PowerUp,
        Power_Up_With_Bill_In_Validator = PowerUpWithBillInValidator,
        Power_Up_With_Bill_In_Stacker = PowerUpWithBillInStacker,
        INITIALIZE = Initialize,
        Initializing = Initialize,
        IDLING = Idling,
        ACCEPTING = Accepting,
        AcceptingBill = Accepting,
        STACKING = Stacking,
        StackingBill = Stacking,
        RETURNING = Returning,
        ReturningBill = Returning,
        DISABLED = Disabled,
        HOLDING = Holding,
        HoldingBill = Holding,
        BUSY = Busy,
        IsBusy = Busy,
        REJECTING = Rejecting,
        RejectingBill = Rejecting,
        REJECTED = Rejecting,
        Cassette_Full = CassetteFull,
        DROP_CASSETTE_FULL = CassetteFull,
        CassetteFullFlag = CassetteFull,
        CashboxFull = CassetteFull,
        Full = CassetteFull,
        STACKER_OUT = CassetteFull,
        Cassette_Removed = CassetteRemoved,
        DROP_CASSETTE_OUT_OF_POSITION = CassetteRemoved,
        DropCassetteOutOfPosition = CassetteRemoved,
        ValidatorCashboxRemoved = CassetteRemoved,
        STACKER_NULL = CassetteRemoved,
        Jammed = ValidatorJammed,
        Jam = ValidatorJammed,
        JamFlag = ValidatorJammed,
        VALIDATOR_JAMMED = ValidatorJammed,
        CassetteJammed = BillJammed,
        DROP_CASSETTE_JAMMED = BillJammed,
        Fraud_Attempt = Cheated,
        CHEATED = Cheated,
        Paused = Pause,
        PAUSED = Pause,
        GENERIC_FAILURE = Failure,
        FailureFlag = Failure,
        FatalError = Failure,
        Escrow_Position = Escrow,
        EscrowPosition = Escrow,
        ESCROW = Escrow,
        Bill_Stacked = BillStacked,
        STACKED = BillStacked,
        AcceptedToStacker = BillStacked,
        Bill_Returned = BillReturned,
        RETURNED = BillReturned,
        DISPENSING = Dispensing,
        HOPPER_JAMMED = HopperJammed,
        HALTED = Halted,
        TIMEOUT = Timeout,
        EMPTYING = Emptying,
        EMPTIED = Emptied,
        SMART_EMPTYING = SmartEmptying,
        SMART_EMPTIED = SmartEmptied,
        NOTE_STORED = NoteStored,
        NOTE_PATH_OPENED = NotePathOpen,
        FLOATING = Floating,
        FLOATED = Floated,
        INCOMPLETE_FLOAT = IncompleteFloat,
        NOTE_HELD_IN_BEZEL = NoteHeldInBezel,
        JAM_RECOVERY = JamRecovery,
        ERROR_DURING_PAYOUT = ErrorDuringPayout,
        NOTE_INTO_STORE_AT_RESET = NoteIntoStoreAtReset,
        NOTE_INTO_STACKER_AT_RESET = NoteIntoStackerAtReset,
        NOTE_DISPENSED_AT_RESET = NoteDispensedAtReset,
        NOTE_TRANSFERED_TO_STACKER = BillTransferedToStacker,

        #endregion

        #region States with no code above

        DISPENSING_2 = 0xA0,
        INITIALIZING = 0xA1,
        PAYOUT_HALTED = 0xA2,
        UNSTACKING = 0xA3,
        BARCODE_TICKET_VALIDATED = 0xA4,
        CONNECTING = 0xA5,
        FAIL_TO_ACCEPT = 0xA6,
        FAIL_TO_PROCESS = 0xA7,
        HardError = 0xA8,

        /// <summary>
        /// The driver lost the device (no valid answer); not a device code.
        /// </summary>
        Error = 0xA9

        #endregion
    };
}
