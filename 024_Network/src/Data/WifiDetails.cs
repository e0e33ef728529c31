namespace Network.Data
{
    public class WifiDetails
    {
        public string SSID { get; set; }

        /// <summary>Signal quality in percent.</summary>
        public int SignalQuality { get; set; }
    }
}
