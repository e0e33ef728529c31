namespace Interfaces.DB
{
    public interface IDBCashSnapshotManager
    {
    }
}
