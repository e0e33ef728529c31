/*
 * Caches one value made by a factory and lets many threads share it. Get waits while a refresh is
 * running and creates the value on first use. A caller holding a stale copy passes it to
 * RefreshThisValue, which rebuilds the value only if the cached value still equals that copy, so
 * several callers reporting the same stale value cause one factory call.
 */
using System;
using System.Threading;

namespace Utilities.DataStructures
{
    public class ConcurrentItem<T> where T : IEquatable<T>, new()
    {
        private readonly Func<T> _valueFactory;
        /// <summary>
        /// Starts signalled so that Get does not block before any refresh; it is reset only while
        /// the factory runs.
        /// </summary>
        private readonly ManualResetEvent _writeLock = new ManualResetEvent(true);
        private readonly object _refreshLock = new object();
        private T _data;

        public ConcurrentItem(Func<T> valueFactory)
        {
            _valueFactory = valueFactory;
        }

        public T Get()
        {
            _writeLock.WaitOne();

            var currentSettings = _data;

            if (currentSettings == null)
            {
                RefreshThisValue(currentSettings);
            }

            return _data;
        }

        public void RefreshThisValue(T valueToRefresh)
        {
            var refreshVal = valueToRefresh;

            // Skips the refresh when another thread has already replaced the stale value.
            if (_data != null && !_data.Equals(refreshVal))
            {
                return;
            }

            lock (_refreshLock)
            {
                _writeLock.WaitOne();

                try
                {
                    _writeLock.Reset();

                    // Checked again under the lock, because another refresher may have finished
                    // while this thread waited.
                    if (_data == null || _data.Equals(refreshVal))
                    {
                        _data = _valueFactory();
                    }
                }
                finally
                {
                    // Signals again even when the factory throws, so Get callers are not left
                    // blocked.
                    _writeLock.Set();
                }
            }
        }
    }
}
