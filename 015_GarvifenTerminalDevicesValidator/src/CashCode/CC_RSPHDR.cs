using System.Runtime.InteropServices;

namespace Garvifen.Terminal.Devices.Validators.CashCode
{
    /// <summary>
    /// Head of a CCNET answer frame: SYNC, ADR, LNG (whole frame, CRC included). Data and the
    /// CRC16 follow it, so a frame carries len - 5 data bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CC_RSPHDR
    {
        public byte sync;
        public byte addr;
        public byte len;
    }
}
