using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dispatcher.Collections
{
    /// <summary>
    /// A list that keeps only the last Limit items: adding one more drops the oldest (the graphs
    /// of the service menu's performance counters).
    /// </summary>
    public class LimitedCollection<T> : ObservableCollection<T>
    {
        public int Limit { get; set; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            while (Limit > 0 && Count > Limit)
                RemoveItem(0);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }
    }
}
