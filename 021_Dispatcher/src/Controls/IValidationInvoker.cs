namespace Dispatcher.Controls
{
    /// <summary>
    /// A page model that starts a requisites validation itself: the page asks it whether a finished
    /// validation of a request type is its own and tells it when that validation has finished.
    /// </summary>
    public interface IValidationInvoker
    {
        bool IsInvoker(string requestType);

        void InvokedValidationFinished(string requestType, bool validationFailed = false);
    }
}
