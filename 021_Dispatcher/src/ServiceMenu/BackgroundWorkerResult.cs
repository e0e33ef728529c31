namespace Dispatcher.ServiceMenu
{
    /// <summary>
    /// Result of a service menu background job: a message for the log and the argument the job was
    /// started with, handed on to its completion handler.
    /// </summary>
    public class BackgroundWorkerResult
    {
        public string Message { get; set; }

        public object Argument { get; set; }
    }
}
