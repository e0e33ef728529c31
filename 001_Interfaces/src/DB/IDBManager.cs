namespace Interfaces.DB
{
    public interface IDBManager
    {
    }
}
