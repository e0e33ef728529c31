using System.Runtime.InteropServices;

namespace Garvifen.Terminal.Devices.Validators.CashCode
{
    /// <summary>
    /// One of the 24 five-byte records of the CCNET bill table: the first digit of the
    /// denomination, the three-letter country code and the power of ten.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct CC_BILLTAB_REC
    {
        public byte bDenom;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public char[] szCountryCode;

        public byte bDenomScale;
    }
}
