/*
 * Disposable printer port: OpenPort reports success as a bool, SendCommand takes a command with
 * optional data, and ReadResponse returns an int.
 */
using System;

namespace Interfaces.Printers
{
    public interface IPrinterPort : IDisposable
    {
        bool IsOpen { get; }
        string PortName { get; set; }
        int ReadWriteTimeout { get; set; }

        bool OpenPort();
        void ClosePort();
        void SendCommand(byte[] command, byte[] data = null);
        int ReadResponse (byte[] buffer, int offset, int count);
    }
}
