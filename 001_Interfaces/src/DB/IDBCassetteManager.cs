using System;

namespace Interfaces.DB
{
    public interface IDBCassetteManager
    {
        void DeleteSentCassettesForPeriod(DateTime dateTime);

        long LastOpenCassetteId { get; }
    }
}
