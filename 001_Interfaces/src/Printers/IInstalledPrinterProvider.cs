using System.Collections.Generic;

namespace Interfaces.Printers
{
    /// <summary>
    /// Поставщик установленных в системе принтеров
    /// </summary>
    public interface IInstalledPrinterProvider
    {
        /// <summary>
        /// Read-only property; the provider decides how the list of installed printers is produced.
        /// </summary>
        List<IInstalledPrinter> AvailablePrinters { get; }
    }
}
