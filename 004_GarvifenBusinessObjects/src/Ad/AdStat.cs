using System;

namespace Garvifen.BusinessObjects.Ad
{
    /// <summary>
    /// One event of an ad (shown, clicked) as it is written, in JSON, to the event log for the ad
    /// statistics. Date is the kiosk's local time.
    /// </summary>
    public class AdStat
    {
        public AdActionType AdActionType { get; set; }

        public int AdDataId { get; set; }

        public int AdId { get; set; }

        public AdPlace AdPlace { get; set; }

        public DateTime Date { get; set; }

        public int KioskId { get; set; }
    }
}
