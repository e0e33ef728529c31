using System;

namespace Interfaces.Printers.Enum
{
    /// <summary>
    /// Unknown is the zero value; NoError (2) and None (12) are distinct members.
    /// </summary>
    [Flags]
    public enum ErrorState
    {
        Unknown = 0,
        Other = 1,
        NoError = 2,
        LowPaper = 3,
        NoPaper = 4,
        LowToner = 5,
        NoToner = 6,
        DoorOpen = 7,
        Jammed = 8,
        Offline = 9,
        ServiceRequested = 10,
        OutputBinFull = 11,
        None = 12,
        // Names the callers use for the same states; Paused and TrayMissing have no number above.
        PrinterOK = NoError,
        PrinterOutofPaper = NoPaper,
        PrinterDoorOpen = DoorOpen,
        PrinterOffline = Offline,
        PrinterPaused = 13,
        PrinterTrayMissing = 14,
    }
}
