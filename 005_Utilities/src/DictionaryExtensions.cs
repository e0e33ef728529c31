using System.Collections.Generic;

namespace Utilities
{
    public static class DictionaryExtensions
    {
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
