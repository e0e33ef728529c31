// Stand-in for System.Printing.PrintQueueCollection (the queues a print server lists).
using System.Collections;
using System.Collections.Generic;

namespace System.Printing
{
    public class PrintQueueCollection : PrintSystemObjects, IEnumerable<PrintQueue>
    {
        private readonly List<PrintQueue> _queues;

        internal PrintQueueCollection(IEnumerable<PrintQueue> queues)
        {
            _queues = new List<PrintQueue>(queues);
        }

        public virtual IEnumerator<PrintQueue> GetEnumerator()
        {
            return _queues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
