using System.Windows;

namespace Utilities
{
    /// <summary>
    /// Where a window of the given size goes on the primary screen, in the device-independent
    /// units of WPF: horizontally centered, docked to the top or bottom edge or centered.
    /// </summary>
    public static class Location
    {
        public static Point DockToTop(double width, double height)
        {
            return new Point(CenteredLeft(width), 0);
        }

        public static Point DockToBottom(double width, double height)
        {
            return new Point(CenteredLeft(width), SystemParameters.PrimaryScreenHeight - height);
        }

        public static Point Center(double width, double height)
        {
            return new Point(CenteredLeft(width), (SystemParameters.PrimaryScreenHeight - height) / 2);
        }

        private static double CenteredLeft(double width)
        {
            return (SystemParameters.PrimaryScreenWidth - width) / 2;
        }
    }
}
