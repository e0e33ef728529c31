using System;
using System.Text;

namespace Utilities.Base64Helper
{
    /// <summary>
    /// Text is converted through UTF-8 in both directions.
    /// </summary>
    public static class Base64Helper
    {
        private static readonly char[] _padding = { '=' };

        /// <summary>
        /// Кодирование в Base64 для использования в URL
        /// </summary>
        public static string Base64URLEncode(this string text)
        {
            // Strips '=' padding and swaps '+' and '/' for '-' and '_', which are safe in URLs:
            // "hi" gives "aGk=" and then "aGk".
            return Base64Encode(text).TrimEnd(_padding).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Декодирование из Base64, закодированного для использования в URL
        /// </summary>
        public static string Base64URLDecode(this string base64Text)
        {
            var val = base64Text.Replace('_', '/').Replace('-', '+');
            // Restores padding from the unpadded length: remainder 2 needs "==", 3 needs "=", and
            // 0 needs none. Remainder 1 gets no padding and Convert throws FormatException.
            switch (base64Text.Length % 4)
            {
                case 2:
                    val += "==";
                    break;
                case 3:
                    val += "=";
                    break;
            }

            return Base64Decode(val);
        }

        /// <summary>
        /// Кодирование в Base64
        /// </summary>
        public static string Base64Encode(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Декодирование из Base64
        /// </summary>
        public static string Base64Decode(this string base64Text)
        {
            var base64Bytes = Convert.FromBase64String(base64Text);
            return Encoding.UTF8.GetString(base64Bytes);
        }
    }
}
