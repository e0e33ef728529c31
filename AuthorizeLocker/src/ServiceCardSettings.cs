using SettingsConfig;
using Utilities;

namespace AuthorizeLocker
{
    /// <summary>
    /// Service-card settings from the terminal's settings file (ServiceMenuSettings).
    /// </summary>
    public class ServiceCardSettings : IServiceCardSettings
    {
        /// <summary>
        /// Resolved on every read, so each property follows the SettingsManager's current Settings
        /// rather than a copy.
        /// </summary>
        private static SettingsConfig.Sections.ServiceMenuSettings Section =>
            DependencyManager.Resolve<SettingsManager>().Settings.ServiceMenuSettings;

        public bool CardLoginDisabled => Section.CardLoginDisabled;

        public bool RequirePin => Section.CardLoginRequirePin;

        public bool AllowTokens => Section.CardLoginAllowTokens;
    }
}
