using System;

namespace Garvifen.BusinessObjects.PR
{
    /// <summary>
    /// Error flags of the payments receiver; several may be set at once. Some flags carry more
    /// than one name: the printer error (PR_ERR_PRINTER, ET_PR_PRINTER_ERROR, PrinterFailure), the
    /// database error (DATABASE_ERROR, DB_ERROR), a full cashbox (PR_ERRC_CASHBOX_FULL,
    /// BillAcceptorCassetteFull) and an opened one (PR_ERRC_CASHBOX_OPENED,
    /// ET_PR_CASHBOX_NOT_INSTALLED).
    /// </summary>
    [Flags]
    public enum PR_ERROR_TYPE
    {
        None = 0,
        PR_ERR_NONE = None,
        PR_ERRC_NONE = None,
        NotInitialized = 1 << 0,
        InternalError = 1 << 1,
        PR_ERR_NO_AVAILABLE_SERVICE = 1 << 2,
        PR_ERR_DEVICE = 1 << 3,
        PR_ERR_PRINTER = 1 << 4,
        ET_PR_PRINTER_ERROR = PR_ERR_PRINTER,
        PrinterFailure = PR_ERR_PRINTER,
        PR_ERR_HOLD_BILL = 1 << 5,
        PR_ERRC_CASHBOX_FULL = 1 << 6,
        BillAcceptorCassetteFull = PR_ERRC_CASHBOX_FULL,
        PR_ERRC_CASHBOX_OPENED = 1 << 7,
        ET_PR_CASHBOX_NOT_INSTALLED = PR_ERRC_CASHBOX_OPENED,
        CashBoxPayoutOperation = 1 << 8,
        CERTIFICATE_ERROR = 1 << 9,
        DATABASE_ERROR = 1 << 10,
        DB_ERROR = DATABASE_ERROR,
        PAYOUT_SMART_EMPTY = 1 << 11,
        PERIPHERAL_ERROR = 1 << 12,
        VALIDATOR_RETURN_BILL = 1 << 13,
        VALIDATOR_OVERFLOW = 1 << 14,
        VALIDATOR_CARTRIDGE_REMOVED = 1 << 15,
        BV_PARKED = 1 << 16,
        NET_IS_BLOCKED = 1 << 17,
        REPR_IS_BLOCKED = 1 << 18,
        SENDER_IS_BLOCKED = 1 << 19,
        TYPE_PRIVIP_MISSED = 1 << 20
    }
}
