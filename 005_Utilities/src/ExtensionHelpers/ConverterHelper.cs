using System;
using System.Globalization;
using System.Text;
using Garvifen.BusinessObjects;

namespace Utilities.ExtensionHelpers
{
    /// <summary>
    /// Conversions of text and loosely typed values that never throw: text that does not parse
    /// gives the default (or null). Numbers take either ',' or '.' as the decimal mark.
    /// </summary>
    public static class ConverterHelper
    {
        /// <summary>
        /// Culture that amounts are shown in: the interface's default language.
        /// </summary>
        public static CultureInfo Culture { get; } = CultureInfo.GetCultureInfo("uk-UA");

        private static string Normalize(string value)
        {
            return value?.Trim().Replace(" ", string.Empty).Replace(',', '.');
        }

        public static int ToInt(this string value, int defaultValue = 0)
        {
            int result;
            return int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static byte? ToNullableByte(this string value)
        {
            byte result;
            return byte.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (byte?)null;
        }

        public static int? ToNullableInt(this string value)
        {
            int result;
            return int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (int?)null;
        }

        public static long? ToNullableLong(this object value)
        {
            long result;
            return long.TryParse(value?.ToString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (long?)null;
        }

        public static double ToDouble(this string value, double defaultValue = 0)
        {
            return ToNullableDouble(value) ?? defaultValue;
        }

        public static double? ToNullableDouble(this string value)
        {
            double result;
            return double.TryParse(Normalize(value), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : (double?)null;
        }

        /// <summary>
        /// 0 for text that is not a number.
        /// </summary>
        public static decimal SafeDecimal(this string value)
        {
            return ToNullableDecimal(value) ?? 0m;
        }

        public static decimal? ToNullableDecimal(this string value)
        {
            decimal result;
            return decimal.TryParse(Normalize(value), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : (decimal?)null;
        }

        /// <summary>
        /// A variable's value (any object) as a number, or null when it is null or not a number.
        /// </summary>
        public static decimal? ToNullabeDecimal(this object value)
        {
            return value is decimal number ? number : ToNullableDecimal(value?.ToString());
        }

        /// <summary>
        /// The variable's value as a number, or null when it has none or it is not a number.
        /// </summary>
        public static decimal? ToNullableDecimal(this Variable variable)
        {
            return variable?.Value is decimal ? (decimal)variable.Value : ToNullableDecimal(variable?.Value?.ToString());
        }

        /// <summary>
        /// True for true itself, "true" in any case and "1"; false for everything else.
        /// </summary>
        public static bool ToBoolean(this object value)
        {
            if (value is bool)
                return (bool)value;
            var text = value?.ToString().Trim();
            bool result;
            return bool.TryParse(text, out result) ? result : text == "1";
        }

        /// <summary>
        /// Reads the text with dateTimeFormat when one is given, else in any common form;
        /// DateTime.MinValue when it does not parse.
        /// </summary>
        public static DateTime ToDateTime(this string value, string dateTimeFormat = null)
        {
            return ToNullableDateTime(value, dateTimeFormat) ?? DateTime.MinValue;
        }

        public static DateTime? ToNullableDateTime(this string value, string dateTimeFormat = null)
        {
            DateTime result;
            var parsed = string.IsNullOrEmpty(dateTimeFormat)
                ? DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                : DateTime.TryParseExact(value, dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            return parsed ? result : (DateTime?)null;
        }

        /// <summary>
        /// Time of day written in a date format such as "HH:mm", or defaultValue.
        /// </summary>
        public static TimeSpan GetTimespanOrDefault(this string value, string format, TimeSpan defaultValue)
        {
            DateTime result;
            return DateTime.TryParseExact(value?.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                ? result.TimeOfDay
                : defaultValue;
        }

        /// <summary>
        /// Date written in format (such as "MM.dd", which takes the current year), or defaultValue.
        /// </summary>
        public static DateTime GetDateOrDefault(this string value, string format, DateTime defaultValue)
        {
            DateTime result;
            return DateTime.TryParseExact(value?.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                ? result
                : defaultValue;
        }

        /// <summary>
        /// An amount as the amount inputs show it: "1234.50".
        /// </summary>
        public static string ToMoneyString(this decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text's bytes in enc, UTF-8 when none is given.
        /// </summary>
        public static byte[] ToByteArray(this string value, Encoding enc = null)
        {
            return (enc ?? Encoding.UTF8).GetBytes(value ?? string.Empty);
        }
    }
}
