using System;

namespace Utilities.GenCode128
{
    /// <summary>
    /// Code 128 symbol values and their bar patterns (ISO/IEC 15417).
    /// </summary>
    public static class Code128Code
    {
        /// <summary>
        /// Sets a character can be written in. CodeBorC: both sets hold it (ASCII 32..95).
        /// </summary>
        public enum CodeSetAllowed
        {
            CodeA,
            CodeB,
            CodeBorC
        }

        private const int CShift = 98;
        private const int CCodeB = 100;
        private const int CCodeA = 101;
        private const int CStartA = 103;
        private const int CStartB = 104;
        private const int CStop = 106;

        /// <summary>
        /// Widths of bar, space, bar, space, bar, space (the stop symbol ends with one more bar),
        /// in modules, by symbol value.
        /// </summary>
        private static readonly string[] Patterns =
        {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232", "2331112"
        };

        public static CodeSetAllowed CodesetAllowedForChar(int charAscii)
        {
            if (charAscii < 32)
                return CodeSetAllowed.CodeA;
            if (charAscii > 95)
                return CodeSetAllowed.CodeB;
            return CodeSetAllowed.CodeBorC;
        }

        private static bool CharCompatibleWithCodeset(int charAscii, CodeSet currentCodeSet)
        {
            var allowed = CodesetAllowedForChar(charAscii);
            return allowed == CodeSetAllowed.CodeBorC
                   || (allowed == CodeSetAllowed.CodeA && currentCodeSet == CodeSet.CodeA)
                   || (allowed == CodeSetAllowed.CodeB && currentCodeSet == CodeSet.CodeB);
        }

        private static int CodeValueForChar(int charAscii, CodeSet codeSet)
        {
            // In set A the control characters 0..31 follow the 64 printable ones.
            if (codeSet == CodeSet.CodeA && charAscii < 32)
                return charAscii + 64;
            return charAscii - 32;
        }

        /// <summary>
        /// Symbols for one character. A character the current set lacks is shifted when the next
        /// one fits the current set again (or there is none), otherwise the set is switched and
        /// currentCodeSet changes.
        /// </summary>
        public static int[] CodesForChar(int charAscii, int lookAheadAscii, ref CodeSet currentCodeSet)
        {
            if (CharCompatibleWithCodeset(charAscii, currentCodeSet))
                return new[] { CodeValueForChar(charAscii, currentCodeSet) };

            var otherSet = currentCodeSet == CodeSet.CodeA ? CodeSet.CodeB : CodeSet.CodeA;
            if (lookAheadAscii == -1 || CharCompatibleWithCodeset(lookAheadAscii, currentCodeSet))
                return new[] { CShift, CodeValueForChar(charAscii, otherSet) };

            var switchCode = otherSet == CodeSet.CodeA ? CCodeA : CCodeB;
            currentCodeSet = otherSet;
            return new[] { switchCode, CodeValueForChar(charAscii, otherSet) };
        }

        public static int StartCodeForCodeSet(CodeSet codeSet)
        {
            return codeSet == CodeSet.CodeA ? CStartA : CStartB;
        }

        public static int StopCode()
        {
            return CStop;
        }

        /// <summary>
        /// Element widths in modules for a symbol value: bars at even positions, spaces at odd.
        /// </summary>
        public static int[] Widths(int code)
        {
            if (code < 0 || code >= Patterns.Length)
                throw new ArgumentOutOfRangeException(nameof(code));
            return Array.ConvertAll(Patterns[code].ToCharArray(), c => c - '0');
        }
    }
}
