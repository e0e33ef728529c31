using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Utilities.ExtensionHelpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text converted to T (invariant culture); defaultValue when the text is empty or does
        /// not convert.
        /// </summary>
        public static T GetValueOrDefault<T>(this string text, T defaultValue = default(T))
        {
            if (string.IsNullOrWhiteSpace(text))
                return defaultValue;

            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text.Trim());
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Parses a properties string "key=value;key2=value2;" (';' and '=' inside values escaped as
        /// %3B and %3D). Null or empty text gives an empty dictionary; a later duplicate key wins.
        /// </summary>
        public static Dictionary<string, string> GetParameterDictionary(this string text)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(text))
                return result;

            foreach (var pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = pair.IndexOf('=');
                if (index <= 0)
                    continue;

                result[pair.Substring(0, index)] = pair.Substring(index + 1).Replace("%3B", ";").Replace("%3D", "=");
            }

            return result;
        }

        /// <summary>
        /// The reverse of GetParameterDictionary: "key=value;" for each pair, in the given order.
        /// </summary>
        public static string GetPropsStr(this IEnumerable<KeyValuePair<string, string>> properties)
        {
            var sb = new StringBuilder();
            foreach (var pair in properties)
                sb.Append(pair.Key + "=" + (pair.Value ?? string.Empty).Replace(";", "%3B").Replace("=", "%3D") + ";");
            return sb.ToString();
        }

        /// <summary>
        /// Parses "key:v1,v2;key2:v3" into a dictionary of int lists. Entries that do not parse are
        /// skipped.
        /// </summary>
        public static Dictionary<int, IEnumerable<int>> GetDitctionaryIntIEnumerableInt(this string text)
        {
            var result = new Dictionary<int, IEnumerable<int>>();
            if (string.IsNullOrEmpty(text))
                return result;

            foreach (var entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split(':');
                if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out var key))
                    continue;

                result[key] = parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                      .Select(x => int.TryParse(x.Trim(), out var v) ? (int?)v : null)
                                      .Where(x => x.HasValue)
                                      .Select(x => x.Value)
                                      .ToList();
            }

            return result;
        }

        /// <summary>
        /// The text without prefix when it starts with it (case ignored); otherwise unchanged.
        /// </summary>
        public static string RemovePrefix(this string text, string prefix)
        {
            if (text == null || string.IsNullOrEmpty(prefix))
                return text;
            return text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? text.Substring(prefix.Length) : text;
        }

        public static bool TryParseEnum<T>(this string text, out T value) where T : struct
        {
            return EnumHelper.TryParseEnum(text, out value);
        }

        /// <summary>
        /// The text converted to T (invariant culture); null when the text is empty or does not
        /// convert.
        /// </summary>
        public static T? GetValue<T>(this string text) where T : struct
        {
            return string.IsNullOrWhiteSpace(text) ? null : text.GetValueOrDefault<T?>();
        }

        /// <summary>
        /// Null for an empty text, else the text itself.
        /// </summary>
        public static string ForceNullIfEmpty(this string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        /// <summary>
        /// A payment's properties string (see GetParameterDictionary) as it may be shown to the
        /// client: blacklisted names and empty values are left out, and the card number (and a
        /// 16-digit account number) is masked, e.g. "4111111111111111" as "4111 •••• •••• 1111".
        /// </summary>
        public static Dictionary<string, string> GetMaskedProperties(this string text, IEnumerable<string> blackList)
        {
            var blocked = new HashSet<string>(blackList ?? Enumerable.Empty<string>());
            var result = new Dictionary<string, string>();
            foreach (var pair in text.GetParameterDictionary())
            {
                if (blocked.Contains(pair.Key) || string.IsNullOrEmpty(pair.Value))
                    continue;

                var value = pair.Value;
                if (pair.Key == "card_number" || (pair.Key == "acc_number" && value.Length == 16))
                    value = value.HidePan('\u2022', false, true);
                result.Add(pair.Key, value);
            }

            return result;
        }

        /// <summary>
        /// The text without any occurrence of the character.
        /// </summary>
        public static string RemoveChar(this string text, char character)
        {
            return text?.Replace(character.ToString(), string.Empty);
        }

        /// <summary>
        /// The text, or defaultValue for a null or empty text.
        /// </summary>
        /// <summary>
        /// The name with the extension added, unless it already ends with it: "app" gives
        /// "app.log", "app.log" stays.
        /// </summary>
        public static string AddExtensionIfNotEqual(this string fileName, string extension)
        {
            return fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? fileName : fileName + extension;
        }

        public static string ForceDefaultIfNullOrEmpty(this string text, string defaultValue)
        {
            return string.IsNullOrEmpty(text) ? defaultValue : text;
        }

        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// A Ukrainian phone number without the country code, as shown to the client:
        /// "+38 050 123 45 67" and "0501234567" give "(050) 123-45-67". Anything else gives null.
        /// </summary>
        public static string GetFormattedPhoneWithoutCountryCode(this string phone)
        {
            if (string.IsNullOrEmpty(phone)) return null;
            var digits = new string(phone.Where(char.IsDigit).ToArray());
            if (digits.Length == 12 && digits.StartsWith("38")) digits = digits.Substring(2);
            if (digits.Length != 10 || digits[0] != '0') return null;
            return $"({digits.Substring(0, 3)}) {digits.Substring(3, 3)}-{digits.Substring(6, 2)}-{digits.Substring(8, 2)}";
        }
    }
}
