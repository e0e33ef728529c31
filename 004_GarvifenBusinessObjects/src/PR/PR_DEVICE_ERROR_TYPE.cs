using System;

namespace Garvifen.BusinessObjects.PR
{
    /// <summary>
    /// Error flags of the receiver's devices. Disabled (0) is no device error. The validator's
    /// error is VALIDATOR_ERROR or ValidatorError, its absence DEVICE_VALIDATOR or BillAcceptor.
    /// </summary>
    [Flags]
    public enum PR_DEVICE_ERROR_TYPE
    {
        Disabled = 0,
        PRD_ERR_CASSETE_ABSENT = 1 << 0,
        PRD_ERR_DEVICE_OFFLINE = 1 << 1,
        PRD_ERR_GENERAL_JAM = 1 << 2,
        DEVICE_VALIDATOR = 1 << 3,
        BillAcceptor = DEVICE_VALIDATOR,
        VALIDATOR_ERROR = 1 << 4,
        ValidatorError = VALIDATOR_ERROR,
        VALIDATOR_BLOCKED = 1 << 5
    }
}
