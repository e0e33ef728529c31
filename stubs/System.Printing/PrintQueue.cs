// Stand-in for System.Printing.PrintQueue: a queue of the stand-in spooler (see LocalPrintServer). Its status is
// what the device reports; it stays None until a test sets it.
namespace System.Printing
{
    public class PrintQueue : PrintSystemObject
    {
        public override string Name { get; set; }

        public PrintDriver QueueDriver { get; set; }

        public PrintPort QueuePort { get; set; }

        public PrintQueueStatus QueueStatus { get; set; }

        public bool IsOffline => (QueueStatus & PrintQueueStatus.Offline) != 0;

        public int NumberOfJobs { get; set; }

        /// <summary>
        /// Drops every job waiting in the queue.
        /// </summary>
        public void Purge()
        {
            NumberOfJobs = 0;
        }
    }
}
