// Host side of the Localization stand-in (the engine's Localization package is not available here): the
// locales, string tables and startup selectors that the project's localization assets would hold.
// EngineStandIn.Reset brings back the default content: locales "en" (selected unless a startup
// selector picks another) and "es", no strings, no startup selectors.
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization
{
    public static class LocalizationStandIn
    {
        /// <summary>The table used when a lookup names none (LocalizedStringDatabase.GetLocalizedString(key)); "Default" at start.</summary>
        public static string DefaultTable
        {
            get => LocalizationSettings.defaultTable;
            set => LocalizationSettings.defaultTable = value;
        }

        /// <summary>Adds a locale to the available ones (the existing one if the code is there already).</summary>
        public static Locale AddLocale(string code, string localeName)
        {
            var existing = LocalizationSettings.locales.GetLocale(new LocaleIdentifier(code));
            if (existing != null) return existing;
            var locale = Locale.Create(code, localeName);
            LocalizationSettings.locales.Locales.Add(locale);
            return locale;
        }

        /// <summary>Sets the text of an entry of a string table for one locale.</summary>
        public static void AddEntry(string table, string key, string localeCode, string value)
        {
            var tables = LocalizationSettings.Instance.GetStringDatabase().tables;
            if (!tables.TryGetValue(table, out var entries)) tables[table] = entries = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();
            if (!entries.TryGetValue(key, out var texts)) entries[key] = texts = new System.Collections.Generic.Dictionary<string, string>();
            texts[localeCode] = value;
        }

        /// <summary>Adds a startup selector after those already added; they choose the locale at the first use of the settings.</summary>
        public static void AddStartupSelector(IStartupLocaleSelector selector) => LocalizationSettings.startupSelectors.Add(selector);
    }
}
