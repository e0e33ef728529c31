using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// A failure of the validator, with the device's failure code.
    /// </summary>
    public class FailureEventArgs : EventArgs
    {
        public FailureEventArgs(ValidatorFailureCode validatorFailureCode)
        {
            ValidatorFailureCode = validatorFailureCode;
        }

        public ValidatorFailureCode ValidatorFailureCode { get; }
    }
}
