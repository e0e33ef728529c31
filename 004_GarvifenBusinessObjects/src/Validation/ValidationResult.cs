namespace Garvifen.BusinessObjects.Validation
{
    public class ValidationResult
    {
        /// <summary>
        /// Status and Parameters are fixed at construction; only Message can change afterwards.
        /// </summary>
        public ValidationResult(ValidationStatus status, ValidationParam parameters)
        {
            Status = status;
            Parameters = parameters;
        }

        public ValidationStatus Status { get; private set; }

        public ValidationParam Parameters { get; private set; }

        public string Message { get; set; }
    }
}
