using System.Globalization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Shared formatting of amounts for the screens.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The amount in the current culture, with two decimals unless another format is given
        /// (e.g. "N0" for whole values).
        /// </summary>
        public static string FormatNumber(decimal value, string format = "N2")
        {
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
