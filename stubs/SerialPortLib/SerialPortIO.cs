// Small working replacement for SerialPortLib.SerialPortIO (a modem's serial port), handing on to System.IO.Ports.SerialPort.
using System;
using System.IO.Ports;

namespace SerialPortLib
{
    public class SerialPortIO : IDisposable
    {
        private readonly SerialPort _port;

        public SerialPortIO(string portName, int baudRate = 115200)
        {
            _port = new SerialPort(portName, baudRate);
        }

        public string PortName => _port.PortName;

        public bool IsOpen => _port.IsOpen;

        /// <summary>
        /// Milliseconds ReadLine waits for the next character before it throws TimeoutException.
        /// </summary>
        public int ReadTimeout
        {
            get { return _port.ReadTimeout; }
            set { _port.ReadTimeout = value; }
        }

        public void Open()
        {
            _port.Open();
        }

        public void Close()
        {
            _port.Close();
        }

        public void DiscardInBuffer()
        {
            _port.DiscardInBuffer();
        }

        public void Write(string text)
        {
            _port.Write(text);
        }

        public string ReadLine()
        {
            return _port.ReadLine();
        }

        public void Dispose()
        {
            _port.Dispose();
        }
    }
}
