// Stand-ins for System.Printing.PrintServer and LocalPrintServer: the spooler of this machine, holding the queues
// installed with InstallPrintQueue for as long as the process runs.
using System.Collections.Generic;

namespace System.Printing
{
    public class PrintServer : PrintSystemObject
    {
        internal static readonly List<PrintQueue> Queues = new List<PrintQueue>();

        public PrintQueueCollection GetPrintQueues(EnumeratedPrintQueueTypes[] enumerationFlag)
        {
            lock (Queues)
            {
                return new PrintQueueCollection(Queues);
            }
        }
    }

    public sealed class LocalPrintServer : PrintServer
    {
        /// <summary>
        /// A queue of this name replaces an earlier one.
        /// </summary>
        public PrintQueue InstallPrintQueue(string printQueueName, string driverName, string[] portNames, string printProcessorName, PrintQueueAttributes printQueueAttributes)
        {
            var queue = new PrintQueue
            {
                Name = printQueueName,
                QueueDriver = new PrintDriver { Name = driverName },
                QueuePort = new PrintPort { Name = portNames != null && portNames.Length > 0 ? portNames[0] : null }
            };
            lock (Queues)
            {
                Queues.RemoveAll(o => string.Equals(o.Name, printQueueName, StringComparison.OrdinalIgnoreCase));
                Queues.Add(queue);
            }
            return queue;
        }
    }
}
