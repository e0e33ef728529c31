/*
 * Read-only identity strings: name, firmware version, manufacturer, serial number and model.
 */
namespace Interfaces.Printers
{
    public interface IPrinterInfo
    {
        string Name { get; }
        string FirmwareVersion { get; }
        string ManufacturerName { get; }
        string SerialNumber { get; }
        string ModelName { get; }
    }
}
