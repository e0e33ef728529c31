using Garvifen.BusinessObjects.Validation;

using System;

namespace Interfaces.RequisitesValidation
{
    public class RequisiteValidationArgs : EventArgs
    {
        public RequisiteValidationArgs(ValidationStatus status, ValidationParam paremeters, string message)
        {
            Status = status;
            Parameters = paremeters;
            Message = message;
        }

        public ValidationStatus Status { get; private set; }

        public ValidationParam Parameters { get; private set; }

        public string Message { get; set; }

        /// <summary>
        /// Builds a new ValidationResult on every read and copies Message into it, so a Message
        /// change shows only in later reads.
        /// </summary>
        public ValidationResult Result => new ValidationResult(Status, Parameters) { Message = Message };
    }
}
