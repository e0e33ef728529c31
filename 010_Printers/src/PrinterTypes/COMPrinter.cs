using System;
using System.IO.Ports;
using Interfaces.Printers;

namespace Printers.PrinterTypes
{
    /// <summary>
    /// A printer on a serial port.
    /// </summary>
    public class COMPrinter : IPrinterPort
    {
        /// <summary>
        /// Starts at 9600 baud with half-second read and write timeouts. SerialPort refuses a new
        /// PortName while the port is open, so set the name before OpenPort.
        /// </summary>
        private readonly SerialPort _port = new SerialPort { BaudRate = 9600, ReadTimeout = 500, WriteTimeout = 500 };

        public bool IsOpen => _port.IsOpen;

        public string PortName
        {
            get { return _port.PortName; }
            set { _port.PortName = value; }
        }

        public int BaudRate
        {
            get { return _port.BaudRate; }
            set { _port.BaudRate = value; }
        }

        public int ReadWriteTimeout
        {
            get { return _port.ReadTimeout; }
            // One value sets both directions; the getter reports only the read timeout.
            set { _port.ReadTimeout = _port.WriteTimeout = value; }
        }

        /// <summary>
        /// False when the port can't be opened.
        /// </summary>
        public bool OpenPort()
        {
            try
            {
                if (!_port.IsOpen)
                    _port.Open();
            }
            catch (Exception)
            {
                return false;
            }
            // Reports the port's real state after Open instead of assuming it worked.
            return _port.IsOpen;
        }

        public void ClosePort()
        {
            if (_port.IsOpen)
                _port.Close();
        }

        public void SendCommand(byte[] command, byte[] data = null)
        {
            try
            {
                _port.Write(command, 0, command.Length);
                if (data != null)
                    _port.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                // Any write failure, a timeout or a closed port included, reaches the caller as a
                // PrinterException with FailCommand.
                throw new PrinterException(Interfaces.Printers.Enum.StatusCode.FailCommand, ex);
            }
        }

        /// <summary>
        /// The bytes read, 0 when nothing came within the timeout.
        /// </summary>
        public int ReadResponse(byte[] buffer, int offset, int count)
        {
            try
            {
                return _port.Read(buffer, offset, count);
            }
            catch (TimeoutException)
            {
                // Only a timeout is turned into 0; other read errors go to the caller.
                return 0;
            }
        }

        public void Dispose()
        {
            // The port is closed before it is disposed.
            ClosePort();
            _port.Dispose();
        }
    }
}
