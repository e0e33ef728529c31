using System.IO;

namespace SettingsConfig.Properties
{
    /// <summary>
    /// Files shipped inside the assembly.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Default gprs.config: the known operators.
        /// </summary>
        internal static string DefaultGprs => Read("SettingsConfig.Properties.DefaultGprs.xml");

        private static string Read(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
