using System;

namespace Interfaces.BarcodeReader.Events
{
    /// <summary>
    /// One read barcode: the decoded text and its type, both kept as plain strings.
    /// </summary>
    public class BarcodeReadEventArgs : EventArgs
    {
        public string Data { get; set; }

        public string BarcodeType { get; set; }
    }
}
