// Stand-in for ITLlib.CHelpers: the byte conversions SSP data needs (little-endian numbers,
// ASCII currency codes), done for real.
using System;
using System.Text;

namespace ITLlib
{
    public static class CHelpers
    {
        public static int ConvertBytesToInt32(byte[] bytes, int index) => BitConverter.ToInt32(bytes, index);

        public static short ConvertBytesToInt16(byte[] bytes, int index) => BitConverter.ToInt16(bytes, index);

        public static uint ConvertByteArrayToUInt32(byte[] bytes, int index) => BitConverter.ToUInt32(bytes, index);

        public static byte[] ConvertIntToBytes(int value) => BitConverter.GetBytes(value);

        public static string ConvertByteArrayToAsciiStr(byte[] bytes, int index, int count) =>
            Encoding.ASCII.GetString(bytes, index, count);

        public static byte[] ConvertAsciiStrToByteArray(string text) => Encoding.ASCII.GetBytes(text);
    }
}
