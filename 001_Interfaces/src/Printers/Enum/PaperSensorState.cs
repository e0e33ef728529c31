/*
 * Combinable paper sensor bits: near end 0x1, out 0x2, paper in presenter 0x4 and jam 0x8, so for
 * example 0x1 | 0x4 gives 0x5. Normal is 0, so HasFlag(Normal) is always true.
 */
using System;

namespace Interfaces.Printers.Enum
{

    [Flags]
    public enum PaperSensorState
    {
        PaperSensorStateNormal = 0x0,
        PaperSensorStatePaperNearEnd = 0x1,
        PaperSensorStatePaperOut = 0x2,
        PaperSensorStatePaperInPresenter = 0x4,
        // Names the callers use for the same bits.
        None = PaperSensorStateNormal,
        Ok = PaperSensorStateNormal,
        Ready = PaperSensorStateNormal,
        Near = PaperSensorStatePaperNearEnd,
        PaperNearEnd = PaperSensorStatePaperNearEnd,
        LowPaper = PaperSensorStatePaperNearEnd,
        Nopaper = PaperSensorStatePaperOut,
        NoPaper = PaperSensorStatePaperOut,
        PaperEnd = PaperSensorStatePaperOut,
        PaperInPresenter = PaperSensorStatePaperInPresenter,
        PaperJam = 0x8,
    }
}
