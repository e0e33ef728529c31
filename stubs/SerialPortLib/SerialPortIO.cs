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

        public void Dispose()
        {
            _port.Dispose();
        }
    }
}
