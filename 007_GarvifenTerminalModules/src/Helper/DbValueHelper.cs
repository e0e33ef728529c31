using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

namespace Garvifen.Terminal.Modules.Helper
{
    /// <summary>
    /// Reading helpers for the database layer: NULL-safe typed column and scalar reads, dictionary
    /// look-ups that give the default for a missing key, and column lists for SELECT.
    /// </summary>
    internal static class DbValueHelper
    {
        /// <summary>
        /// The column's value converted to T; NULL (and a missing column) gives default(T).
        /// </summary>
        public static T SafeValue<T>(this IDataRecord record, string name)
        {
            int ordinal;
            try
            {
                ordinal = record.GetOrdinal(name);
            }
            catch (IndexOutOfRangeException)
            {
                return default(T);
            }

            if (record.IsDBNull(ordinal))
                return default(T);

            return ConvertTo<T>(record.GetValue(ordinal));
        }

        /// <summary>
        /// The value under key, or default(TValue) when the dictionary is null or lacks the key.
        /// </summary>
        public static TValue SafeValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            if (dictionary == null || key == null || !dictionary.TryGetValue(key, out value))
                return default(TValue);
            return value;
        }

        /// <summary>
        /// A scalar result converted to T; null and DBNull give default(T).
        /// </summary>
        public static T SafeObjValue<T>(this object value)
        {
            if (value == null || value is DBNull)
                return default(T);
            return ConvertTo<T>(value);
        }

        /// <summary>
        /// "alias.[c1] AS [c1], alias.[c2] AS [c2]" for a SELECT list, so each column reads back
        /// under its own name.
        /// </summary>
        public static string QueryForSafeReading(string alias, params string[] columns)
        {
            return string.Join(", ", columns.Select(c => $"{alias}.[{c}] AS [{c}]"));
        }

        public static string QueryForSafeOrderBy(string alias, string column)
        {
            return $"{alias}.[{column}]";
        }

        /// <summary>
        /// Null in place of the type's default value (0 for an id), so it is stored as NULL.
        /// </summary>
        public static T? ForceNullIfDefault<T>(this T? value) where T : struct
        {
            return value.HasValue && value.Value.Equals(default(T)) ? null : value;
        }

        private static T ConvertTo<T>(object value)
        {
            if (value is T typed)
                return typed;

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

            if (type.IsEnum)
                return (T)Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(DateTime) && value is string text)
                return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool) && value is string flag)
                return (T)(object)(flag == "1" || flag.Equals("true", StringComparison.OrdinalIgnoreCase));
            if (type == typeof(Guid))
                return (T)(object)(value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString()));
            if (type == typeof(string))
                return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(byte[]) && value is string s)
                return (T)(object)System.Text.Encoding.UTF8.GetBytes(s);

            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
