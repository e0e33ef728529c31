using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Utilities
{
    /// <summary>Sets the computer's clock and time zone.</summary>
    public static class SystemTime
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            /// <summary>
            /// Field order and short width follow the Win32 SYSTEMTIME layout; reordering them
            /// breaks the marshalled call.
            /// </summary>
            public short year;
            public short month;
            public short dayOfWeek;
            public short day;
            public short hour;
            public short minute;
            public short second;
            public short milliseconds;
        }

        /// <summary>Sets the clock in UTC.</summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetSystemTime(ref SYSTEMTIME time);

        /// <summary>Sets the Windows time zone by its id, e.g. "FLE Standard Time".</summary>
        public static void SetSystemTimeZone(string timeZoneId)
        {
            // The id is wrapped in quotes as is, so it must not itself contain a quote.
            using (var process = Process.Start(new ProcessStartInfo("tzutil.exe", "/s \"" + timeZoneId + "\"")
                   { UseShellExecute = false, CreateNoWindow = true }))
            {
                // Waits at most 10 s and then returns anyway; the exit code is not checked.
                process?.WaitForExit(10000);
            }
            // Clears the cache so TimeZoneInfo.Local in this process sees the new zone.
            TimeZoneInfo.ClearCachedData();
        }

        /// <summary>The kiosk's zone is Kyiv time.</summary>
        public static void SyncTimeZone()
        {
            SetSystemTimeZone("FLE Standard Time");
        }

        /// <summary>Sets the clock to the given UTC time.</summary>
        public static bool SetSystemTime(DateTime utc)
        {
            // dayOfWeek stays 0, which SetSystemTime ignores. The fields are taken as UTC whatever
            // utc.Kind is, so convert local time before calling.
            var st = new SYSTEMTIME
            {
                year = (short)utc.Year, month = (short)utc.Month, day = (short)utc.Day, hour = (short)utc.Hour,
                minute = (short)utc.Minute, second = (short)utc.Second, milliseconds = (short)utc.Millisecond
            };
            // Returns false when Windows refuses, for example without the time-change privilege;
            // Marshal.GetLastWin32Error gives the reason.
            return SetSystemTime(ref st);
        }

        /// <summary>UTC time from an NTP server (SNTP, port 123); null when none answers.</summary>
        public static DateTime? GetUtcNetworkTime(string ntpServer = "pool.ntp.org")
        {
            // Any failure, such as DNS, a timeout or an IPv6-only host, gives null instead of an
            // exception.
            try
            {
                return QueryNtp(ntpServer);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static DateTime QueryNtp(string ntpServer)
        {
            var data = new byte[48];
            // A 48-byte SNTP request whose first byte is version 3, client mode (00 011 011); the
            // rest stays zero.
            data[0] = 0x1B;
            // Only the first resolved address is tried, and it must be IPv4 to match the socket.
            var address = Dns.GetHostEntry(ntpServer).AddressList[0];
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Without a timeout, Receive would block forever if the UDP reply is lost.
                socket.ReceiveTimeout = 3000;
                socket.Connect(new IPEndPoint(address, 123));
                socket.Send(data);
                socket.Receive(data);
            }
            // The transmit timestamp is big-endian: seconds at bytes 40 to 43, and the binary
            // fraction at 44 to 47.
            ulong seconds = (ulong)data[40] << 24 | (ulong)data[41] << 16 | (ulong)data[42] << 8 | data[43];
            ulong fraction = (ulong)data[44] << 24 | (ulong)data[45] << 16 | (ulong)data[46] << 8 | data[47];
            // The fraction is in units of 2^-32 s, so 0x80000000 gives 500 ms. fraction*1000 stays
            // below 2^42, so there is no overflow.
            var milliseconds = seconds * 1000 + fraction * 1000 / 0x100000000L;
            return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
        }
    }
}
