namespace RemoteController.Model
{
    /// <summary>Printer settings sent by the server; a null field keeps the local value.</summary>
    public class PrinterTypeSettings
    {
        public int? CharSize { get; set; }
        public bool? CheckStatus { get; set; }
        public bool? CutAfterPrint { get; set; }
        public string Port { get; set; }
        public bool? PrintAsImage { get; set; }
        public bool? UseCommands { get; set; }
        public int? PrinterMarginLeft { get; set; }
        public int? PrinterMarginRight { get; set; }
    }
}
