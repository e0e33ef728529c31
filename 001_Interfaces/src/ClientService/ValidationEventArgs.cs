using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Validation;

namespace Interfaces.ClientService
{
    /// <summary>
    /// A finished requisites validation: the server's answer and the parameters it was asked with.
    /// </summary>
    public class ValidationEventArgs : EventArgs
    {
        /// <summary>
        /// Either argument may be null; the constructor stores both as given.
        /// </summary>
        public ValidationEventArgs(OutValidateArgs outValidateArgs, ValidationParam validationParameters)
        {
            OutValidateArgs = outValidateArgs;
            ValidationParameters = validationParameters;
        }

        public OutValidateArgs OutValidateArgs { get; }

        public ValidationParam ValidationParameters { get; }

        /// <summary>
        /// Every derived property reads through OutValidateArgs. With no server answer (null),
        /// ValidateResult is false and the other derived properties are null.
        /// </summary>
        public bool ValidateResult => OutValidateArgs?.ValidateResult ?? false;

        public string ValidateMessage => OutValidateArgs?.ValidateMessage;

        public List<Variable> Vars => OutValidateArgs?.Vars;

        public FinMonValidateArgs FinMonValidateArgs => OutValidateArgs?.FinMonValidateArgs;

        public bool? AllowVerification => OutValidateArgs?.AllowVerification;
    }
}
