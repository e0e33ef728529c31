/*
 * Lists printer conditions as explicit values 1 to 19. No member has the value 0, so a default or
 * uninitialised WinPrinterState holds 0, which matches no name.
 */
using System;

namespace Interfaces.Printers.Enum
{
    public enum WinPrinterState
    {
        Paused = 1,
        Error = 2,
        PendingDeletion = 3,
        PaperJam = 4,
        PaperOut = 5,
        ManualFeed = 6,
        PaperProblem = 7,
        Offline = 8,
        IOActive = 9,
        Busy = 10,
        Printing = 11,
        OutputBinFull = 12,
        NotAvailable = 13,
        Waiting = 14,
        Processing = 15,
        Initialization = 16,
        WarmingUp = 17,
        TonerLow = 18,
        NoToner = 19
    }
}
