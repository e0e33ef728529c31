namespace Utilities
{
    /// <summary>
    /// Identity of a monitor as its EDID gives it (WMI class WmiMonitorID).
    /// </summary>
    public class MonitorDetails
    {
        public string Manufacturer { get; set; }

        public string ProductCodeID { get; set; }

        public string SerialNum { get; set; }

        public string InstanceName { get; set; }
    }
}
