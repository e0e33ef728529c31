/*
 * Five plain EventHandler events for state, cover, paper sensor, paper feed and error, plus
 * CallEvents and a settable CallPrinterStateChangedEvent flag.
 */
using System;

namespace Interfaces.Printers
{
    public interface IPrinterEvents
    {
        event EventHandler PrinterStateChanged;
        event EventHandler CoverStateChanged;
        event EventHandler PaperSensorStateChanged;
        event EventHandler PaperFeed;
        event EventHandler Error;

        void CallEvents();
        bool CallPrinterStateChangedEvent { get; set; }
    }
}
