using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Interfaces.Language
{
    /// <summary>
    /// The interface language: the current culture and translation of UIDs into its texts.
    /// </summary>
    public interface ILanguageContext : INotifyPropertyChanged
    {
        CultureInfo Culture { get; set; }

        CultureInfo DefaultCulture { get; }

        CultureInfo[] RegisteredCultures { get; }

        CultureInfo[] RegisteredKeyboardCultures { get; }

        IEnumerable<string> DisabledLanguages { get; }

        IEnumerable<string> DisabledKeyboardLanguages { get; }

        /// <summary>
        /// Property path that bindings follow to refresh on a language change.
        /// </summary>
        string BindablePath { get; }

        bool HasUid(int uid);

        void ClearCache();

        void Reload();

        string Translate(string uid);

        string Translate(string uid, string defaultValue);

        string Translate(int uid);

        string Translate(int uid, string cultureName);

        string Translate(int uid, string propertyName, string defaultValue);

        string TranslateWithDefault(int uid, string defaultValue);

        bool ChangeLanguage(string name);

        bool ChangeAndSaveLanguage(string name);

        void ChangeLanguageToDefault();

        void RegisterDictionary(CultureInfo culture);

        void UnregisterDictionary(CultureInfo culture);

        void TriggerLanguageUpdate();

        void LoadLanguage();
    }
}
