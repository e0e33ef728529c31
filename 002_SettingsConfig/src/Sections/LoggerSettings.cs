using System;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    /// <summary>
    /// Logging section: the database log and log cleaning. Setters notify only on a real change.
    /// </summary>
    [Serializable]
    public class LoggerSettings : SettingsSection
    {
        private bool _enableLogUsedRam;
        private int _logUsedRamInterval = 1;
        private bool _dbLoggerEnabled = true;
        private int _dbLoggerBufferSize = 10;
        private int _cleanLogsEveryMonthPeriod = 3;
        private int _cleanDbLogsEveryMonthPeriod = 3;

        public bool EnableLogUsedRam { get { return _enableLogUsedRam; } set { Set(ref _enableLogUsedRam, value); } }

        /// <summary>
        /// Hours between two records of the memory in use.
        /// </summary>
        public int LogUsedRamInterval { get { return _logUsedRamInterval; } set { Set(ref _logUsedRamInterval, value); } }

        public bool DbLoggerEnabled { get { return _dbLoggerEnabled; } set { Set(ref _dbLoggerEnabled, value); } }

        public int DbLoggerBufferSize { get { return _dbLoggerBufferSize; } set { Set(ref _dbLoggerBufferSize, value); } }

        /// <summary>
        /// Log files older than this many months are deleted.
        /// </summary>
        public int CleanLogsEveryMonthPeriod { get { return _cleanLogsEveryMonthPeriod; } set { Set(ref _cleanLogsEveryMonthPeriod, value); } }

        /// <summary>
        /// Database log records older than this many months are deleted.
        /// </summary>
        public int CleanDbLogsEveryMonthPeriod { get { return _cleanDbLogsEveryMonthPeriod; } set { Set(ref _cleanDbLogsEveryMonthPeriod, value); } }
    }
}
