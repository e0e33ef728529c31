namespace RemoteController.Model
{
    /// <summary>DeviceSettings as the server sends them; a null value keeps the local one.</summary>
    public class DeviceConfiguration
    {
        /// <summary>
        /// Every member is nullable or a reference, so "not sent" stays distinct from false, 0 or
        /// an empty setting.
        /// </summary>
        public bool? UsePosTerminal { get; set; }
        public string PosType { get; set; }
        public string PosConnectionType { get; set; }
        public string PosIpAddress { get; set; }
        public string PosPort { get; set; }
        public int? WaitOperationTimeoutSeconds { get; set; }
        public int? PosCommandDelayMilliseconds { get; set; }
        public bool? EnablePosLogs { get; set; }
        public bool? EnablePosPingWhenOpeningAConnection { get; set; }
        public bool? EnableAutoSettlement { get; set; }
        /// <summary>
        /// Sent as text. Its format is not checked here.
        /// </summary>
        public string AutoSettlementTimeString { get; set; }
        public int? AutoSettlementPeriodMinutes { get; set; }
        public bool? UsePreConfirmValidation { get; set; }
        public bool? UseNfcReader { get; set; }
        public bool? UseCoinAcceptor { get; set; }
        public string DispenserPort { get; set; }
        public string DispenserType { get; set; }
        public string CardReaderType { get; set; }
        public string CardReaderUrl { get; set; }
        public string BarcodeReaderPort { get; set; }
    }
}
