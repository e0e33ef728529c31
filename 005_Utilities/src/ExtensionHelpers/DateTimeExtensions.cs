using System;

namespace Utilities.ExtensionHelpers
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The same moment with the sub-second part dropped; Kind is kept.
        /// </summary>
        public static DateTime TrimMilliseconds(this DateTime value)
        {
            return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
        }

        /// <summary>
        /// A time of day as "HH:mm", e.g. "07:30".
        /// </summary>
        public static string ToStringHHmm(this TimeSpan value)
        {
            return value.ToString(@"hh\:mm");
        }
    }
}
