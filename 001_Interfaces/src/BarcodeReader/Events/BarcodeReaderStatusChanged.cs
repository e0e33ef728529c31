using System;

namespace Interfaces.BarcodeReader.Events
{
    /// <summary>
    /// A barcode reader status change; both DeviceStatus and OldValue are plain strings.
    /// </summary>
    public class BarcodeReaderStatusChanged : EventArgs
    {
        public string DeviceStatus { get; set; }

        public string OldValue { get; set; }
    }
}
