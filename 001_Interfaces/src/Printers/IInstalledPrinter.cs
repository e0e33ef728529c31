/*
 * Every member has a getter and setter, so an instance acts as a settable record. State appears in
 * WinPrinterState, ExtendedPrinterStatus, PrinterStatus, ErrorState, IsOffline and a Status
 * string; PrintQueue and PrintTicket come from System.Printing.
 */
using System.Printing;
using Interfaces.Printers.Enum;

namespace Interfaces.Printers
{
    /// <summary>
    /// Стандартный интерфейс для Windows-принтера
    /// </summary>
    public interface IInstalledPrinter
    {
        string DriverName { get; set; }
        string Name { get; set; }
        string PortName { get; set; }
        WinPrinterState PrinterState { get; set; }
        ExtendedPrinterStatus ExtendedPrinterStatus { get; set; }
        ErrorState ErrorState { get; set; }
        bool IsOffline { get; set; }
        string Status { get; set; }
        int ClientPrintSchemaVersion { get; set; }

        PrintTicket DefaultPrintTicket { get; set; }
        PrintQueue PrintQueue { get; set; }
        PrinterStatus PrinterStatus { get; set; }
    }
}
