using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities.ExtensionHelpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items joined by separator; null gives an empty string.
        /// </summary>
        public static string AggregatedStringWithSeparator<T>(this IEnumerable<T> items, string separator)
        {
            return items == null ? string.Empty : string.Join(separator, items);
        }

        public static void Foreach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// True for null or for a sequence without elements.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static Queue<T> ToQueue<T>(this IEnumerable<T> items)
        {
            return new Queue<T>(items);
        }
    }
}
