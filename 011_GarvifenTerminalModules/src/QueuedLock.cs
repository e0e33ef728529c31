/*
 * Provides a first-in-first-out lock. Enter takes a ticket under a monitor and waits until the
 * serving counter reaches it. Exit advances that counter and wakes all waiters, and both counters
 * reset once every issued ticket has been served. The monitor object is static, so all instances
 * share it. The lock is not reentrant: a second Enter on the same thread waits forever.
 */
using System.Threading;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// Синхронизатор доступа. Класс описывает очередь блокировок доступа к объекту.
    /// </summary>
    public sealed class QueuedLock
    {
        private readonly static object InnerLock = new object();
        private volatile int _ticketsCount;
        private volatile int _ticketToRide = 1;

        public void Enter()
        {
            Monitor.Enter(InnerLock);
            int myTicket = Interlocked.Increment(ref _ticketsCount);
            try
            {
                while (myTicket != _ticketToRide)
                {
                    Monitor.Wait(InnerLock);
                }
            }
            finally
            {
                Monitor.Exit(InnerLock);
            }
        }
        public void Exit()
        {
            Monitor.Enter(InnerLock);
            try
            {
                _ticketToRide++;
                if (_ticketToRide > _ticketsCount)
                {
                    _ticketsCount = 0;
                    _ticketToRide = 1;
                }
                Monitor.PulseAll(InnerLock);
            }
            finally
            {
                Monitor.Exit(InnerLock);
            }

        }
    }
}
