/*
 * Holds translated texts for one culture, loaded from the lazily resolved IDBLanguageManager after
 * mapping the culture's English name to a language id. Data nests uid, then property name, then
 * service id, then text. Load fills it once unless forced, Clear drops it so the next Load fetches
 * again, and Translate only reads it.
 */
namespace Repositories.Language
{
    using Interfaces.DB;
    using System.Collections.Generic;
    using System.Globalization;

using Utilities;
using Utilities.ExtensionHelpers;

internal class LanguageDictionary
	{
		private IDBLanguageManager languageDataProvider;
		private CultureInfo culture;

		public LanguageDictionary(string cultureName)
		{
			CultureName = cultureName;
		}

		public Dictionary<int, Dictionary<string, Dictionary<int, string>>> Data { get; set; }
		protected IDBLanguageManager LanguageDataProvider
		{
			get { return languageDataProvider ?? (languageDataProvider = DependencyManager.Resolve<IDBLanguageManager>()); }
		}
		public string CultureName { get; private set; }
		public CultureInfo CultureInfo
		{
			get { return culture ?? (culture = CultureInfo.GetCultureInfo(CultureName)); }
		}
		public string EnglishCultureName
		{
			get
			{
				CultureInfo info = CultureInfo;
				// Strips the region part, e.g. "English (United States)" has '(' at 8 and yields
				// Substring(0, 7) = "English", also dropping the space; a name without '(' is
				// returned whole.
				int brakePosition = info.EnglishName.IndexOf('(');
				if (brakePosition < 1)
					return info.EnglishName;
				return info.EnglishName.Substring(0, brakePosition - 1);
			}
		}
		public void Reload()
		{
			Load(force:true);
		}
		public void Clear()
		{
			IsLoaded = false;
			if (Data != null)
				Data.Clear();
			Data = null;
		}

		public bool IsLoaded { get; set; }


		public int Load(bool force=false)
		{
			// Returns 0 without refetching when data is already present; Reload passes force to
			// replace it.
			if (Data != null && !force)
				return 0;
			int languageId = LanguageDataProvider.GetLanguageId(EnglishCultureName);
			Data = LanguageDataProvider.FillLanguageDictionary(languageId);
			var count = Data.SafeCount();
			// IsLoaded is true only when the fetch returned at least one entry.
			IsLoaded = count > 0;
			return count;
		}
		public string Translate(int uid, string propertyName, int serviceId, string defaultValue)
		{
			// A null default becomes, for uid 5, "UID = 5", so a missing translation stays
			// identifiable.
			defaultValue = defaultValue ?? string.Format("UID = {0}", uid);
			if (Data == null)
				return defaultValue;
			if (string.IsNullOrEmpty(propertyName))
				return defaultValue;
			if (!Data.ContainsKey(uid))
				return defaultValue;
			var properties = Data[uid];
			if (!properties.ContainsKey(propertyName))
			{
				// These display properties fall back to the uid's "Text" entry; ButtonText does so
				// only when the uid has exactly one property. "Text" matches none of these names,
				// so the recursion stops after one level.
				if (propertyName.Equals("Content") || propertyName.Equals("BindableText") || propertyName.Equals("FormattedText") || propertyName.Equals("CueText") ||
				propertyName.Equals("LabelText") || propertyName=="Tag" ||
				propertyName.Equals("FirstLabelText") || propertyName.Equals("SecondLabelText") || propertyName.Equals("DisplayText")||
				propertyName.Contains("Cue") || (propertyName.Equals("ButtonText") && properties.Count==1))
					return Translate(uid, "Text", serviceId, defaultValue);
				return defaultValue;
			}
			var servicesValues = properties[propertyName];
			string translateValue;
			// An entry for the exact service wins; otherwise the entry under service id 0 serves
			// as the shared value.
			if (servicesValues.ContainsKey(serviceId))
				translateValue = servicesValues[serviceId];
			else if (servicesValues.ContainsKey(0))
				translateValue = servicesValues[0];
			else
				return defaultValue;
			return translateValue;
		}

	}
}
