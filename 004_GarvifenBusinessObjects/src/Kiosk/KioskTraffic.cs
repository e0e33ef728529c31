using System;

namespace Garvifen.BusinessObjects.Kiosk
{
    /// <summary>
    /// Network traffic counted for one period (KIOSK_TRAFFIC row).
    /// </summary>
    public class KioskTraffic
    {
        public int KioskTrafficID { get; set; }

        public DateTime Period { get; set; }

        public long Value { get; set; }
    }
}
