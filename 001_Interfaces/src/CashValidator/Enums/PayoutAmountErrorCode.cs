/*
 * Reasons a payout can fail, given by the payout methods' out parameter; NoError, OK and Success
 * are equal.
 */
namespace Interfaces.CashValidator.Enums
{
    public enum PayoutAmountErrorCode
    {
        NoError,
        NotEnoughValueInDevice,
        CannotPayExactAmount,
        DeviceBusy,
        DeviceDisabled,
        Other,

        /// <summary>
        /// Other names for NoError.
        /// </summary>
        OK = NoError,
        Success = NoError
    };
}
