using System;
using Garvifen.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBCassetteManager
    {
        void DeleteSentCassettesForPeriod(DateTime dateTime);

        long LastOpenCassetteId { get; }

        /// <summary>The oldest removed cassette (or partial encashment) not reported to the server yet; null when none.</summary>
        Cassette RemovedCassette { get; }

        void MarkCassetteRemovedAsSent(long cassId);
    }
}
