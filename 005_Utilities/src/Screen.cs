using System.Drawing;
using System.Linq;

namespace Utilities
{
    /// <summary>
    /// A monitor attached to the terminal, as Windows reports it.
    /// </summary>
    public class Screen
    {
        private Screen(System.Windows.Forms.Screen screen)
        {
            Primary = screen.Primary;
            Bounds = screen.Bounds;
            DisplayName = screen.DeviceName;
        }

        /// <summary>
        /// Every attached monitor.
        /// </summary>
        public static Screen[] Screens => System.Windows.Forms.Screen.AllScreens.Select(o => new Screen(o)).ToArray();

        public static int ScreensCount => System.Windows.Forms.Screen.AllScreens.Length;

        public bool Primary { get; }

        /// <summary>
        /// Position and size in pixels, in the coordinates of the whole desktop.
        /// </summary>
        public Rectangle Bounds { get; }

        /// <summary>
        /// Windows' device name of the monitor, such as "\\.\DISPLAY1".
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Name and resolution, such as "\\.\DISPLAY1 1920x1080".
        /// </summary>
        public string DisplayInfo => $"{DisplayName} {Bounds.Width}x{Bounds.Height}";
    }
}
