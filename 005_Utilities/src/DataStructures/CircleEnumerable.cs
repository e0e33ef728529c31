/*
 * Lets a foreach run through an array in a circle, starting after startItem, by handing out
 * CircleEnumerator instances.
 */
using System.Collections;
using System.Collections.Generic;

namespace Utilities.DataStructures
{
    public class CircleEnumerable<T> : IEnumerable<T>
    {
        public CircleEnumerable(T[] items, T startItem = default(T))
        {
            _items = items;
            _startItem = startItem;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // A new enumerator on each call, so each foreach starts over from the item after
            // startItem.
            return new CircleEnumerator<T>(_items, _startItem);	
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly T[] _items;
        private readonly T _startItem;
    }
}
