/*
 * Wraps a value with an expiry time computed from ExpirationTimeMinutes each time the value is
 * assigned.
 */
using System;

namespace Utilities.DataStructures
{
    public class ExpirationItem<T>
    {
        /// <summary>
        /// Stays at DateTime.MinValue until Value is first set, so a new item counts as expired.
        /// </summary>
        private DateTime _expirationTime;
        private T _value;

        // Read when Value is assigned, so it is set before Value.
        public int ExpirationTimeMinutes { get; set; } = PersonalAreaConstants.CacheExpirationTimeMinutes;

        public T Value
        {
            get
            {
                // Expired items read as default(T); reading does not extend the lifetime.
                if (!IsValid())
                    return default(T);
                return _value;
            }
            set
            {
                _value = value;
                RefreshExpirationTime();
            }
        }

        public bool IsValid()
        {
            return _expirationTime >= DateTime.Now;
        }

        public void RefreshExpirationTime()
        {
            _expirationTime = DateTime.Now.AddMinutes(ExpirationTimeMinutes);
        }
    }
}
