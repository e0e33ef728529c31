namespace Interfaces.DB
{
    public interface IDBKioskLockManager
    {
        int CloseAllKioskLocks();

        void InsertKioskLock(long kioskLockId, int servId);

        /// <summary>
        /// Takes the lock id as a double, while InsertKioskLock takes a long.
        /// </summary>
        void MarkKioskLockNeedToClose(double kioskLoskId);
    }
}
