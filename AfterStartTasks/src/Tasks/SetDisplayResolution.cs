using System.Runtime.InteropServices;
using Interfaces.AfterStartTasks;
using log4net;
using SettingsConfig;

namespace AfterStartTasks.Tasks
{
    /// <summary>
    /// Sets the main display to UISettings.MainDisplayResolution ("1920x1080") after the start,
    /// when UISettings.SetDisplayResolutionAfterStart is on.
    /// </summary>
    public class SetDisplayResolution : IAfterStartTask
    {
        private static readonly ILog Logger = LogManager.GetLogger("SetDisplayResolution");
        private const int EnumCurrentSettings = -1;
        private const int DmPelsWidth = 0x80000;
        private const int DmPelsHeight = 0x100000;
        private readonly SettingsManager _settingsManager;

        public SetDisplayResolution(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public void Run()
        {
            var ui = _settingsManager.Settings?.UISettings;
            if (ui == null || !ui.SetDisplayResolutionAfterStart)
                return;

            // Splits on x or X: "1920x1080" gives 1920 and 1080. A null setting or anything but
            // two integer parts is logged and skipped.
            var parts = (ui.MainDisplayResolution ?? string.Empty).Split('x', 'X');
            if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out var width) || !int.TryParse(parts[1].Trim(), out var height))
            {
                Logger.Warn($"Невірна роздільність: {ui.MainDisplayResolution}");
                return;
            }

            // dmSize must hold the marshalled struct size before the call so Windows knows which
            // DEVMODE layout it receives.
            var mode = new DevMode { dmSize = (short)Marshal.SizeOf(typeof(DevMode)) };
            // EnumCurrentSettings with a null device name reads the current mode of the main
            // display.
            if (!EnumDisplaySettings(null, EnumCurrentSettings, ref mode))
                return;
            if (mode.dmPelsWidth == width && mode.dmPelsHeight == height)
                return;

            mode.dmPelsWidth = width;
            mode.dmPelsHeight = height;
            // Only width and height are flagged, so the other fields of the current mode are not
            // requested as changes.
            mode.dmFields = DmPelsWidth | DmPelsHeight;
            // Flags 0 changes the mode for this session without storing it; the result code is
            // only logged.
            var result = ChangeDisplaySettings(ref mode, 0);
            Logger.Info($"Роздільність {width}x{height}: {result}");
        }

        public void Stop()
        {
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DevMode devMode);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int ChangeDisplaySettings(ref DevMode devMode, int flags);

        /// <summary>
        /// Field order and sizes follow the ANSI DEVMODE layout; reordering or resizing fields
        /// breaks the marshalled calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DevMode
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
        }
    }
}
