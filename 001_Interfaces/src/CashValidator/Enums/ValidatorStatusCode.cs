/*
 * Result codes for validator driver operations: STATUS_OK is zero, the STATUS_ codes start at
 * 0x3E8 (1000) with gaps, and the codes from 0x411 (1041) run on one by one.
 */
namespace Interfaces.CashValidator.Enums
{
    public enum ValidatorStatusCode
    {
        STATUS_OK = 0x0000,
        STATUS_ERROR = 0x3E8,
        STATUS_OPEN_ERROR = 0x3E9,
        STATUS_READ_ERROR = 0x3EA,
        STATUS_WRITE_ERROR = 0x3EB,
        STATUS_NOT_FOUND = 0x3EC,
        STATUS_TIMEOUT = 0x3F2,
        STATUS_SYNTAX_ERROR = 0x3FC,
        STATUS_CRC_ERROR = 0x406,
        STATUS_INVALID_PARAM = 0x410,

        /// <summary>
        /// Codes the drivers and the kiosk raise, each with a value of its own.
        /// </summary>
        CommunicationError = 0x411,
        ReadError = 0x412,
        CRCError = 0x413,
        CommandNotSupported = 0x414,
        EmptyObject = 0x415,
        CannotFindDevice = 0x416,
        DEVICE_NOT_FOUND = 0x417,
        NotFound = 0x418,
        CommonPortError = 0x419,
        PortError = 0x41A,
        E_FAIL_TO_OPEN_PORT = 0x41B,
        E_WRONG_BILL_INDEX = 0x41C,
        UnknownException = 0x41D,
        /// <summary>
        /// Highest value, 0x41E (1054); a new code needs a value no other name uses.
        /// </summary>
        NotReady = 0x41E
    };
}
