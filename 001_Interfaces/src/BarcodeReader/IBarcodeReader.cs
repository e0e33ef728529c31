using System;
using Interfaces.BarcodeReader.Enums;
using Interfaces.BarcodeReader.Events;
using Interfaces.Device;

namespace Interfaces.BarcodeReader
{
    /// <summary>
    /// A barcode scanner: found by its builder, then scans while a page asks for it.
    /// </summary>
    public interface IBarcodeReader : IDevice
    {
        event EventHandler<BarcodeReaderStatusChanged> StatusChanged;

        event EventHandler<BarcodeReadEventArgs> BarcodeRead;

        bool? ІsFound { get; set; }

        void StartScan();

        void StopScan();

        /// <summary>
        /// Sends the scanner's setting commands in one batch.
        /// </summary>
        void ChangeSettingsUseBatch(char[] command);

        char[] GetSetIlluminationCommand(Illumination illumination);

        void Enable1DSymbologies(bool enable);

        void Enable2DSymbologies(bool enable);
    }
}
