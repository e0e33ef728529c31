using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Statistic;

namespace Interfaces.DB
{
    /// <summary>
    /// Extends IDBKioskData, so any implementation must also provide every kiosk property call.
    /// </summary>
    public interface IDBStatisticManager : IDBKioskData
    {
        void DeleteServiceStatistic(DateTime period);

        StatisticType GetStatisticType(StatisticEventArgs e);

        KioskStatistics GetKioskStatistic(int statisticTypeId, int? objId, DateTime accountingTime);

        void UpdateKioskStatistic(int kioskStatisticId, decimal addStatisticValue);

        void InsertKioskStatistic(KioskStatistics kioskStatistic);

        int AddServiceStatistic(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false);

        void IncreaseNumberOfPayments(IEnumerable<int> serviceStatisticIds);
    }
}
