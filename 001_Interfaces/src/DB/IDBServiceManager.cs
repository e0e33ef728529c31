namespace Interfaces.DB
{
    public interface IDBServiceManager
    {
    }
}
