/*
 * Base printer contract that joins the info, state, event and font interfaces with open, close,
 * init, identify, text and cut calls.
 */
namespace Interfaces.Printers
{
    public interface IBasePrinter : IPrinterInfo, IPrinterState, IPrinterEvents, IPrinterFont
    {
        void Open();
        void Close();
        void Init();
        bool Identify();

        void PrintText(string text, bool lineFeed);
        void FullCuttingPaper();
    }
}
