// Stand-in for System.Printing.PrintQueueAttributes (the attributes a queue is installed with).
namespace System.Printing
{
    [Flags]
    public enum PrintQueueAttributes
    {
        None = 0,
        Queued = 0x1,
        Direct = 0x2,
        Shared = 0x8
    }
}
