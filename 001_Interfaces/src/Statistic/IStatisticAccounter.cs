/*
 * Records statistics by type and object id, and records service statistics with optional button,
 * group and multi-context data. It keeps a named variable store and raises payment counts for a
 * set of service statistic ids.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Statistic;

namespace Interfaces.Statistic
{
    public interface IStatisticAccounter
    {
        Dictionary<string, object> Variables { get; }

        void Add(StatisticTypes type, int objectId, decimal value = 0);
        void Add(StatisticEventArgs args);
        /// <summary>
        /// The optional addedStatistic callback receives an int, the same type as the ids that
        /// IncreaseNumberOfPayments accepts.
        /// </summary>
        void AddServiceStatistic(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null,
                                 bool isMultiContext = false, Action<int> addedStatistic = null);

        void AddServiceStatistic(int servId, bool isMultiContext = false, Action<int> addedStatistic = null);
        void AddVariable(string name, object value);
        void RemoveVariable(string name);
        bool HasVariable(string name, object value = null);
        void ClearVariables();
        void IncreaseNumberOfPayments(IEnumerable<int> serviceStatisticIds);
    }
}
