namespace Garvifen.BusinessObjects.Printers
{
    /// <summary>
    /// Тип принтера. PrinterFactory creates the PrintersManager class whose name equals the member
    /// name; None means no printer.
    /// </summary>
    public enum PrinterType
    {
        None,
        WindowsPrinter,
        FujitsuWin32,
        Unisystem,
        Zebra,
        EPSON,
        Katavia
    }
}
