/*
 * Exception that carries a ValidatorStatusCode with an optional message, so catch blocks can
 * branch on the status instead of parsing text.
 */
using Interfaces.CashValidator.Enums;
using System;

namespace Interfaces.Exceptions
{
    public class ValidatorException : Exception
    {
        /// <summary>
        /// Assigned only in the constructors and exposed through a read-only property.
        /// </summary>
        private ValidatorStatusCode _validatorStatusCode;

        public ValidatorException(ValidatorStatusCode code)
        {
            this._validatorStatusCode = code;
        }

        public ValidatorException(ValidatorStatusCode code, string message)
            : base(message)
        {
            this._validatorStatusCode = code;
        }

        public ValidatorStatusCode ValidatorStatusCode
        {
            get
            {
                return this._validatorStatusCode;
            }
        }
    }
}
