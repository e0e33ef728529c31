/*
 * Other starts at 1 and the rest count up, so Offline is 7.
 */
namespace Interfaces.Printers.Enum
{
    public enum PrinterStatus
    {
        Other = 1,
        Unknown,
        Idle,
        Printing,
        Warmup,
        StoppedPrinting,
        Offline
    }
}
