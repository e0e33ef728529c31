using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Statistic;

namespace Interfaces.DB
{
    public interface IDBSettingsConfig
    {
        /// <summary>
        /// Each config call comes in an enum form, taking KioskConfigParameters, and a string form.
        /// </summary>
        string GetConfigValue(Enums.KioskConfigParameters parameter);
        string GetConfigValue(string parameterName);
        void AddToKioskConfigSettings(string settingName, string settingValue, int? userId = null);
        void AddToKioskConfigSettings(Enums.KioskConfigParameters parameter, string settingValue, int? userId = null);

        List<ConnectionSettingsConfig> GetSettingsConfig { get; }

        void MarkConfigSettingsAsSent(int id, DateTime sentTime);
    }
}
