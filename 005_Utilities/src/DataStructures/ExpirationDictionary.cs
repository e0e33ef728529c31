/*
 * Maps string keys to values that expire a set time after they are stored, and returns default(T)
 * for empty, missing or expired keys.
 */
using System.Collections.Generic;
using Utilities.ExtensionHelpers;

namespace Utilities.DataStructures
{
    public class PersonalAreaConstants
    {
        /// <summary>
        /// Default lifetime of an ExpirationItem, counted from the last assignment of its Value.
        /// </summary>
        public const int CacheExpirationTimeMinutes = 10;
    }

    public class ExpirationDictionary<T>
    {
        public T Get(string key)
        {
            if (string.IsNullOrEmpty(key))
                return default(T);

            if (!_storage.ContainsKey(key))
                return default(T);

            var item = _storage[key];
            // An expired entry is never returned; finding one triggers a pass over the whole
            // dictionary with a predicate that selects every expired entry.
            if (item.IsValid())
                return item.Value;

            _storage.RemoveWhere(i => !i.Value.IsValid());
            return default(T);
        }

        public void Add(string key, T value)
        {
            if (string.IsNullOrEmpty(key))
                return;

            // Overwrites any existing entry, and assigning Value restarts the lifetime, giving the
            // default 10 minutes from now.
            _storage[key] = new ExpirationItem<T>
                            {
                                Value = value
                            };
        }

        public void Clear()
        {
            _storage.Clear();
        }

        private readonly Dictionary<string, ExpirationItem<T>> _storage = new Dictionary<string, ExpirationItem<T>>();
    }
}
