using System.Collections.Generic;
using Garvifen.BusinessObjects.Service;

namespace Interfaces.DB
{
    public interface IDBLanguageManager
    {
        /// <summary>
        /// Nested dictionaries for one language, keyed by int, then string, then int.
        /// </summary>
        Dictionary<int, Dictionary<string, Dictionary<int, string>>> FillLanguageDictionary(int langId);

        int GetLanguageId(string name);

        void UpdateLanguages(List<ServicePageLangParam> languages);
    }
}
