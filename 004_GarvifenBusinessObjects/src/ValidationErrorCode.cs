namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Валидация действия верификации по одноразовому паролю
    /// </summary>
    public enum ValidationErrorCode
    {
        /// <summary>
        /// Неверный код действия.
        /// </summary>
        WrongWelvito = 1000005,
        /// <summary>
        /// Срок действия кода действия истек.
        /// </summary>
        WelvitoExpired = 1000006,
        /// <summary>
        /// Неверный код действия по звонку.
        /// </summary>
        WrongWelvitoCall = 1000011,
        /// <summary>
        /// Срок действия кода действия по звонку истек.
        /// </summary>
        WelvitoCallExpired = 1000012,
        /// <summary>
        /// Превышен лимит отправки кода.
        /// </summary>
        WelvitoResendLimit = 1000010,
        /// <summary>
        /// Превышено количество попыток ввода кода.
        /// </summary>
        WelvitoAttemptsLimit = 1000013,
        /// <summary>
        /// Превышен лимит звонков с кодом.
        /// </summary>
        WelvitoCallLimit = 1000014,
    }
}
