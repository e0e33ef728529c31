using System.Reflection;

namespace Utilities
{
    public static class SoftwareVersionHelper
    {
        /// <summary>
        /// Version of the program that runs (the entry assembly); where a host without one loads
        /// this library, the version of the library itself.
        /// </summary>
        public static string GetCurrentSoftwareVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }
    }
}
