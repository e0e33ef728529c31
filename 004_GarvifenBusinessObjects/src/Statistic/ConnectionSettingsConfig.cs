using System;

namespace Garvifen.BusinessObjects.Statistic
{
    /// <summary>
    /// A changed kiosk setting still to be reported (KIOSK_CONFIG_SETTINGS row).
    /// </summary>
    public class ConnectionSettingsConfig
    {
        public int KioskConfigId { get; set; }

        public string SettingName { get; set; }

        public string SettingValue { get; set; }

        public DateTime ChangeDate { get; set; }

        public int? UserId { get; set; }

        /// <summary>
        /// When the setting was sent to the server.
        /// </summary>
        public DateTime SentDate { get; set; }
    }
}
