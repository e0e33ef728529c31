using System;

namespace Interfaces.DB
{
    /// <summary>
    /// IsActive has no stored flag. It is true exactly when ApprovedAt holds a value, so setting
    /// ApprovedAt is the only way to change it. A null ApprovedAt means inactive, and any date,
    /// even DateTime.MinValue, means active. Every other field is stored as given, with no checks.
    /// </summary>
    public class ServiceCardRecord
    {
        /// <summary>
        /// Хеш с карты в кошельке (sha256 от RFID + carIssuerType)
        /// </summary>
        public string CardHash { get; set; }

        /// <summary>
        /// Хеш пин кода
        /// </summary>
        public string PinHash { get; set; }

        /// <summary>
        /// Соль для пинкода
        /// </summary>
        public string PinSalt { get; set; }

        /// <summary>
        /// Идентификатор пользователя
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Время регистрации карты
        /// </summary>
        public DateTime RegisteredAt { get; set; }

        /// <summary>
        /// Время одобрения транзакции. Пустое, пока идет верификация
        /// </summary>
        public DateTime? ApprovedAt { get; set; }

        /// <summary>
        /// Внешний идентификатор регистрации
        /// </summary>
        public string RegistrationId { get; set; }

        /// <summary>
        /// Время отправки токена. У всех карт кроме токенов с завода не отправляется
        /// </summary>
        public DateTime? TimeSent { get; set; }

        /// <summary>
        /// Признак, что карта внутренняя и ее нужно скрывать от пользователя
        /// </summary>
        public bool IsToken { get; set; }


        /// <summary>
        /// Признак, что карта можно использовать для регистрации. 
        /// </summary>
        public bool IsActive { get { return ApprovedAt != null;} }
    }
}
