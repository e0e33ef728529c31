using System;

namespace Interfaces.CashValidator.Events
{
    /// <summary>
    /// The validator does not answer or reports an error.
    /// </summary>
    public class ValidatorErrorEventArgs : EventArgs
    {
        public ValidatorErrorEventArgs()
        {
        }

        public ValidatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
