using System.IO;
using System.Linq;
using System.Collections.Generic;
using SettingsConfig;
using SettingsConfig.Sections;

namespace Dispatcher.Helpers.UI
{
    /// <summary>
    /// Предоставляет методы для работы с анимациями на экране заставке
    /// </summary>
    public static class SplashScreenLoaderHelper
    {

        /// <summary>
        /// Folder name used for the default skin and for any skin that has no entry below.
        /// </summary>
        private const string DefaultLoader = "";

        /// <summary>
        /// Отопоражает названия скинов с папками анимаций
        /// </summary>
        /// <remarks>
        /// Значения словаря содержат имена папок с анимациями в папке resources
        /// </remarks>
		public static readonly Dictionary<string, string> SplashScreenLoaders = new Dictionary<string, string>()
        {
            {"Default", DefaultLoader },
            {"BrideVia", "Taltatro"},
        };

        private static SettingsConfig.Settings Settings => SettingsManagerContainer.SettingsManager.Settings;

        private static UISettings UISettings => Settings.UISettings;

        /// <summary>
        /// Возвращает папку с анимациями по переданному скину.
        /// </summary>
        public static string GetLoaderFolderBySkin(string skinName)
        {
            // Null or empty skin names get the default folder. Other names are matched by prefix
            // in dictionary order, so "BrideViaRent" gives "Taltatro". A name with no match
            // gets a null Value, which falls back to the default.
            if (string.IsNullOrEmpty(skinName))
                return DefaultLoader;

            //Иногда к названию скина дописывают дополнительную информацию, например аренду
            return SplashScreenLoaders.FirstOrDefault(x => skinName.StartsWith(x.Key)).Value ?? DefaultLoader;
        }

        /// <summary>
        /// Возвращает папку с анимациями по скину загружаемому в программе
        /// </summary>
        /// <returns></returns>
        public static string GetLoaderFolderBySkin()
        {
            return GetLoaderFolderBySkin(UISettings.Skin);
        }

        /// <summary>
        /// Возвращает путь до файлов анимаций
        /// </summary>
        public static string GetLoaderImagePath(LoaderType typeScreenLoader)
        {
            // The enum member name becomes the file name. For example, skin "BrideVia" with
            // loader type X gives "resources\Taltatro\X.png".
            return Path.Combine(Path.Combine("resources", GetLoaderFolderBySkin()),
                string.Format("{0}.png", typeScreenLoader));
        }

    }
}
