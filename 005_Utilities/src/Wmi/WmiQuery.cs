using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using log4net;

namespace Utilities
{
    /// <summary>
    /// Reads hardware data through WMI. Failures are logged and give the default value.
    /// </summary>
    public static class WmiQuery
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WmiQuery));

        /// <summary>
        /// The property of the first instance of the WMI class that has it, converted to T.
        /// </summary>
        public static T ExecuteWmiQuery<T>(string className, string propertyName)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher($"SELECT {propertyName} FROM {className}"))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        var value = item[propertyName];
                        if (value != null)
                        {
                            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                            return (T)Convert.ChangeType(value, type);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"WMI: {className}.{propertyName}", e);
            }
            return default(T);
        }

        /// <summary>
        /// Serial number of the first disk drive.
        /// </summary>
        public static string GetHddSerialNumber => ExecuteWmiQuery<string>("Win32_DiskDrive", "SerialNumber");

        /// <summary>
        /// The monitors that report an EDID identity; an empty list when WMI gives none.
        /// </summary>
        public static List<MonitorDetails> GetMonitorDetails()
        {
            var result = new List<MonitorDetails>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\wmi", "SELECT * FROM WmiMonitorID"))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        result.Add(new MonitorDetails
                        {
                            Manufacturer = Decode(item["ManufacturerName"]),
                            ProductCodeID = Decode(item["ProductCodeID"]),
                            SerialNum = Decode(item["SerialNumberID"]),
                            InstanceName = item["InstanceName"] as string
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("WMI: WmiMonitorID", e);
            }
            return result;
        }

        /// <summary>
        /// EDID strings come as arrays of character codes padded with zeros.
        /// </summary>
        private static string Decode(object codes)
        {
            var array = codes as ushort[];
            return array == null ? null : new string(array.TakeWhile(c => c != 0).Select(c => (char)c).ToArray());
        }
    }
}
