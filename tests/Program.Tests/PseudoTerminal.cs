using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// A device on the master side of a pseudo-terminal: what the code under test writes on the
    /// other side (SlavePath) is added to the input handed to Received, and Write answers it.
    /// </summary>
    internal abstract class PseudoTerminal : IDisposable
    {
        public readonly string SlavePath;

        private readonly int _master;
        private readonly Thread _thread;
        private volatile bool _stop;

        protected PseudoTerminal()
        {
            // O_NOCTTY keeps the pseudo-terminal from becoming the test process's controlling
            // terminal.
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            // The slave side cannot be opened until grantpt and unlockpt have both succeeded.
            Assert.True(_master >= 0 && grantpt(_master) == 0 && unlockpt(_master) == 0, "no pseudo-terminal");
            // ptsname returns a static buffer, so the path is copied at once.
            SlavePath = Marshal.PtrToStringAnsi(ptsname(_master));
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// Opens the port on the pseudo-terminal's path. Mono's SerialPort.Open refuses a
        /// pseudo-terminal (it sets the DTR line, which a pty has not), so only the opening is
        /// done here, with Mono's own serial stream.
        /// </summary>
        public static void Attach(SerialPort port, string path, int readTimeout, int writeTimeout)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
            var streamType = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
            // These member names are Mono's internal ones; the calls fail with a null reference if
            // they differ.
            var fd = (int)streamType.GetMethod("open_serial", flags).Invoke(null, new object[] { path });
            Assert.True(fd >= 0, "cannot open " + path);
            streamType.GetMethod("set_attributes", flags).Invoke(null,
                new object[] { fd, 9600, Parity.None, 8, StopBits.One, Handshake.None });

            // No constructor runs, so every field the stream reads is set by hand below.
            var stream = FormatterServices.GetUninitializedObject(streamType);
            streamType.GetField("fd", flags).SetValue(stream, fd);
            streamType.GetField("read_timeout", flags).SetValue(stream, readTimeout);
            streamType.GetField("write_timeout", flags).SetValue(stream, writeTimeout);
            typeof(SerialPort).GetField("port_name", flags).SetValue(port, path);
            typeof(SerialPort).GetField("stream", flags).SetValue(port, stream);
            // Set last, so the port only counts as open once its stream is in place.
            typeof(SerialPort).GetField("is_open", flags).SetValue(port, true);
        }

        /// <summary>
        /// Takes from the input what the device answers.
        /// </summary>
        protected abstract void Received(List<byte> input);

        protected void Write(byte[] data)
        {
            write(_master, data, (IntPtr)data.Length);
        }

        private void Run()
        {
            var input = new List<byte>();
            var chunk = new byte[256];
            // events = 1 is POLLIN.
            var fds = new[] { new PollFd { fd = _master, events = 1 } };
            while (!_stop)
            {
                // The 50 ms timeout means _stop is seen within one timeout.
                if (poll(fds, 1, 50) <= 0)
                    continue;
                var n = (int)read(_master, chunk, (IntPtr)chunk.Length);
                // With no slave end open, poll keeps reporting the master ready while read fails;
                // the pause stops that from spinning.
                if (n <= 0)
                {
                    Thread.Sleep(20);
                    continue;
                }
                // Input builds up across reads; whatever Received leaves in it is kept for the
                // next read.
                input.AddRange(chunk.Take(n));
                Received(input);
            }
        }

        public void Dispose()
        {
            _stop = true;
            // The loop sees _stop within one poll timeout. The descriptor is closed only after the
            // join, so the thread is not reading it when it closes.
            _thread.Join(2000);
            close(_master);
        }

        /// <summary>
        /// Linux flag values.
        /// </summary>
        private const int O_RDWR = 2, O_NOCTTY = 0x100;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            /// <summary>
            /// Laid out as struct pollfd: an int followed by two shorts.
            /// </summary>
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);
        /// <summary>
        /// count and the result are size_t and ssize_t, hence IntPtr.
        /// </summary>
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
    }
}
