namespace Dispatcher.ServiceMenu
{
    /// <summary>
    /// Level of a program log line shown in the service menu's log viewer (the log4net level names).
    /// </summary>
    public enum LogItemType
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
