/*
 * Builds a language context, registers a dictionary for each of three fixed cultures unless that
 * culture is listed as disabled, then loads the language.
 */
using System.Globalization;
using System.Linq;
using Interfaces;
using Repositories.Language;

namespace AppConfigurator.Loaders
{
    class LanguageLoader : ILoader
    {
        public void Load()
        {
            var context = new LanguageContext();
            var cultures = new[] {"uk-UA", "ru-RU", "en-US"};
            foreach (var culture in cultures)
                if (!context.DisabledLanguages.Contains(culture))
                    context.RegisterDictionary(CultureInfo.GetCultureInfo(culture));
            context.LoadLanguage();
        }
    }
}
