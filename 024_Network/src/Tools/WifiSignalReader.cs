using System;
using System.Diagnostics;
using System.Linq;
using Network.Data;

namespace Network.Tools
{
    /// <summary>
    /// Reads SSID and signal of a wireless adapter from "netsh wlan show interfaces".
    /// </summary>
    public static class WifiSignalReader
    {
        /// <summary>
        /// Returns null when netsh prints no block whose Description equals adapterDescription
        /// exactly.
        /// </summary>
        public static WifiDetails GetSignalStrength(string adapterDescription)
        {
            string output;
            using (var process = new Process
            {
                StartInfo =
                {
                    FileName = "netsh",
                    Arguments = "wlan show interfaces",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            })
            {
                process.Start();
                output = process.StandardOutput.ReadToEnd();
                // ReadToEnd has already waited for the output to close; this wait is capped at one
                // second and its result is not checked.
                process.WaitForExit(1000);
            }

            WifiDetails details = null;
            var matched = false;
            foreach (var line in output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Splits at the first colon only, so values that contain colons stay whole.
                var parts = line.Split(new[] { ':' }, 2);
                if (parts.Length != 2)
                    continue;
                var key = parts[0].Trim();
                var value = parts[1].Trim();
                if (key == "Description")
                {
                    // Each adapter's block starts after its name; only the wanted block counts.
                    matched = value == adapterDescription;
                    if (matched)
                        details = new WifiDetails();
                }
                else if (matched && key == "SSID")
                    details.SSID = value;
                else if (matched && key == "Signal" && int.TryParse(new string(value.TakeWhile(char.IsDigit).ToArray()), out var quality))
                    details.SignalQuality = quality;
            }
            return details;
        }
    }
}
