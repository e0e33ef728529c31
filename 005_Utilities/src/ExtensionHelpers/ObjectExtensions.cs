using System.Collections.Generic;

namespace Utilities.ExtensionHelpers
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// ToString() of the value, or null for null.
        /// </summary>
        public static string SafeString(this object value)
        {
            return value?.ToString();
        }

        /// <summary>
        /// The value, or defaultValue when the value is its type's default (0 for an int).
        /// </summary>
        public static T ForceDefaultIfDefault<T>(this T value, T defaultValue)
        {
            return EqualityComparer<T>.Default.Equals(value, default(T)) ? defaultValue : value;
        }

        /// <summary>
        /// The value converted to T (a variable's text "2" gives 2), or defaultValue when the value
        /// is null or does not convert.
        /// </summary>
        public static T GetObjValueOrDefault<T>(this object value, T defaultValue)
        {
            if (value == null)
                return defaultValue;
            if (value is T typed)
                return typed;

            try
            {
                return (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }
    }
}
