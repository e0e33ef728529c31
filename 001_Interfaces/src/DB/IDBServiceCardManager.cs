namespace Interfaces.DB
{
    public interface IDBServiceCardManager
    {
    }
}
