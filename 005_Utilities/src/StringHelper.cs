using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Masking of card numbers and other private values for screens, receipts and logs, and
    /// splitting of list settings.
    /// </summary>
    public static class StringHelper
    {
        private static readonly char[] DefaultSeparators = { ',', ';' };

        /// <summary>
        /// The card number with its middle masked: the first six (showFirstSix) or four digits and
        /// the last four stay; groupByFour writes it in groups of four.
        /// </summary>
        public static string HidePan(this string pan, char mask = '*', bool showFirstSix = true, bool groupByFour = false)
        {
            if (string.IsNullOrEmpty(pan))
                return pan;
            var head = showFirstSix ? 6 : 4;
            var masked = pan.Length <= head + 4
                ? pan
                : pan.Substring(0, head) + new string(mask, pan.Length - head - 4) + pan.Substring(pan.Length - 4);
            return groupByFour ? Group(masked, 4) : masked;
        }

        /// <summary>
        /// The card number with everything after its first six digits (the BIN) masked.
        /// </summary>
        public static string HideEndPan(this string pan, char mask = '*')
        {
            if (string.IsNullOrEmpty(pan) || pan.Length <= 6)
                return pan;
            return pan.Substring(0, 6) + new string(mask, pan.Length - 6);
        }

        /// <summary>
        /// The text with its middle masked; a quarter of it (at least one character) stays at each
        /// end. "Ivanenko" gives "Iv****ko".
        /// </summary>
        public static string HideMiddle(this string text, char mask = '*')
        {
            if (string.IsNullOrEmpty(text) || text.Length < 3)
                return text;
            var keep = Math.Max(1, text.Length / 4);
            return text.Substring(0, keep) + new string(mask, text.Length - 2 * keep) + text.Substring(text.Length - keep);
        }

        /// <summary>
        /// The trimmed, non-empty items of a list written as "a, b; c"; null gives an empty list.
        /// </summary>
        public static List<string> GetList(this string text, char[] separators = null)
        {
            if (string.IsNullOrEmpty(text))
                return new List<string>();
            return text.Split(separators ?? DefaultSeparators, StringSplitOptions.RemoveEmptyEntries)
                       .Select(o => o.Trim())
                       .Where(o => o.Length > 0)
                       .ToList();
        }

        /// <summary>
        /// The items of such a list as a set; null gives an empty set.
        /// </summary>
        public static HashSet<string> GetHashSet(this string text, char[] separators = null)
        {
            return new HashSet<string>(text.GetList(separators));
        }

        private static string Group(string text, int size)
        {
            var result = new StringBuilder();
            for (var i = 0; i < text.Length; i += size)
            {
                if (i > 0)
                    result.Append(' ');
                result.Append(text, i, Math.Min(size, text.Length - i));
            }
            return result.ToString();
        }
    }
}
