/*
 * Manages the UI language: per-culture dictionaries in static registries, the current culture and
 * dictionary, and translation of numeric text ids. Setting Culture loads that culture's
 * dictionary, or the first registered one if it has none, and raises PropertyChanged with
 * "Culture" so bindings refresh. A failed load falls back to the default language. The default is
 * the kiosk property, then the saved UI setting, each only if registered, then "uk-UA". Cultures
 * must be registered before a language change finds a dictionary, and since state is static, every
 * instance shares the culture, dictionary and registries.
 */
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Language;
using log4net;
using SettingsConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Repositories.Language
{
    internal sealed class LanguageContext : ILanguageContext, INotifyPropertyChanged
    {
        private static readonly ILog Logger = LogManager.GetLogger("LanguageContext");

        /// <summary>
        /// Main registry; GetDictionary and RegisteredCultures read from it.
        /// </summary>
        internal static readonly Dictionary<CultureInfo, LanguageDictionary> RegisteredDictionaries = new Dictionary<CultureInfo, LanguageDictionary>();
        /// <summary>
        /// Subset registered for keyboards, skipping cultures in DisabledKeyboardLanguages at
        /// registration time.
        /// </summary>
        internal static readonly Dictionary<CultureInfo, LanguageDictionary> RegisteredKeyboardLang = new Dictionary<CultureInfo, LanguageDictionary>();

        private IClientServiceContext clientServiceContext;

        public IClientServiceContext ClientServiceContext =>
            clientServiceContext ?? (clientServiceContext = DependencyManager.Resolve<IClientServiceContext>());

        private IDBKioskData _dBKiosk => _dbKioskData ?? (_dbKioskData = DependencyManager.Resolve<IDBKioskData>());

        private IDBKioskData _dbKioskData;
        private static CultureInfo cultureInfo;
        private static LanguageDictionary dictionary;
        private static Settings setting;
        private static SettingsManager settingsManager;
        /// <summary>
        /// Filled on first read of DisabledKeyboardLanguages and never refreshed afterwards.
        /// </summary>
        private static IEnumerable<string> _disabledKeyboardLanguages;
        /// <summary>
        /// Re-reads the kiosk property on every access. If the property holds an unregistered
        /// "en-US" and the setting a registered "ru-RU", the result is "ru-RU".
        /// </summary>
        private string DefaultLang
        {
            get
            {
                var culture = _dBKiosk.GetKioskProperty(KioskPropertyKeys.vp_kiosk_default_language);
                if (RegisteredCultures.Any(c => c.Name == culture))
                    return culture;
                if (RegisteredCultures.Any(c => c.Name == Setting.UISettings.Language))
                    return Setting.UISettings.Language;
                return defaultLang;
            }
        }

        public Settings Setting => setting ?? (setting = DependencyManager.Resolve<SettingsManager>().Settings);
        public SettingsManager SettingsManager => settingsManager ?? (settingsManager = DependencyManager.Resolve<SettingsManager>());

        /// <summary>
        /// Last fallback, returned even when no dictionary is registered for it.
        /// </summary>
        private const string defaultLang = "uk-UA";
        public CultureInfo DefaultCulture => CultureInfo.GetCultureInfo(defaultLang);

        public CultureInfo Culture
        {
            get { return cultureInfo; }
            set
            {
                Logger.WarnFormat("Установка языка {0}", value);
                if (value == null)
                    throw new ArgumentNullException("value");

                // Skips reloading only when the culture is unchanged and a dictionary is already
                // present.
                if (value.Equals(cultureInfo) && Dictionary != null)
                {
                    Logger.WarnFormat("Язык {0} уже установлен", value);
                    return;
                }

                try
                {
                    Logger.WarnFormat("Загрузка словаря для языка {0}", value);
                    // Assigned before loading, so a failed load still leaves this culture set
                    // until the default is applied.
                    cultureInfo = value;
                    LoadCurrentDictionary();
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                    Logger.WarnFormat("Установка языка поумолчанию... {0}", Setting.UISettings.Language);
                    ChangeLanguageToDefault();
                }
            }
        }

        private LanguageDictionary Dictionary
        {
            get { return dictionary; }
            // Raises the change with BindablePath ("Culture") only when the dictionary object
            // really changes.
            set
            {
                if (value == dictionary)
                    return;

                dictionary = value;
                OnPropertyChanged(BindablePath);
            }
        }

        public CultureInfo[] RegisteredCultures => RegisteredDictionaries.Keys.ToArray();

        public CultureInfo[] RegisteredKeyboardCultures => RegisteredKeyboardLang.Keys.ToArray();

        /// <summary>
        /// Read fresh on each call. "en-US, ru-RU,," yields ["en-US", "ru-RU"], and the default
        /// language is never listed. Errors are logged and give an empty list.
        /// </summary>
        public IEnumerable<string> DisabledLanguages
        {
            get
            {
                try
                {
                    var value = _dBKiosk.GetKioskProperty(KioskPropertyKeys.vp_kiosk_disabled_languages);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value.Split(new[] { ',' })
                            .Select(l => l.Trim())
                            .Where(x => x != DefaultLang && !string.IsNullOrEmpty(x))
                            .ToList();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Не вірний формат списку вимкнених мов");
                    Logger.Error(e);
                }
                return new List<string>();
            }
        }

        /// <summary>
        /// Cached after the first read, including the empty result, so later changes to the kiosk
        /// property are not seen.
        /// </summary>
        public IEnumerable<string> DisabledKeyboardLanguages
        {
            get
            {
                try
                {
                    if (_disabledKeyboardLanguages != null)
                        return _disabledKeyboardLanguages;

                    var value = _dBKiosk.GetKioskProperty(KioskPropertyKeys.vp_kiosk_disabled_keyboard_languages);
                    if (!string.IsNullOrEmpty(value))
                    {
                        var list = StringHelper.GetList(value, null)
                            .Where(x => x != DefaultLang && !string.IsNullOrEmpty(x))
                            .ToList();
                        _disabledKeyboardLanguages = list;
                        return list;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Не вірний формат списку вимкнених розкладок ");
                    Logger.Error(e);
                }
                var empty = new List<string>();
                _disabledKeyboardLanguages = empty;
                return empty;
            }
        }

        public string BindablePath => "Culture";

        public bool HasUid(int uid)
        {
            // Copied to a local so the null check and lookup use the same dictionary.
            var dict = Dictionary;
            return dict?.Data != null && dict.Data.ContainsKey(uid);
        }

        /// <summary>
        /// Empties each dictionary's contents but keeps them registered.
        /// </summary>
        public void ClearCache()
        {
            foreach (var dict in RegisteredDictionaries.Values)
            {
                dict?.Clear();
            }
        }

        /// <summary>
        /// Needs a current dictionary; with none loaded this throws.
        /// </summary>
        public void Reload()
        {
            Dictionary.Reload();
        }

        /// <summary>
        /// A non-numeric id returns null; "12" is translated as id 12.
        /// </summary>
        public string Translate(string uid)
        {
            if (!int.TryParse(uid, out int iUid))
            {
                return null;
            }
            return Translate(iUid);
        }

        public string Translate(string uid, string defaultValue)
        {
            if (!int.TryParse(uid, out int iUid))
            {
                return defaultValue;
            }
            return Translate(Dictionary, iUid, defaultValue: defaultValue);
        }

        public string TranslateWithDefault(int uid, string defaultValue)
        {
            return Translate(Dictionary, uid, defaultValue: defaultValue);
        }

        public string Translate(int uid)
        {
            return Translate(Dictionary, uid);
        }

        /// <summary>
        /// An unregistered culture falls back to the first registered dictionary; an unknown
        /// culture name makes GetCultureInfo throw.
        /// </summary>
        public string Translate(int uid, string cultureName)
        {
            LanguageDictionary dict = GetDictionary(CultureInfo.GetCultureInfo(cultureName));

            return Translate(dict, uid);
        }

        public string Translate(int uid, string propertyName, string defaultValue)
        {
            return Translate(Dictionary, uid, propertyName, defaultValue);
        }

        /// <summary>
        /// Passes the current service id so the dictionary can pick service-specific text, then
        /// converts character codes in the result. Without a dictionary, defaultValue is returned.
        /// </summary>
        string Translate(LanguageDictionary dict, int uid, string propertyName = "Text", string defaultValue = null)
        {
            if (dict != null)
            {
                return dict.Translate(uid, propertyName, ClientServiceContext.CurrentServiceID, defaultValue).ReplaceCharacterCodeToSymbols();
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns false only for exceptions raised here, such as an unknown culture name;
        /// dictionary load errors are handled inside the Culture setter.
        /// </summary>
        public bool ChangeLanguage(string name)
        {
            try
            {
                if (Culture != null && Culture.Name == name)
                    return true;

                Culture = CultureInfo.GetCultureInfo(name);

                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Persists the culture only when the change succeeded.
        /// </summary>
        public bool ChangeAndSaveLanguage(string name)
        {
            var res = ChangeLanguage(name);
            if (res)
            {
                Setting.UISettings.Language = Culture.Name;
                SettingsManager.Save();
            }
            return res;
        }

        /// <summary>
        /// Saves settings only when the stored language differs, avoiding a write on every call.
        /// </summary>
        public void ChangeLanguageToDefault()
        {
            ChangeLanguage(DefaultLang);

            if (Setting.UISettings.Language != DefaultLang)
            {
                Setting.UISettings.Language = DefaultLang;
                SettingsManager.Save();
            }
        }

        /// <summary>
        /// The loaded dictionary may belong to another culture when the requested one is
        /// unregistered. With no registrations, Dictionary becomes null while Culture keeps the
        /// requested value.
        /// </summary>
        private void LoadCurrentDictionary()
        {
            var culture = Culture;

            var newDictionary = GetDictionary(culture);

            if (newDictionary == null)
            {
                Logger.InfoFormat("Словарь языка {0} пуст", culture);
            }
            else
            {
                // Affects only the calling thread's UI culture.
                Thread.CurrentThread.CurrentUICulture = culture;
                if (!newDictionary.IsLoaded)
                {
                    // Loads once per dictionary; later switches back reuse the loaded data.
                    var count = newDictionary.Load(false);
                    Logger.DebugFormat("Загружено {0} текстов для языка {1}", count, culture);
                }
            }

            Dictionary = newDictionary;
        }

        /// <summary>
        /// A duplicate culture only logs a warning and keeps the existing dictionary.
        /// </summary>
        public void RegisterDictionary(CultureInfo culture)
        {
            var dict = new LanguageDictionary(culture.Name);
            if (!RegisteredDictionaries.ContainsKey(culture))
            {
                RegisteredDictionaries.Add(culture, dict);
                if (!DisabledKeyboardLanguages.Contains(culture.Name))
                    RegisteredKeyboardLang.Add(culture, dict);
            }
            else
            {
                Logger.WarnFormat("Cловарь {0} уже зарегистрирован!", culture);
            }
        }

        /// <summary>
        /// Removes only from the main registry; the keyboard registry keeps its entry.
        /// </summary>
        public void UnregisterDictionary(CultureInfo culture)
        {
            if (RegisteredDictionaries.ContainsKey(culture))
                RegisteredDictionaries.Remove(culture);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Forces bindings to refresh without changing the culture.
        /// </summary>
        public void TriggerLanguageUpdate()
        {
            OnPropertyChanged(BindablePath);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// With "de-DE" unregistered and "uk-UA" and "en-US" registered, this returns whichever
        /// dictionary the dictionary enumerates first. It returns null only when nothing is
        /// registered.
        /// </summary>
        public static LanguageDictionary GetDictionary(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
                throw new ArgumentNullException("cultureInfo");

            if (RegisteredDictionaries.ContainsKey(cultureInfo))
                return RegisteredDictionaries[cultureInfo];
            if (RegisteredDictionaries.Any())
                return RegisteredDictionaries.First().Value;
            return null;
        }

        /// <summary>
        /// Startup entry point; always applies the default language.
        /// </summary>
        public void LoadLanguage()
        {
            ChangeLanguageToDefault();
        }
    }
}
