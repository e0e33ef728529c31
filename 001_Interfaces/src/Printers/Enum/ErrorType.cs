using System;

namespace Interfaces.Printers.Enum
{
    /// <summary>
    /// Bit values combine: AutoCutter together with AutoRecovery is 0x9. Zero means no bit is set.
    /// </summary>
    [Flags]
    public enum ErrorType
    {
        ErrorTypeIndefinite = 0,
        /// <summary>
        /// Авторезак
        /// </summary>
        ErrorTypeAutoCutter = 0x01,
        /// <summary>
        /// Презентер (крепление для чека)
        /// </summary>
        ErrorTypePresenter = 0x02,
        /// <summary>
        /// Восстановление не возможно
        /// </summary>
        ErrorTypeUnrecoverable = 0x4,
        /// <summary>
        /// Автоматическое восстановление
        /// </summary>
        ErrorTypeAutoRecovery = 0x8,
        // Names the callers use for the same bits.
        None = ErrorTypeIndefinite,
        NoError = ErrorTypeIndefinite,
        Norm = ErrorTypeIndefinite,
        AutoCutterError = ErrorTypeAutoCutter,
        AutomaticCutterError = ErrorTypeAutoCutter,
        CutterMechanicalError = ErrorTypeAutoCutter,
        PresenterError = ErrorTypePresenter,
        UnrecoverableError = ErrorTypeUnrecoverable,
        HardErrorUnrecoverable = ErrorTypeUnrecoverable,
        AutoRecoveryError = ErrorTypeAutoRecovery,
        AutoRecoverableError = ErrorTypeAutoRecovery,
        HardErrorRecoverable = ErrorTypeAutoRecovery,
        RecoveryError = 0x10,
        HeadOverheat = 0x20,
        AccessDenied = 0x40
    }
}
