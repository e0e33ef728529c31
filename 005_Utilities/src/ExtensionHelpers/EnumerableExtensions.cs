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

        /// <summary>
        /// Runs the action for every item in parallel and returns when all are done.
        /// </summary>
        public static void ParallelForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            System.Threading.Tasks.Parallel.ForEach(items, action);
        }

        /// <summary>
        /// The number of items; 0 for null.
        /// </summary>
        public static int SafeCount<T>(this IEnumerable<T> items)
        {
            return items?.Count() ?? 0;
        }

        /// <summary>
        /// Removes every item that matches; returns how many were removed.
        /// </summary>
        public static int RemoveWhere<T>(this ICollection<T> items, Func<T, bool> predicate)
        {
            var matches = items.Where(predicate).ToList();
            foreach (var item in matches)
                items.Remove(item);
            return matches.Count;
        }

        /// <summary>
        /// At most length characters from startIndex, never past the end of the text: "12345"
        /// with (0, 4) gives "1234", with (3, 4) gives "45", with (7, 4) gives "".
        /// </summary>
        public static string SafeSubstring(this string text, int startIndex, int length)
        {
            if (text == null)
                return null;
            if (startIndex >= text.Length)
                return string.Empty;
            return text.Substring(startIndex, Math.Min(length, text.Length - startIndex));
        }

        /// <summary>
        /// The item at index, or defaultValue when there is no list or no such index.
        /// </summary>
        public static T GetIndexValue<T>(this IList<T> items, int index, T defaultValue = default(T))
        {
            return items != null && index >= 0 && index < items.Count ? items[index] : defaultValue;
        }

        /// <summary>
        /// Adds the items one by one, in their order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// The value under key, or the type's default when the dictionary or the key is null or the key is missing.
        /// </summary>
        public static TValue SafeValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary != null && key != null && dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
