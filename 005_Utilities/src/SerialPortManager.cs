using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Utilities
{
    /// <summary>
    /// Reserves serial ports for one device at a time, so two device searches never probe the
    /// same port.
    /// </summary>
    public static class SerialPortManager
    {
        private static readonly object Locker = new object();
        private static readonly HashSet<string> ReservedPorts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// When set, the only port offered by AvaliablePorts.
        /// </summary>
        public static string FixedComPort { get; set; }

        /// <summary>
        /// Serial ports present in the system.
        /// </summary>
        public static IEnumerable<string> PhysicalPorts => SerialPort.GetPortNames().Distinct();

        /// <summary>
        /// Ports that nobody has reserved: the fixed port alone when one is set.
        /// </summary>
        public static string[] AvaliablePorts
        {
            get
            {
                var ports = string.IsNullOrEmpty(FixedComPort) ? PhysicalPorts : new[] { FixedComPort };
                lock (Locker)
                {
                    return ports.Where(p => !ReservedPorts.Contains(p)).ToArray();
                }
            }
        }

        /// <summary>
        /// False when the port is empty or already reserved.
        /// </summary>
        public static bool ReservePort(string portName)
        {
            if (string.IsNullOrEmpty(portName))
                return false;
            lock (Locker)
            {
                return ReservedPorts.Add(portName);
            }
        }

        public static void ReleasePort(string portName)
        {
            if (string.IsNullOrEmpty(portName))
                return;
            lock (Locker)
            {
                ReservedPorts.Remove(portName);
            }
        }
    }
}
