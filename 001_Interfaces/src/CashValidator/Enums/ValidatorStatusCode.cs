namespace Interfaces.CashValidator.Enums
{
    public enum ValidatorStatusCode
    {
        STATUS_OK = 0x0000,
        /// <summary>
        /// Error codes run from 0x3E8 (1000) to 0x410 (1040); only STATUS_OK is zero.
        /// </summary>
        STATUS_ERROR = 0x3E8,
        STATUS_OPEN_ERROR = 0x3E9,
        STATUS_READ_ERROR = 0x3EA,
        STATUS_WRITE_ERROR = 0x3EB,
        STATUS_NOT_FOUND = 0x3EC,
        STATUS_TIMEOUT = 0x3F2,
        STATUS_SYNTAX_ERROR = 0x3FC,
        STATUS_CRC_ERROR = 0x406,
        STATUS_INVALID_PARAM = 0x410
    };
}
