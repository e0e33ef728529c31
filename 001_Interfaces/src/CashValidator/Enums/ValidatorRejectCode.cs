namespace Interfaces.CashValidator.Enums
{
    /// <summary>
    /// причина отвержения
    /// </summary>
    public enum ValidatorRejectCode
    {
        #region ITL Reject Codes
        
        /// <summary>
        /// Value 0, so a default-initialised ValidatorRejectCode reads as accepted, not as a
        /// reason. The ITL block fills every value from 0x00 to 0x1A with no gaps.
        /// </summary>
        NoteAccepted = 0x00,

        /// <summary>
        ///купюра не распознана как одна из стандартны размеров принимаемой банкноты
        /// </summary>
        NoteLengthIncorrect = 0x01,

        /// <summary>
        /// неизвестная причина
        /// </summary>
        InvalidNote = 0x02,
        
        /// <summary>
        /// The numbered InvalidNote and InvalidNoteRead members share a base name but are separate
        /// codes, each with its own value.
        /// </summary>
        InvalidNote1 = 0x03,
        InvalidNote2 = 0x04,
        InvalidNote3 = 0x05,
        
        /// <summary>
        /// принятие номинала запрещено
        /// </summary>
        ChannelInhibited = 0x06,

        /// <summary>
        /// вторая купюра вставлена до обработки первой
        /// </summary>
        SecondNoteInsertedDuringRead = 0x07,

        /// <summary>
        /// Host rejected the note due to the software command REJECT_BANKNOTE being executed after the note was accepted into escrow but before BILL ACCEPTED was reported
        /// </summary>
        HostRejectedNote = 0x08,
        InvalidNote4 = 0x09,
        InvalidNoteRead0 = 0x0A,
        NoteTooLong = 0x0B,
        ValidatorDisabled = 0x0C,

        /// <summary>
        /// Mechanism slow or stalled
        /// </summary>
        MechanismSlowOrStalled = 0x0D,

        /// <summary>
        /// Strim attempt
        /// </summary>
        StrimAttempt = 0x0E,

        /// <summary>
        /// Fraud channel reject
        /// </summary>
        FraudChannelReject = 0x0F,

        /// <summary>
        /// No notes inserted
        /// </summary>
        NoNotesInserted = 0x10,
        InvalidNoteRead = 0x11,

        /// <summary>
        /// Twisted note detected
        /// </summary>
        TwistedNoteDetected = 0x12,

        /// <summary>
        /// Reject reason reserved for future use &(Escrow timeout)
        /// </summary>
        EscrowTimeOut = 0x13,

        /// <summary>
        /// Reserved for future use &(Barcode scan fail)
        /// </summary>
        BarCodeScanFail = 0x14,
        InvalidNoteRead1 = 0x15,
        InvalidNoteRead2 = 0x16,
        InvalidNoteRead3 = 0x17,
        InvalidNoteRead4 = 0x18,

        /// <summary>
        /// Incorrect Note Width
        /// </summary>
        IncorrectNoteWidth = 0x19,

        /// <summary>
        /// устанавливается когда длина купюры КОРОЧЕ, чем установлено в таблице параметров.
        /// </summary>
        NoteTooShort = 0x1A,

        #endregion

        #region JCM Reject Codes

        /// <summary>
        /// Insertion error - Измерения означают, как образец распознается факт подсовывания купюр
        /// </summary>
        InsertionError = 0x71,

        /// <summary>
        /// Magnetic pattern error
        /// </summary>
        MagneticPatternError = 0x72,

        /// <summary>
        /// Sensor measurement indicates image pattern is not found.
        /// </summary>
        SensorDetectedSomething = 0x73,

        /// <summary>
        /// DSU magnetic amplitude error
        /// </summary>
        DataAmplitudeError = 0x74,

        /// <summary>
        /// Feed error - код срабатывает только когда прием банкноты.
        ///
        ///Невозможный возврат банкноты
        /// </summary>
        FeedError = 0x75,

        /// <summary>
        /// Denomination Assessing Error - проверка банкноты с помощью UV но ошибка в ХДД.
        /// </summary>
        DenominationAssessingError = 0x76,

        /// <summary>
        /// Photo pattern error and denomination assessing error - банкнота принята но не прошла проверку (фотограф)
        /// </summary>
        PhotoPatternError = 0x77,

        /// <summary>
        /// Банкнота не прошла проверку
        /// </summary>
        PhotoLevelError = 0x78,

        /// <summary>
        /// бумага отключена в данном состоянии
        ///      </summary>
        BillWasDisabled = 0x79,


        /// <summary>
        /// Reserved for future use
        /// </summary>
        Reserved = 0x7A,

        /// <summary>
        /// Произошла операционная ошибка за
        ///
        ///магнитный образец, размер изображения, форма изображения
        /// </summary>
        OperationError = 0x7B,

        /// <summary>
        /// Банкнота вошла в устройство во время выполнения команды Hold
        /// </summary>
        ABillWasDetectedAtTheWrongTime = 0x7C,

        /// <summary>
        /// Длина не та. GBA75 convey fixed length value is inconsistent is not within the scope of
        /// </summary>
        LengthError = 0x7D,

        /// <summary>
        /// If monochrome specified color, measure no corresponding print value
        ///
        ///проверьте (монохрома), измерьте соответствующее значение печати для цвета
        /// </summary>
        ColorPatternError = 0x7E,

        #endregion

        #region Cashflow Sfi2 Reject Codes

        /// <summary>
        /// Cashflow Sfi2 codes run from 0x60 to 0x6D, just below the JCM block at 0x71 to 0x7E.
        /// 0x6B is not assigned here.
        /// </summary>
        Insertion = 0x60,
        Magnetic = 0x61,
        Remained = 0x62,
        Multiplying = 0x63,
        Conveying = 0x64,
        Identification = 0x65,

        /// <summary>
        /// опознавание картинки
        /// </summary>
        Verification = 0x66,

        /// <summary>
        /// оптический сенсор
        /// </summary>
        Optic = 0x67,

        /// <summary>
        /// запрет
        /// </summary>
        Inhibit = 0x68,
        Capacity = 0x69,
        Operation = 0x6A,
        Length = 0x6C,
        Uv = 0x6D,

        #endregion

        #region CashCode CCNET Reject Codes

        /// <summary>
        /// CashCode codes take 0x92 to 0x95, directly under Max.
        /// </summary>
        Barcode = 0x92,
        BarcodeData = 0x93,
        BarcodeStart = 0x94,
        BarcodeStop = 0x95,

        #endregion

        /// <summary>
        /// Max is 0x96, one above the highest code. 0x92 to 0x96 are also ValidatorState values, so
        /// a number must not be cast across the two enums.
        /// </summary>
        Max = 0x96,

        #region Names the CashCode and CashFlow drivers use (CCNET reject codes)

        DielectricError = Magnetic,
        PreviouslyInsertedBillRemainsInHead = Remained,
        CompensationErrorMultiplyingFactorError = Multiplying,
        BillTransportError = Conveying,
        IdentificationError = Identification,
        VerificationError = Verification,
        OpticSensorError = Optic,
        ReturnByInhibitDenominationError = Inhibit,
        CapacitanceError = Capacity,
        BanknoteUVPropertiesDoNotMeetThePredefinedCriteria = Uv,
        BarCodeTakenButUnableToReadTrailingData = Barcode,
        BarCodeTakenButBarCodeDataInconsistent = BarcodeData,
        BarCodeTakenButNoSynchronization = BarcodeStart,
        BarCodeTakenButTrailingDataIsCorrupt = BarcodeStop,
        INSERTION_ERROR = Insertion,
        DIELECTRIC_ERROR = Magnetic,
        PREVIOSLY_INSERTED_ERROR = Remained,
        COMPENSATION_ERROR = Multiplying,
        BILL_TRANSPORT_ERROR = Conveying,
        IDENTIFICATION_ERROR = Identification,
        VERIFICATION_ERROR = Verification,
        OPTIC_ERROR = Optic,
        INHIBIT_RETURN_ERROR = Inhibit,
        CAPACITANCE_ERROR = Capacity,
        OPERATION_ERROR = Operation,
        LENGTH_ERROR = Length,
        UV_SECURITY = Uv,
        BARCODE_NOT_READ = Barcode,
        BARCODE_INCONSISTENT = BarcodeData,
        NO_SYNC = BarcodeStart,
        TRAILING_CORRUPT = BarcodeStop

        #endregion
    };
}
