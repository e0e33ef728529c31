using System;

namespace Interfaces.PaymentReceiver
{
    /// <summary>
    /// A message the payment receiver asks the screens to show.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
