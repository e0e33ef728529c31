using Garvifen.BusinessObjects.Printers;
using Gma.QrCodeNet.Encoding;

namespace RemoteController.Model
{
    /// <summary>Printer part of the server's configuration command; a null field keeps the local value.</summary>
    public class PrintersConfiguration
    {
        public int? EncashCheckCount { get; set; }
        public EncashmentCheckType? EncashmentCheckType { get; set; }
        public bool? UsePrinterManager { get; set; }
        public bool? WorkWithoutPrinter { get; set; }
        public ErrorCorrectionLevel? QrErrorCorrectionLevel { get; set; }
        public PrinterTypeSettings Printer { get; set; }
    }
}
