namespace Garvifen.Terminal.Devices.Validators.CashCode
{
    /// <summary>
    /// CCNET command codes sent to a CashCode bill validator (the CMD byte of a frame).
    /// </summary>
    public enum CC_COMMAND : byte
    {
        CC_CMD_RESET = 0x30,
        CC_CMD_GET_STATUS = 0x31,
        CC_CMD_SET_SECURITY = 0x32,
        CC_CMD_POLL = 0x33,
        CC_CMD_ENABLE_BILLS = 0x34,
        CC_CMD_STACK = 0x35,
        CC_CMD_RETURN = 0x36,
        CC_CMD_IDENTIFICATION = 0x37,
        CC_CMD_HOLD = 0x38,
        CC_CMD_GET_BILL_TABLE = 0x41
    }
}
