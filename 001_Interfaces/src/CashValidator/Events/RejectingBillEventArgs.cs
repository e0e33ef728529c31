using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// A bill is rejected, with the device's reason.
    /// </summary>
    public class RejectingBillEventArgs : EventArgs
    {
        public RejectingBillEventArgs(ValidatorRejectCode validatorRejectCode)
        {
            ValidatorRejectCode = validatorRejectCode;
        }

        public ValidatorRejectCode ValidatorRejectCode { get; }
    }
}
