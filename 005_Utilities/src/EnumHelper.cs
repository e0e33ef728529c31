using System;

namespace Utilities
{
    public static class EnumHelper
    {
        /// <summary>
        /// Parses a member name (case ignored, surrounding spaces and NULs trimmed). On failure
        /// value is default(T) and false is returned.
        /// </summary>
        public static bool TryParseEnum<T>(string text, out T value) where T : struct
        {
            value = default(T);
            if (string.IsNullOrEmpty(text))
                return false;
            return Enum.TryParse(text.Trim(' ', '\0'), true, out value) && Enum.IsDefined(typeof(T), value);
        }

        /// <summary>
        /// True when every bit of flag is set in value.
        /// </summary>
        public static bool HasFlag<T>(T value, T flag) where T : struct
        {
            var bits = Convert.ToInt64(flag);
            return (Convert.ToInt64(value) & bits) == bits;
        }
    }
}
