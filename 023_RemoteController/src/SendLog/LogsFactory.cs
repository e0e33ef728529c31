using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Utilities;

namespace RemoteController.SendLog
{
    /// <summary>Gathers what the server asks for with the logs command, as file contents.</summary>
    internal static class LogsFactory
    {
        private const string LogsFolder = "Logs";
        private const string WatchDogLogsFolder = "WatchDog";

        /// <summary>The Windows "System" event log between the dates, as CSV.</summary>
        public static byte[] CreateSystemEventLog(DateTime dateFrom, DateTime dateTo)
        {
            return CreateEventLog("System", dateFrom, dateTo);
        }

        /// <summary>The Windows "Application" event log between the dates, as CSV.</summary>
        public static byte[] CreateAppEventLog(DateTime dateFrom, DateTime dateTo)
        {
            return CreateEventLog("Application", dateFrom, dateTo);
        }

        /// <summary>The program's settings file (garvifen.config in SettingsManager.SettingsPath).</summary>
        public static byte[] CreateConfig()
        {
            var path = DependencyManager.Resolve<SettingsConfig.SettingsManager>().FullSettingsPath;
            return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
        }

        /// <summary>The program's log files written between the dates, by file name: log4net writes
        /// them to Dispatcher\Logs on the system drive (App.ConfigureLog4Net).</summary>
        public static Dictionary<string, byte[]> CreateLogs(DateTime dateFrom, DateTime dateTo)
        {
            return ReadLogs(Path.GetPathRoot(Environment.SystemDirectory) + @"Dispatcher\" + LogsFolder, dateFrom, dateTo);
        }

        /// <summary>The watchdog's log files written between the dates, by file name.</summary>
        public static Dictionary<string, byte[]> CreateWatcDogLogs(DateTime dateFrom, DateTime dateTo)
        {
            return ReadLogs(Path.Combine(DispatcherPathProvider.AppFolder, "..", WatchDogLogsFolder, LogsFolder), dateFrom, dateTo);
        }

        private static Dictionary<string, byte[]> ReadLogs(string folder, DateTime dateFrom, DateTime dateTo)
        {
            var result = new Dictionary<string, byte[]>();
            if (!Directory.Exists(folder))
                return result;
            foreach (var file in new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories)
                         .Where(x => x.LastWriteTime >= dateFrom && x.LastWriteTime <= dateTo))
            {
                // log4net keeps the current file open, so it is read with sharing allowed.
                using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    result[file.Name] = memory.ToArray();
                }
            }
            return result;
        }

        private static byte[] CreateEventLog(string logName, DateTime dateFrom, DateTime dateTo)
        {
            var csv = new StringBuilder();
            using (var log = new EventLog(logName))
            {
                foreach (EventLogEntry entry in log.Entries)
                {
                    if (entry.TimeGenerated < dateFrom || entry.TimeGenerated > dateTo)
                        continue;
                    if (csv.Length == 0)
                        csv.AppendLine("\"Time\",\"Type\",\"Source\",\"EventId\",\"Message\"");
                    csv.AppendLine($"\"{entry.TimeGenerated:yyyy-MM-dd HH:mm:ss}\",\"{entry.EntryType}\",\"{entry.Source}\",\"{entry.InstanceId}\",\"{entry.Message?.Replace("\"", "\"\"")}\"");
                }
            }
            return Encoding.UTF8.GetBytes(csv.ToString());
        }
    }
}
