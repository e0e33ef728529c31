namespace Interfaces.Printers.Enum
{
    /// <summary>
    /// All values fit in one byte, from 0x00 to 0x0A.
    /// </summary>
    public enum StatusCode
    {
        StatusOK = 0x00,
        StatusError = 0x0A,
        StatusOpenError = 0x01,
        StatusReadError = 0x02,
        StatusWriteError = 0x03,
        StatusNotFound = 0x04,
        StatusTimeout = 0x04,
        StatusSyntaxError = 0x05,
        StatusCrcError = 0x06,
        StatusInvalidParam = 0x07,
        // Names the callers use.
        PortNotOpen = StatusOpenError,
        InvalidParameter = StatusInvalidParam,
        FailArguments = StatusInvalidParam,
        FailCommand = StatusWriteError,
        Busy = 0x08,
        PrinterNotReady = 0x09
    }
}
