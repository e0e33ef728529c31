using System;
using Interfaces.BarcodeReader.Enums;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    /// <summary>
    /// Barcode reader section. Setters notify only on a real change.
    /// </summary>
    [Serializable]
    public class BarcodeReaderSettings : SettingsSection
    {
        private bool _useBarcodeReader;
        private string _port;
        /// <summary>
        /// Both symbology groups are on by default and illumination uses the hardware sensor;
        /// UseBarcodeReader starts off.
        /// </summary>
        private bool _enable1DSymbologies = true;
        private bool _enable2DSymbologies = true;
        private Illumination _illumination = Illumination.HardwareSensor;

        /// <summary>
        /// Set takes the field by ref, so each property must pass its own backing field.
        /// </summary>
        public bool UseBarcodeReader { get { return _useBarcodeReader; } set { Set(ref _useBarcodeReader, value); } }

        public string Port { get { return _port; } set { Set(ref _port, value); } }

        public bool Enable1DSymbologies { get { return _enable1DSymbologies; } set { Set(ref _enable1DSymbologies, value); } }

        public bool Enable2DSymbologies { get { return _enable2DSymbologies; } set { Set(ref _enable2DSymbologies, value); } }

        public Illumination Illumination { get { return _illumination; } set { Set(ref _illumination, value); } }
    }
}
