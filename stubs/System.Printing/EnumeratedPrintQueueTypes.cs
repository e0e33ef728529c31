// Stand-in for System.Printing.EnumeratedPrintQueueTypes (which queues a print server lists).
namespace System.Printing
{
    [Flags]
    public enum EnumeratedPrintQueueTypes
    {
        Shared = 0x8,
        Connections = 0x10,
        Local = 0x40
    }
}
