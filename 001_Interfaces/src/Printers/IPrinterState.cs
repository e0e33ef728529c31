/*
 * Exposes PrinterState, the ErrorType and PaperSensorState flags and CoverState, each with text
 * descriptions. It extends IPrinterEvents, so readers of the state also see the change events.
 */
using Interfaces.Printers.Enum;

namespace Interfaces.Printers
{
    public interface IPrinterState : IPrinterEvents
    {
        PrinterState PrinterState { get; }
        ErrorType ErrorType { get; }
        PaperSensorState PaperSensorState { get; }
        CoverState CoverState { get; }

        string PrinterStateDesc { get; }
        string ErrorTypeDescription { get; }

        bool CheckStatus { get; set; }

        /// <summary>
        /// Обновляет состояние принтера
        /// </summary>
        void RefreshPrinterState(PrinterState state);
    }
}
