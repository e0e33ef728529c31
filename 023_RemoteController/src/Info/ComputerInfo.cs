using System;
using System.Collections.Generic;
using System.Globalization;
using OpenHardwareMonitor.Hardware;

namespace RemoteController.Info
{
    /// <summary>
    /// The computer's state reported at each planned connect: machine, system, memory and the
    /// temperature, fan and load sensors of the board, processor and disks.
    /// </summary>
    internal class ComputerInfo
    {
        /// <summary>One "name=value;" entry per item, sensors as "hardware/sensor=value;".</summary>
        public string CurrentData
        {
            // Built fresh on every read, and the result ends with ";". For example
            // "Machine=K1;OS=...;Processors=4;UpTimeMin=60;TotalMemoryMb=4096;...;".
            get
            {
                // TickCount counts milliseconds since system start, so 3,600,000 gives
                // UpTimeMin=60.
                var parts = new List<string>
                {
                    "Machine=" + Environment.MachineName,
                    "OS=" + Environment.OSVersion,
                    "Processors=" + Environment.ProcessorCount,
                    "UpTimeMin=" + Environment.TickCount / 60000
                };
                try
                {
                    AddMemory(parts);
                }
                catch (Exception)
                {
                    // memory counters are not available on every system
                }

                // Only the board, processor and disk sensors are opened. Close runs in finally so
                // the monitor is released even when a sensor read throws. Such a throw still
                // reaches the caller, unlike a memory failure.
                var computer = new Computer { MainboardEnabled = true, CPUEnabled = true, HDDEnabled = true };
                try
                {
                    computer.Open();
                    foreach (var hardware in computer.Hardware)
                        AddSensors(hardware, parts);
                }
                finally
                {
                    computer.Close();
                }

                return string.Join(";", parts) + ";";
            }
        }

        private static void AddMemory(List<string> parts)
        {
            // Byte counts divided by 1,048,576 with integer truncation: 4,294,967,296 bytes gives
            // 4096.
            var system = new Microsoft.VisualBasic.Devices.ComputerInfo();
            parts.Add("TotalMemoryMb=" + system.TotalPhysicalMemory / (1024 * 1024));
            parts.Add("FreeMemoryMb=" + system.AvailablePhysicalMemory / (1024 * 1024));
        }

        private static void AddSensors(IHardware hardware, List<string> parts)
        {
            // Update refreshes the readings first. Sensors without a value are skipped.
            hardware.Update();
            foreach (var sensor in hardware.Sensors)
            {
                // "0.#" keeps at most one decimal with a point: 45.26 gives "45.3" and 45.0 gives
                // "45".
                if (sensor.Value.HasValue && (sensor.SensorType == SensorType.Temperature || sensor.SensorType == SensorType.Fan || sensor.SensorType == SensorType.Load))
                    parts.Add($"{hardware.Name}/{sensor.Name}={sensor.Value.Value.ToString("0.#", CultureInfo.InvariantCulture)}");
            }
            // Sub-hardware is walked recursively, and each entry carries its own hardware name.
            foreach (var sub in hardware.SubHardware)
                AddSensors(sub, parts);
        }
    }
}
