/*
 * Adds only a settable UseCommands flag to the IBasePrinter members.
 */
namespace Interfaces.Printers
{
    public interface IWindowsPrinter: IBasePrinter, IPrinterInfo, IPrinterState, IPrinterEvents, IPrinterFont
    {
        bool UseCommands { get; set; }
    }
}
