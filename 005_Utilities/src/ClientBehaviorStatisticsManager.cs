using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.Statistic;
using log4net;

namespace Utilities
{
    /// <summary>
    /// Client behaviour statistics: each action of the client within a statistics session is
    /// written to the statistics log.
    /// </summary>
    public static class ClientBehaviorStatisticsManager
    {
        private static readonly ILog Logger = LogManager.GetLogger("ClientBehaviorStatistics");

        public static void AddClientBehaviorStatistics(long sessionId, BehaviorAction action, Dictionary<string, object> data = null)
        {
            var details = data == null ? string.Empty : string.Join(", ", data.Select(x => $"{x.Key}={x.Value}"));
            Logger.InfoFormat("Сесія {0}: {1} {2}", sessionId, action, details);
        }
    }
}
