namespace Interfaces.DB
{
    public interface IDBSettingsConfig
    {
        string GetConfigValue(Enums.KioskConfigParameters parameter);
        string GetConfigValue(string parameterName);
        void AddToKioskConfigSettings(string settingName, string settingValue, int? userId = null);
        void AddToKioskConfigSettings(Enums.KioskConfigParameters parameter, string settingValue, int? userId = null);
    }
}
