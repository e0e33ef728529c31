/*
 * Works out the daily time window for the light theme. It reads an "HH:mm-HH:mm" kiosk property
 * from the database first and falls back to the UI settings. It returns null when neither source
 * gives a window whose start is before its end. LightThemePeriod holds times of day and turns them
 * into dates for today.
 */
using System;
using System.Windows;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Device;
using log4net;
using LocalStorage;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Helpers
{
    public static class SkinHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("SkinHelper");
        private static readonly IDBKioskData _dbKioskData = DependencyManager.Resolve<IDBKioskData>();

        public static LightThemePeriod GetLightThemePeriodFromProperties()
        {
            string strPeriod = _dbKioskData.GetKioskProperty(KioskPropertyKeys.LightThemeTime);
            if (string.IsNullOrEmpty(strPeriod)) return null;

            try
            {
                // Example: "10:00-18:00" gives 10:00 to 18:00; 09:00 and 17:00 are passed as the
                // defaults for each side.
                string[] split = strPeriod.Split('-');
                // Only the first two parts are used; any text after a second dash is ignored.
                if (split.Length < 2) return null;
                LightThemePeriod ltp = new LightThemePeriod();
                ltp.From = split[0].GetTimespanOrDefault("HH:mm", new System.TimeSpan(9, 0, 0));
                ltp.To = split[1].GetTimespanOrDefault("HH:mm", new System.TimeSpan(17, 0, 0));
                // Windows that cross midnight, such as "22:00-06:00", are rejected, and so are
                // equal times.
                if (ltp.From == ltp.To || ltp.From > ltp.To) return null;
                return ltp;
            }
            catch (Exception ex)
            {
                Logger.Error($"Помилка під час зчитування періоду світлої теми {KioskPropertyKeys.LightThemeTime}=\"{strPeriod}\".\n" + ex.Message, ex);
            }
            return null;
        }

        public static LightThemePeriod GetLightThemePeriod()
        {
            var lightThemePeriod = GetLightThemePeriodFromProperties();
            if (lightThemePeriod != null)
                return lightThemePeriod;

            UISettings uiSettings = Context.ModuleContext.Settings.UISettings;
            // The raw settings are compared first, then the converted times are checked again in
            // the same way as the property path.
            if (uiSettings.LightThemeFrom != uiSettings.LightThemeTo)
            {
                lightThemePeriod = new LightThemePeriod()
                {
                    From = uiSettings.LightThemeFromTime,
                    To = uiSettings.LightThemeToTime
                };

                if (lightThemePeriod.From == lightThemePeriod.To || lightThemePeriod.From > lightThemePeriod.To)
                    return null;

                return lightThemePeriod;
            }
            return null;
        }
    }
    public class LightThemePeriod
    {
        public System.TimeSpan From { get; set; }
        public System.TimeSpan To { get; set; }
        /// <summary>
        /// The date is taken from DateTime.Now on each read, so the values move to the next day
        /// after midnight.
        /// </summary>
        public DateTime TimeFrom { get { return DateTime.Now.Date.Add(From); } }
        public DateTime TimeTo { get { return DateTime.Now.Date.Add(To); } }
    }
}
