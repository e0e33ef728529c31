using System.Runtime.InteropServices;

namespace Garvifen.Terminal.Devices.Validators.CashCode
{
    /// <summary>
    /// Head of a CCNET command frame: SYNC, ADR, LNG (whole frame, CRC included), CMD. Data and
    /// the CRC16 follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CC_CMDHDR
    {
        public byte sync;
        public byte addr;
        public byte len;
        public byte cmd;
    }
}
