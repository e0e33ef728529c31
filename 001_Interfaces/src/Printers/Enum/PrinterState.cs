/*
 * Printer state with base values 0 to 2 and alias names for each; not a Flags enum.
 */
namespace Interfaces.Printers.Enum
{
    public enum PrinterState
    {
        PrinterStateIndefinite = 0,
        PrinterStateOnline = 1,
        PrinterStateOffline = 2,
        // Names the callers use for the same states.
        Unknown = PrinterStateIndefinite,
        UNKNOWN = PrinterStateIndefinite,
        None = PrinterStateIndefinite,
        Ready = PrinterStateOnline,
        OK = PrinterStateOnline,
        Ok = PrinterStateOnline,
        ACTIVE = PrinterStateOnline,
        Connected = PrinterStateOnline,
        Disconnect = PrinterStateOffline,
        /// <summary>
        /// Error takes 3, the next free number, and NotReady shares it.
        /// </summary>
        Error = 3,
        NotReady = Error
    }
}
