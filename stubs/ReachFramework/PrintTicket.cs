// Stand-in for System.Printing.PrintTicket (ReachFramework): a print job's settings, carried but not read here.
namespace System.Printing
{
    public sealed class PrintTicket
    {
    }
}
