/*
 * Settable text encoding, font settings, and top and bottom padding as integers.
 */
using System.Text;

namespace Interfaces.Printers
{
    public interface IPrinterFont
    {
        Encoding DefaultEncoding { get; set; }
        FontSettings FontSettings { get; set; }
        int TopPadding { get; set; }
        int BottomPadding { get; set; }
    }
}
