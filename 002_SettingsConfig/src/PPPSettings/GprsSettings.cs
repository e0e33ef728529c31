using System;

namespace SettingsConfig.PPPSettings
{
    /// <summary>
    /// Contents of gprs.config. A file with another Version is migrated by SettingsManager.
    /// </summary>
    [Serializable]
    public class GprsSettings
    {
        public const int CurrentVersion = 2;

        public int Version { get; set; } = CurrentVersion;

        public GprsSetting[] Settings { get; set; } = new GprsSetting[0];
    }
}
