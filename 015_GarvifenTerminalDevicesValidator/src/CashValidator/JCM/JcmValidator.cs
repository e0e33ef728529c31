using Interfaces.CashValidator.Enums;
using Interfaces.Exceptions;

namespace Garvifen.Terminal.Devices.Validators.CashValidator.JCM
{
    using Validators = Interfaces.CashValidator.Enums.Validators;

    /// <summary>
    /// Plain stand-in for the driver of JCM bill validators (ID-003), which this source tree does
    /// not hold: the search for such a device always ends in CannotFindDevice, so
    /// CashValidator.Create goes on to the next family.
    /// </summary>
    public class JcmValidator : NullValidator
    {
        public override Validators ValidatorType => Validators.JCM;

        public override bool IsOpen => false;

        public override void Open()
        {
            throw new ValidatorException(ValidatorStatusCode.CannotFindDevice, "JCM driver is not available");
        }
    }
}
