namespace Interfaces
{
    public class CommandResult<T>: System.EventArgs
    {
        /// <summary>
        /// Always marks the result Ok. Failures go through the other constructor.
        /// </summary>
        public CommandResult(T value, string description = null)
        {
            Result = OperationResult.Ok;
            Value = value;
            Description = description;
        }

        /// <summary>
        /// Value keeps the default of T here, so check Result before reading Value.
        /// </summary>
        public CommandResult(string errorDescription, OperationResult errorType)
        {
            Result = errorType;
            Description = errorDescription;
        }

        public OperationResult Result { get; set; }

        public T Value { get; set; }

        public string Description { get; set; }
    }
}
