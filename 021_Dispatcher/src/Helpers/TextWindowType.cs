namespace Dispatcher.Helpers
{
    /// <summary>
    /// Kinds of text window UIDispatcher.ShowTextMessageBox shows with its own text.
    /// </summary>
    public enum TextWindowType
    {
        Error
    }
}
