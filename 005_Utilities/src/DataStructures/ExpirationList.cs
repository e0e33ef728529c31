/*
 * Keeps values with individual lifetimes in a list of ExpirationItem.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utilities.DataStructures
{
    /// <summary>
    /// Values that each expire the minutes given to Add (CacheExpirationTimeMinutes unless given)
    /// after being added. Expired entries are purged before most reads and writes.
    /// </summary>
    public class ExpirationList<T>
    {
        public List<ExpirationItem<T>> GetAll()
        {
            // Returns the internal list itself without purging first, so it may hold expired
            // items, and changes made to it change this list.
            return _storage;
        }

        public List<T> GetValues()
        {
            RemoveExpired();
            return _storage.Select(x=>x.Value).ToList();
        }

        public void Add(T value, int expirationTimeMinutes = PersonalAreaConstants.CacheExpirationTimeMinutes)
        {
            RemoveExpired();

            // The initializer assigns ExpirationTimeMinutes before Value, so the expiry is
            // computed with the given minutes: Add(x, 5) expires five minutes from now.
            _storage.Add(new ExpirationItem<T>
            {
                ExpirationTimeMinutes = expirationTimeMinutes,
                Value = value
            });
        }

        public bool Any()
        {
            RemoveExpired();

            return _storage.Any(x=>x.IsValid());
        }

        public bool Contains(T item)
        {
            RemoveExpired();
            // Equality uses the stored value's Equals, so the check holds for equal values, not
            // only for the same reference.
            return _storage.Any(t => t.Value.Equals(item));
        }

        public void Clear()
        {
            _storage.Clear();
        }

        public void Remove(T item)
        {
            RemoveExpired();
            // Removes every entry equal to item, not just the first.
            _storage.RemoveAll(v=>v.Value.Equals(item));
        }

        private void RemoveExpired()
        {
            _storage.RemoveAll(x=> !x.IsValid());
        }

        private readonly List<ExpirationItem<T>> _storage = new List<ExpirationItem<T>>();
    }
}
