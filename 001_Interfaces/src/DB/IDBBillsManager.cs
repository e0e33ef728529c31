namespace Interfaces.DB
{
    public interface IDBBillsManager
    {
    }
}
