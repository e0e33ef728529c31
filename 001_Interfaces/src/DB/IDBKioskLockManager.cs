namespace Interfaces.DB
{
    public interface IDBKioskLockManager
    {
    }
}
