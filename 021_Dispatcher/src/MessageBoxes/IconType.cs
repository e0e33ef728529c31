namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// The icon an info message box shows: Error marks it as an error message.
    /// </summary>
    public enum IconType
    {
        Info,
        Error
    }
}
