using System;
using System.Text;
using System.Xml.Linq;
using System.Globalization;

namespace Utilities.ExtensionHelpers
{
    public static class XMLHelpers
    {
        /// <summary>
        /// Returns String.Empty, not null, for a missing element, so conversions can be chained
        /// without a null check; Value is the concatenated text of the element and all its
        /// descendants.
        /// </summary>
        public static string ToStringValue(this XElement source)
        {
            if (source == null)
                return String.Empty;

            return source.Value;
        }
        /// <summary>
        /// The same null rule applied to attributes.
        /// </summary>
        public static string ToStringValue(this XAttribute source)
        {
            if (source == null)
                return String.Empty;

            return source.Value;
        }
        public static int ToIntValue(this XElement source)
        {
            return ToStringValue(source).ToInt();
        }
        public static decimal ToDecimalValue(this XElement source)
        {
            return ToStringValue(source).SafeDecimal();
        }
        public static int? ToNullableIntValue(this XElement source)
        {
            return ToStringValue(source).ToNullableInt();
        }
        public static int ToIntValue(this XElement source, int defaultValue)
        {
            return ToStringValue(source).ToInt(defaultValue);
        }
        public static int ToIntValue(this XAttribute source)
        {
            return ToStringValue(source).ToInt();
        }
        public static int ToIntValue(this XAttribute source, int defaultValue)
        {
            return ToStringValue(source).ToInt(defaultValue);
        }
        public static float ToSingle(this XElement source)
        {
            float v;
            // Parses with the current culture and default number styles; a missing element or
            // unparsable text gives 0, which cannot be told apart from a real zero.
            if (source != null && float.TryParse(ToStringValue(source), out v))
                return v;
            return 0;
        }
        public static float? ToNullableSingleValue(this XElement source, CultureInfo culture = null)
        {
            float v;
            // A null culture makes TryParse use the current culture; AllowThousands lets "1,234.5"
            // parse as 1234.5 under the invariant culture, and failure gives null rather than 0.
            if (source != null && float.TryParse(ToStringValue(source), NumberStyles.Float | NumberStyles.AllowThousands, culture, out v))
                return v;
            return null;
        }
        public static double ToDoubleValue(this XElement source)
        {
            return ToStringValue(source).ToDouble();
        }
        public static double ToDoubleValue(this XElement source, double defaultValue)
        {
            return ToStringValue(source).ToDouble(defaultValue);
        }
        public static double? ToNullableDoubleValue(this XElement source)
        {
            return ToStringValue(source).ToNullableDouble();
        }
        public static decimal? ToNullableDecimalValue(this XElement source)
        {
            return ToStringValue(source).ToNullableDecimal();
        }
        public static DateTime ToDateTimeValue(this XElement source, string dateTimeFormat = null)
        {
            return ToStringValue(source).ToDateTime(dateTimeFormat);
        }
        public static byte[] ToByteArray(this XElement source, Encoding enc = null)
        {
            // A missing element becomes an empty string before encoding, and enc is passed on as
            // given, null included.
            return source.ToStringValue().ToByteArray(enc);
        }
        public static DateTime? ToNullableDateTimeValue(this XElement source, string dateTimeFormat = null)
        {
            // A missing element gives null before any parsing, instead of handing an empty string
            // to the date converter.
            if (source == null)
                return null;
            return source.Value.ToNullableDateTime(dateTimeFormat);
        }
        public static bool ToBooleanValue(this XElement source)
        {
            // A missing element reads as false; how the text is parsed is left to the ToBoolean
            // helper.
            if (source == null)
                return false;
            return source.Value.ToBoolean();
        }
        public static bool ToBooleanValue(this XAttribute source)
        {
            // Same rule for attributes: a missing attribute reads as false.
            if (source == null)
                return false;
            return source.Value.ToBoolean();
        }
    }
}
