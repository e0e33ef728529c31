using System;

namespace Garvifen.BusinessObjects.SystemEvent
{
    /// <summary>
    /// One scheduled system task (shutdown, sleep, display off, ...) kept in the settings.
    /// </summary>
    [Serializable]
    public class SystemTaskSetting
    {
        public SystemEventType EventType { get; set; }

        public SystemEventStartType EventStartType { get; set; }

        /// <summary>
        /// Minutes from midnight; for NotEnoughMemory the check period.
        /// </summary>
        public double BeginTime { get; set; }

        /// <summary>
        /// Minutes from midnight.
        /// </summary>
        public double EndTime { get; set; }

        public bool IsEnabled { get; set; }

        public bool ExecutedInSpecifiedTimeInterval { get; set; }

        /// <summary>
        /// Extra value of the task, such as the memory limit or the number of clicks.
        /// </summary>
        public string Options { get; set; }
    }
}
