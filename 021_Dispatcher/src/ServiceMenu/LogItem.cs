using System;

namespace Dispatcher.ServiceMenu
{
    /// <summary>
    /// A line of the program log shown in the service menu's log viewer.
    /// </summary>
    public class LogItem
    {
        public DateTime Date { get; set; }

        public string ThreadName { get; set; }

        public LogItemType Type { get; set; }

        public string Message { get; set; }
    }
}
