namespace RemoteController.Model
{
    /// <summary>StatisticsSettings as the server sends them; a null value keeps the local one.</summary>
    public class StatisticsConfiguration
    {
        public bool? EnableServicesStatistic { get; set; }
        public int? ServicesStatisticSendInterval { get; set; }
    }
}
