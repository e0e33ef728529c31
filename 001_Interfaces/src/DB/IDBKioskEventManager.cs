namespace Interfaces.DB
{
    public interface IDBKioskEventManager
    {
    }
}
