// Plain stand-in for a barcode scanner driver (Mindeo, Newland): no scanner can be had here, so
// Open finds none, ІsFound stays false and the callers take their "not found" path.
using System;
using Interfaces.BarcodeReader;
using Interfaces.BarcodeReader.Enums;
using Interfaces.BarcodeReader.Events;
using Interfaces.Device;

namespace BarcodeReader
{
    public abstract class StandInBarcodeReader : IBarcodeReader
    {
        public event EventHandler<BarcodeReaderStatusChanged> StatusChanged;

        public event EventHandler<BarcodeReadEventArgs> BarcodeRead;

        public DeviceType DeviceType => DeviceType.BarcodeReader;

        public bool IsInitialized => false;

        public bool? ІsFound { get; set; } = false;

        public bool Open(string portName) => false;

        public bool Search() => false;

        public string GetModel() => null;

        public string GetSerial() => null;

        public void Close()
        {
        }

        public void StartScan()
        {
        }

        public void StopScan()
        {
        }

        public void ChangeSettingsUseBatch(char[] command)
        {
        }

        public char[] GetSetIlluminationCommand(Illumination illumination) => new char[0];

        public void Enable1DSymbologies(bool enable)
        {
        }

        public void Enable2DSymbologies(bool enable)
        {
        }
    }
}
