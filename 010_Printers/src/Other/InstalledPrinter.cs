using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using Interfaces.Printers;
using Interfaces.Printers.Enum;

namespace Printers.Other
{
    /// <summary>
    /// A printer installed in the system, read from its print queue on the local print server.
    /// </summary>
    public class InstalledPrinter : IInstalledPrinter
    {
        public InstalledPrinter()
        {
        }

        public InstalledPrinter(PrintQueue queue)
        {
            // All derived fields come from this one status value.
            var status = queue.QueueStatus;
            Name = queue.Name;
            PortName = queue.QueuePort?.Name;
            DriverName = queue.QueueDriver?.Name;
            IsOffline = queue.IsOffline;
            Status = status.ToString();
            PrintQueue = queue;
            ErrorState = ToErrorState(status);
            PrinterState = ToWinPrinterState(status);
            // Offline wins over Printing. Any other status, paused or jammed included, reports
            // Idle.
            PrinterStatus = IsOffline ? PrinterStatus.Offline : (status & PrintQueueStatus.Printing) != 0 ? PrinterStatus.Printing : PrinterStatus.Idle;
            ExtendedPrinterStatus = IsOffline ? ExtendedPrinterStatus.Offline : (status & PrintQueueStatus.Printing) != 0 ? ExtendedPrinterStatus.Printing : ExtendedPrinterStatus.Idle;
        }

        public string DriverName { get; set; }
        public string Name { get; set; }
        public string PortName { get; set; }
        public WinPrinterState PrinterState { get; set; }
        public ExtendedPrinterStatus ExtendedPrinterStatus { get; set; }
        public ErrorState ErrorState { get; set; }
        public bool IsOffline { get; set; }
        public string Status { get; set; }
        public int ClientPrintSchemaVersion { get; set; }
        public PrintTicket DefaultPrintTicket { get; set; }
        public PrintQueue PrintQueue { get; set; }
        public PrinterStatus PrinterStatus { get; set; }

        /// <summary>
        /// Every local and connected print queue.
        /// </summary>
        public static List<IInstalledPrinter> GetList()
        {
            // Local and Connections together cover locally installed and connected network queues.
            // Each call enumerates them anew.
            var server = new LocalPrintServer();
            return server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                .Select(queue => (IInstalledPrinter)new InstalledPrinter(queue))
                .ToList();
        }

        /// <summary>
        /// The printer with this name, in any case, or null.
        /// </summary>
        public static IInstalledPrinter GetList(string printerName)
        {
            return GetPrinter(printerName);
        }

        public static IInstalledPrinter GetPrinter(string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
                return null;
            // Enumerates every queue on each call; the first case-insensitive name match wins.
            return GetList().FirstOrDefault(o => string.Equals(o.Name, printerName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The first matching flag, in order of weight: offline, door, jam, paper, toner, paused.
        /// </summary>
        private static ErrorState ToErrorState(PrintQueueStatus status)
        {
            // Order decides when several flags are set: Offline together with PaperOut reports
            // PrinterOffline.
            if ((status & PrintQueueStatus.Offline) != 0) return ErrorState.PrinterOffline;
            if ((status & PrintQueueStatus.DoorOpen) != 0) return ErrorState.PrinterDoorOpen;
            if ((status & PrintQueueStatus.PaperJam) != 0) return ErrorState.Jammed;
            if ((status & PrintQueueStatus.PaperOut) != 0) return ErrorState.PrinterOutofPaper;
            if ((status & PrintQueueStatus.OutputBinFull) != 0) return ErrorState.OutputBinFull;
            if ((status & PrintQueueStatus.NoToner) != 0) return ErrorState.NoToner;
            if ((status & PrintQueueStatus.TonerLow) != 0) return ErrorState.LowToner;
            if ((status & PrintQueueStatus.Paused) != 0) return ErrorState.PrinterPaused;
            if ((status & PrintQueueStatus.Error) != 0) return ErrorState.Other;
            return ErrorState.PrinterOK;
        }

        private static WinPrinterState ToWinPrinterState(PrintQueueStatus status)
        {
            if ((status & PrintQueueStatus.Offline) != 0) return WinPrinterState.Offline;
            // Unlike ToErrorState, door, toner and bin flags are not mapped here, and Error ranks
            // above Paused.
            if ((status & PrintQueueStatus.PaperJam) != 0) return WinPrinterState.PaperJam;
            if ((status & PrintQueueStatus.PaperOut) != 0) return WinPrinterState.PaperOut;
            if ((status & PrintQueueStatus.Error) != 0) return WinPrinterState.Error;
            if ((status & PrintQueueStatus.Paused) != 0) return WinPrinterState.Paused;
            // When no flag matches, the result is the enum's default value.
            return (status & PrintQueueStatus.Printing) != 0 ? WinPrinterState.Printing : default(WinPrinterState);
        }
    }
}
