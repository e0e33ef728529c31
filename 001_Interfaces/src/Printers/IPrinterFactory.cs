/*
 * SearchPrinters returns IPrinter instances; SearchEnded is a plain EventHandler event.
 */
using System;
using System.Collections.Generic;

namespace Interfaces.Printers
{
    public interface IPrinterFactory
    {
        event EventHandler SearchEnded;
        IEnumerable<IPrinter> SearchPrinters();
    }
}
