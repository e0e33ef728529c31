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
    }
}
