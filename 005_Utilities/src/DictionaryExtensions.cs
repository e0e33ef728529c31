using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Both hold the same keys with the same values, keys in ignoredKeys aside.
        /// </summary>
        public static bool AreEqualByValues(this IDictionary<string, string> first, IDictionary<string, string> second, ICollection<string> ignoredKeys = null)
        {
            Func<string, bool> compared = key => ignoredKeys == null || !ignoredKeys.Contains(key);
            var firstKeys = first.Keys.Where(compared).ToList();
            if (firstKeys.Count != second.Keys.Count(compared))
                return false;
            return firstKeys.All(key => second.TryGetValue(key, out var value) && value == first[key]);
        }

        /// <summary>
        /// Adds the key, or replaces the value it already has.
        /// </summary>
        public static void AddWithReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Adds the pair only when the key is absent; returns whether it was added.
        /// </summary>
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                return false;
            dictionary.Add(key, value);
            return true;
        }
    }
}
