/*
 * Builds one shared SettingsManager on first use of this class and stores the bool its Initialize
 * call returned.
 */
namespace SettingsConfig
{
    public static class SettingsManagerContainer
    {
        static SettingsManagerContainer()
        {
            SettingsManager = new SettingsManager();
            InitializedSuccess = SettingsManager.Initialize();
        }

        public static SettingsManager SettingsManager { get; }

        public static bool InitializedSuccess { get; private set; }
    }
}
