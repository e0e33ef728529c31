using Interfaces.CashValidator.Enums;
using Interfaces.Exceptions;

namespace Garvifen.Terminal.Devices.Validators.CashValidator.ITL
{
    using Validators = Interfaces.CashValidator.Enums.Validators;

    /// <summary>
    /// Plain stand-in for the driver of ITL NV bill validators (SSP without payout), which this
    /// source tree does not hold: the search for such a device always ends in CannotFindDevice,
    /// so CashValidator.Create goes on to the next family.
    /// </summary>
    public class NVValidator : NullValidator
    {
        public override Validators ValidatorType => Validators.ITL;

        public override bool IsOpen => false;

        public override void Open()
        {
            throw new ValidatorException(ValidatorStatusCode.CannotFindDevice, "ITL NV driver is not available");
        }
    }
}
