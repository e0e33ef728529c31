namespace RemoteController.Model
{
    /// <summary>The kiosk settings the server sends in one command; a null part keeps the local one.</summary>
    public class UpdateConfigurationCommand
    {
        /// <summary>
        /// Null when the command names no user.
        /// </summary>
        public int? UserId { get; set; }
        public NetworkConfiguration NetworkConfiguration { get; set; }
        public LoggerConfiguration LoggerConfiguration { get; set; }
        public ValidatorConfiguration ValidatorConfiguration { get; set; }
        /// <summary>
        /// Unlike the other parts, this one starts as an empty instance rather than null. With
        /// every member null, it still keeps all local UI settings.
        /// </summary>
        public UiConfiguration UiConfiguration { get; set; } = new UiConfiguration();
        public DeviceConfiguration DeviceConfiguration { get; set; }
        public PrintersConfiguration PrintersConfiguration { get; set; }
        public PaymentsConfiguration PaymentsSettings { get; set; }
        public TerminalActivity TerminalActivity { get; set; }
        public StatisticsConfiguration StatisticsSettings { get; set; }
        public BarcodeReaderConfiguration BarcodeReaderSettings { get; set; }
        public ServiceMenuConfiguration ServiceMenuSettings { get; set; }
    }
}
