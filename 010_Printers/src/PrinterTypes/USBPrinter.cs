using System.Collections.Generic;
using Interfaces.Printers;

namespace Printers.PrinterTypes
{
    /// <summary>
    /// Plain stand-in for a USB printer device (VendorID/ProductID): it is always attached, answers
    /// nothing, and keeps every command sent to it in Sent so it can be read.
    /// </summary>
    public class USBPrinter : IPrinterPort
    {
        public int VendorID { get; set; }
        public int ProductID { get; set; }

        public List<byte[]> Sent { get; } = new List<byte[]>();

        public bool IsOpen { get; private set; }
        public string PortName { get; set; } = "USB";
        public int ReadWriteTimeout { get; set; }

        public bool OpenPort()
        {
            IsOpen = true;
            return true;
        }

        public void ClosePort()
        {
            IsOpen = false;
        }

        public void SendCommand(byte[] command, byte[] data = null)
        {
            if (!IsOpen)
                throw new PrinterException(Interfaces.Printers.Enum.StatusCode.PortNotOpen);
            var bytes = new List<byte>(command);
            if (data != null)
                bytes.AddRange(data);
            Sent.Add(bytes.ToArray());
        }

        public int ReadResponse(byte[] buffer, int offset, int count)
        {
            return 0;
        }

        public void Dispose()
        {
            ClosePort();
        }
    }
}
