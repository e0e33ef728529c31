namespace RemoteController.Model
{
    /// <summary>BarcodeReaderSettings as the server sends them; a null value keeps the local one.</summary>
    public class BarcodeReaderConfiguration
    {
        public bool? UseBarcodeReader { get; set; }
        public string Port { get; set; }
        public bool? Enable1DSymbologies { get; set; }
        public bool? Enable2DSymbologies { get; set; }
    }
}
