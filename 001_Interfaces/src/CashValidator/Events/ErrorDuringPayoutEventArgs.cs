using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// A payout stopped with an error after the given sum had been paid.
    /// </summary>
    public class ErrorDuringPayoutEventArgs : EventArgs
    {
        public ErrorDuringPayoutEventArgs(ulong sum, ValidatorCurrency validatorCurrency, ErrorDuringPayoutCodes error)
        {
            Sum = sum;
            ValidatorCurrency = validatorCurrency;
            Error = error;
        }

        public ulong Sum { get; }

        public ValidatorCurrency ValidatorCurrency { get; }

        public ErrorDuringPayoutCodes Error { get; }
    }
}
