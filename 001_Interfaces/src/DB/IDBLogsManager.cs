namespace Interfaces.DB
{
    public interface IDBLogsManager
    {
    }
}
