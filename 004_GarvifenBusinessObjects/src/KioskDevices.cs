using System;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// A device installed in the kiosk (KIOSK_DEVICES row).
    /// </summary>
    public class KioskDevices
    {
        /// <summary>Device type ids (DeviceTypeID).</summary>
        public enum DeviceType
        {
            Pos = 12
        }

        public int KioskDeviceID { get; set; }

        public int DeviceTypeID { get; set; }

        public string DeviceModel { get; set; }

        public string DeviceSerial { get; set; }

        public string DeviceDescription { get; set; }

        public DateTime TimeInstalled { get; set; }

        public DateTime? LastInteractionTime { get; set; }

        public DateTime? TimeRemoved { get; set; }

        public string ExtraParams { get; set; }
    }
}
