namespace Interfaces.Printers
{
    /// <summary>
    /// A printer as the factory hands it out: the port-addressed contract and the Windows one
    /// together.
    /// </summary>
    public interface IPrinter : INativePrinter, IWindowsPrinter
    {
    }
}
