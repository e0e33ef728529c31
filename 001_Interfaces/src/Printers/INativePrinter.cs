/*
 * Port-named printer that adds barcode, type C barcode, bitmap and QR printing and a
 * print-parameter reset. It also has settings for text as image, cut after print, barcode type,
 * and left and right margins.
 */
using System.Drawing;

namespace Interfaces.Printers
{
    public interface INativePrinter: IBasePrinter, IPrinterInfo, IPrinterState, IPrinterEvents, IPrinterFont
    {
        bool IsOpen { get; }
        string PortName { get; set; }
        void ResetPrintParams();
        void PrintBarcode(string text);
        void PrintBarcodeTypeC(string text);
        void PrintImage(Bitmap image);
        void PrintQrCode(string text);

        bool PrinterTextAsImage { get; set; }
        bool CuttAfterPrint { get; set; }
        string BarcodeType { get; set; }
        int PrinterMarginLeft { get; set; }
        int PrinterMarginRight { get; set; }
    }
}
