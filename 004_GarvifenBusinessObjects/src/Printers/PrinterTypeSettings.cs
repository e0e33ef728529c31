using System;
using System.Xml.Serialization;

namespace Garvifen.BusinessObjects.Printers
{
    /// <summary>
    /// Настройки одного принтера. Type and Port are the stored values; PrinterType and PortName
    /// read them for the printer factory.
    /// </summary>
    [Serializable]
    public class PrinterTypeSettings
    {
        public string Type { get; set; }

        public string Port { get; set; }

        public string Name { get; set; }

        public string BarcodeType { get; set; }

        public bool UseCommands { get; set; }

        public bool CutAfterPrint { get; set; } = true;

        public string Encoding { get; set; }

        public bool PrintAsImage { get; set; }

        public bool CheckStatus { get; set; }

        public int CharSize { get; set; } = 16;

        public int PrinterMarginLeft { get; set; }

        public int PrinterMarginRight { get; set; }

        public string LastUsedPrinter { get; set; }

        public string LastUsedPort { get; set; }

        /// <summary>
        /// An empty or unknown Type gives None.
        /// </summary>
        [XmlIgnore]
        public PrinterType PrinterType
        {
            get { return System.Enum.TryParse(Type, true, out PrinterType type) ? type : PrinterType.None; }
            set { Type = value.ToString(); }
        }

        [XmlIgnore]
        public string PortName
        {
            get { return Port; }
            set { Port = value; }
        }
    }
}
