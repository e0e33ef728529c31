using System;

namespace Garvifen.BusinessObjects.Statistic
{
    /// <summary>
    /// An accumulated statistic value for one type, object and accounting date (KIOSK_STATISTICS row).
    /// </summary>
    public class KioskStatistics
    {
        public int KioskStatisticID { get; set; }

        public int StatisticTypeID { get; set; }

        public DateTime AccountingDate { get; set; }

        public int? StatisticObjectID { get; set; }

        public decimal StatisticValue { get; set; }

        public int StatisticCount { get; set; }

        public bool NeedToSend { get; set; }

        public DateTime? LastSendDate { get; set; }
    }
}
