using System;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Откуда клиент пришел к оплате услуги (флаги, хранятся в поле source_type платежа).
    /// </summary>
    [Flags]
    public enum PaymentSource
    {
        /// <summary>
        /// Bit flags that may be combined; Default (0) means no flag. The values are stored as
        /// numbers, so existing bits must not change.
        /// </summary>
        Default = 0,
        Terminal = 1,
        Button = 1 << 1,
        Group = 1 << 2,
        MultiService = 1 << 3,
        Favorites = 1 << 4,
        LastPayment = 1 << 5,
        BankCardNumberSearch = 1 << 6,
        Google = 1 << 7,
        Stickers = 1 << 8,
        CashCard = 1 << 9,
        RemoteServicePayment = 1 << 10,
        ChangeService = 1 << 11,
        PaymentBatch = 1 << 12,
        KioskPaymentsBatch = 1 << 13,
        PersonalAccountPaymentTemplate = 1 << 14,
        ServicesMenu_GarvifenRU = 1 << 15,
        NewWebSite = 1 << 16,
        /// <summary>
        /// Bit 17 is 131072; a new flag takes the next free bit.
        /// </summary>
        Cash = 1 << 17
    }
}
