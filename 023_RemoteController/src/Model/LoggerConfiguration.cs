namespace RemoteController.Model
{
    /// <summary>LoggerSettings as the server sends them; a null value keeps the local one.</summary>
    public class LoggerConfiguration
    {
        public bool? EnableLogUsedRam { get; set; }
        public int? LogUsedRamInterval { get; set; }
        public bool? DbLoggerEnabled { get; set; }
        public int? DbLoggerBufferSize { get; set; }
        public int? CleanLogsEveryMonthPeriod { get; set; }
        public int? CleanDbLogsEveryMonthPeriod { get; set; }
    }
}
