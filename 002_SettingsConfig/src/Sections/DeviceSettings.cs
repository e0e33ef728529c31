using System;
using System.Xml;
using System.Xml.Serialization;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    /// <summary>
    /// Devices section: POS terminal, dispenser, card reader, coin acceptor. Setters notify only
    /// on a real change.
    /// </summary>
    [Serializable]
    public class DeviceSettings : SettingsSection
    {
        private bool _usePosTerminal;
        private string _posType;
        private string _posConnectionType;
        private string _posIpAddress;
        private string _posPort;
        /// <summary>
        /// Defaults: 60 s wait per operation, 500 ms POS command delay, ping on open, settlement
        /// time 23:00, and a settlement period of 10 minutes.
        /// </summary>
        private int _waitOperationTimeoutSeconds = 60;
        private int _posCommandDelayMilliseconds = 500;
        private bool _enablePosLogs;
        private bool _enablePosPingWhenOpeningAConnection = true;
        private bool _enableAutoSettlement;
        private TimeSpan _autoSettlementTime = new TimeSpan(23, 0, 0);
        private int _autoSettlementPeriodMinutes = 10;
        private bool _usePreConfirmValidation;
        private bool _useNfcReader;
        private bool _useCoinAcceptor;
        private string _dispenserPort;
        private string _dispenserType;
        private string _cardReaderType;
        private string _cardReaderUrl;
        /// <summary>
        /// A barcode reader port kept here, separate from BarcodeReaderSettings.Port.
        /// </summary>
        private string _barcodeReaderPort;

        public bool UsePosTerminal { get { return _usePosTerminal; } set { Set(ref _usePosTerminal, value); } }

        public string PosType { get { return _posType; } set { Set(ref _posType, value); } }

        public string PosConnectionType { get { return _posConnectionType; } set { Set(ref _posConnectionType, value); } }

        public string PosIpAddress { get { return _posIpAddress; } set { Set(ref _posIpAddress, value); } }

        public string PosPort { get { return _posPort; } set { Set(ref _posPort, value); } }

        public int WaitOperationTimeoutSeconds { get { return _waitOperationTimeoutSeconds; } set { Set(ref _waitOperationTimeoutSeconds, value); } }

        public int PosCommandDelayMilliseconds { get { return _posCommandDelayMilliseconds; } set { Set(ref _posCommandDelayMilliseconds, value); } }

        public bool EnablePosLogs { get { return _enablePosLogs; } set { Set(ref _enablePosLogs, value); } }

        public bool EnablePosPingWhenOpeningAConnection { get { return _enablePosPingWhenOpeningAConnection; } set { Set(ref _enablePosPingWhenOpeningAConnection, value); } }

        public bool EnableAutoSettlement { get { return _enableAutoSettlement; } set { Set(ref _enableAutoSettlement, value); } }

        /// <summary>
        /// Time of day of the automatic settlement. AutoSettlementTimeString carries it in XML.
        /// </summary>
        [XmlIgnore]
        public TimeSpan AutoSettlementTime { get { return _autoSettlementTime; } set { Set(ref _autoSettlementTime, value); } }

        /// <summary>
        /// The TimeSpan passes through XmlConvert, so the XML holds an ISO 8601 duration. For
        /// example, 23:00 is written as PT23H, not 23:00:00.
        /// </summary>
        [XmlElement("AutoSettlementTime")]
        public string AutoSettlementTimeString
        {
            // Reads through the property, so the XML value always matches AutoSettlementTime.
            get { return XmlConvert.ToString(AutoSettlementTime); }
            // A malformed duration makes XmlConvert.ToTimeSpan throw. A valid one goes through the
            // property setter, so change notification still applies.
            set { AutoSettlementTime = XmlConvert.ToTimeSpan(value); }
        }

        public int AutoSettlementPeriodMinutes { get { return _autoSettlementPeriodMinutes; } set { Set(ref _autoSettlementPeriodMinutes, value); } }

        public bool UsePreConfirmValidation { get { return _usePreConfirmValidation; } set { Set(ref _usePreConfirmValidation, value); } }

        public bool UseNfcReader { get { return _useNfcReader; } set { Set(ref _useNfcReader, value); } }

        public bool UseCoinAcceptor { get { return _useCoinAcceptor; } set { Set(ref _useCoinAcceptor, value); } }

        public string DispenserPort { get { return _dispenserPort; } set { Set(ref _dispenserPort, value); } }

        public string DispenserType { get { return _dispenserType; } set { Set(ref _dispenserType, value); } }

        public string CardReaderType { get { return _cardReaderType; } set { Set(ref _cardReaderType, value); } }

        public string CardReaderUrl { get { return _cardReaderUrl; } set { Set(ref _cardReaderUrl, value); } }

        public string BarcodeReaderPort { get { return _barcodeReaderPort; } set { Set(ref _barcodeReaderPort, value); } }
    }
}
