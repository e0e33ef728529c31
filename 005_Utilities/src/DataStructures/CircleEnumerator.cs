/*
 * Walks an array once, starting just after stopItem, wrapping to index 0 and stopping before
 * stopItem, which is never yielded. Example: for [a, b, c] with stopItem b, _position starts at 1
 * and _endPosition is 0, so MoveNext yields c, then wraps and yields a, then returns false. When
 * stopItem is not in the array, the items are yielded once in plain order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utilities.DataStructures
{
    public class CircleEnumerator<T> : IEnumerator<T>
    {
        public CircleEnumerator(T[] items, T stopItem = default(T))
        {
            if (items == null)
                throw new ArgumentNullException();
            _items = items;

            _position = Array.IndexOf(_items, stopItem);
            // Null end position marks the not-found case, in which MoveNext never wraps.
            _endPosition = _position == -1 ? null : (int?)(_position - 1);
        }

        public T Current
        {
            get
            {
                if (_position == -1 || _position >= _items.Length)
                    throw new ArgumentException();
                return _items[_position];
            }
        }

        object IEnumerator.Current { get { return Current; } }

        public bool MoveNext()
        {
            // At the last index, a found stopItem sends the enumeration back to index -1 so the
            // next step lands on index 0.
            if (_position == _items.Length - 1 && _endPosition.HasValue)
                Reset();
            if (_endPosition.HasValue && _position == _endPosition.Value)
                return false;
            if (_position < _items.Length - 1)
            {
                _position++;
                return true;
            }
            return false;
        }

        public void Reset() { _position = -1; }

        public void Dispose() { }

        private readonly T[] _items;
        private readonly int? _endPosition;
        private int _position = -1;
    }
}
