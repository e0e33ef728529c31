namespace Interfaces.CashValidator.Enums
{
    /// <summary>
    /// Collection of failure code for Failure event
    /// </summary>
    /// <remarks>
    /// For details look into security features manulas.
    /// Actually processing of the exceptions are required.
    /// </remarks>
    public enum ValidatorFailureCode
    {
        #region USP Failure Codes

        /// <summary>
        /// неопределенный
        /// </summary>
        Undefined = 0x00,

        /// <summary>
        /// стекера
        /// </summary>
        StackMotor = 0x50,

        /// <summary>
        /// скоростной транспортной ленты
        /// </summary>
        TranspMotorSpeed = 0x51,
        
        /// <summary>
        /// транспортной ленты
        /// </summary>
        TranspMotor = 0x52,
        
        /// <summary>
        /// выравнивания
        /// </summary>
        AlignMotor = 0x53,

        /// <summary>
        /// кассеты
        /// </summary>
        CassetteStatus = 0x54,

        /// <summary>
        /// оптоэлектронного сенсора
        /// </summary>
        OpticSensor = 0x55,

        /// <summary>
        /// магнитных элементов
        /// 
        /// действия - устанавливается во время процесса верификации
        /// </summary>
        MagneticSensor = 0x56,

        /// <summary>
        /// датчика емкости 
        /// </summary> 
        CapacitanceSensor = 0x5F,

        #endregion

        #region JCM Failure Codes

        /// <summary>
        /// датчик выполнения захвата и удержания банкноты - устанавливается в случае тайм-аута выравнивающей ленты
        /// </summary>
        JcmStackMotor = 0xA2,
        
        /// <summary>
        /// скоростной транспортной ленты
        /// </summary>
        JcmTranspMotorSpeed = 0xA5,

        /// <summary>
        /// транспортной ленты - устанавливается в случае тайм-аута транспортной ленты
        /// </summary>
        JcmTranspMotor = 0xA6,

        /// <summary>
        /// кассеты
        /// </summary>
        JcmCashbox = 0xAB,

        /// <summary>
        /// потери SSP - устанавливается, если юнит не отвечал 60 секунд на команды BC slave ADR или SSP
        /// </summary>
        JcmValidatorRemoved = 0xAF,

        /// <summary>
        /// загрузочной ROM
        /// </summary>
        JcmBootRom = 0xB0,

        /// <summary>
        /// внешней ROM
        /// </summary>
        JcmExternalRom = 0xB1,

        /// <summary>
        /// ROM устройства или последнего загруженного апгрейда
        /// </summary>
        JcmRom = 0xB2,
        
        /// <summary>
        /// процесса записи во внешнюю ROM
        /// </summary>
        JcmExternalRomWriting = 0xB3,
     
        #endregion 

        #region CashCode Failure Codes

        /// <summary>
        /// датчика откидного устройства
        /// </summary>
        PayoutFlapSensor = 0x01,

        /// <summary>
        /// выводного датчика
        /// </summary>
        ExitSensor = 0x02,

        /// <summary>
        /// датчика Coil 1
        /// </summary>
        Coil1Sensor = 0x03,

        /// <summary>
        /// датчика Coil 2
        /// </summary>
        Coil2Sensor = 0x04,
        
        /// <summary>
        /// подразделение не инициализируется
        /// </summary>
        UnitNotInitialised = 0x05,

        /// <summary>
        /// ошибка контрольной суммы. Контрольная сумма неизменна свыше двух циклов.
        /// </summary>
        ChecksumError = 0x06,

        /// <summary>
        /// требует перекалибровки по команде Analyzer Unit
        /// </summary>
        RecalibrationByCommandRequired = 0x07,

        /// <summary>
        /// ошибка OptoSlot 1 в процессе выдачи
        /// </summary>
        MotorOptoSlot1Error = 0x08,
        
        /// <summary>
        /// ошибка OptoSlot 2 в процессе выдачи
        /// </summary>
        MotorOptoSlot2Error = 0x09,

        /// <summary>
        /// не активированный выводной датчик. Датчик не реагирует в течение 500 мс, когда мы получаем четыре импульса от датчика Col. 1 или Col. 2. Пожалуйста, используйте команду Analyzer Unit для перекалибровки/
        /// </summary>
        ExitSensorError2 = 0x0D,
        #endregion

        /// <summary>
        /// Members are grouped by device family, not sorted by value: USP starts at 0x50, JCM at
        /// 0xA2 and CashCode at 0x01. Max has no explicit value, so it equals 0x0E, one past
        /// ExitSensorError2. A member added after ExitSensorError2 without a value would take 0x0E
        /// and move Max up.
        /// </summary>
        Max,

        #region Names the CashCode and CashFlow drivers use (CCNET failure codes)

        DropCassetteMotorFailure = StackMotor,
        TransportMotorSpeedFailure = TranspMotorSpeed,
        TransportMotorFailure = TranspMotor,
        AligningMotorFailure = AlignMotor,
        InitialCassetteStatusFailure = CassetteStatus,
        OpticCanalFailure = OpticSensor,
        MagnetometerCanalFailure = MagneticSensor,
        CapacitanceCanalFailure = CapacitanceSensor,
        DROP_CASSETTE_MOTOR = StackMotor,
        TRANSPORT_SPEED_MOTOR = TranspMotorSpeed,
        TRANSPORT_MOTOR = TranspMotor,
        ALIGNING_MOTOR = AlignMotor,
        INITIAL_CASSETTE_STATUS = CassetteStatus,
        OPTIC_CANNOT_PROCESS = OpticSensor,
        INDUCTION_SENSOR_NOT_READY = MagneticSensor,
        CAPACITANCE_SENSOR_NOT_READY = CapacitanceSensor

        #endregion
    };
}
