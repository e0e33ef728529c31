using System;

namespace Interfaces.DB
{
    public interface IDBCashSnapshotManager
    {
        void DeleteCashBalanceSnapshots(DateTime dateTime);
    }
}
