// Stand-in for the engine's Localization package (UnityEngine.Localization.Settings), not available here:
// the available locales, the selected locale (chosen at first use by the startup selectors the host
// registered, else the first locale) and its changed event, and the string database.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        static readonly LocalizationSettings instance = new LocalizationSettings();
        internal static readonly LocalesProvider locales = new LocalesProvider();
        internal static readonly List<IStartupLocaleSelector> startupSelectors = new List<IStartupLocaleSelector>();
        static readonly LocalizedStringDatabase stringDatabase = new LocalizedStringDatabase();
        static readonly LocalizationInitializationOperation initialization = new LocalizationInitializationOperation();
        static Locale selectedLocale;
        internal static string defaultTable = "Default";

        static LocalizationSettings()
        {
            EngineStandIn.ResetHooks += ResetToDefaults;
            ResetToDefaults();
        }

        LocalizationSettings()
        {
        }

        /// <summary>Back to the default content: locales "en" and "es", no strings or startup selectors, not initialized.</summary>
        internal static void ResetToDefaults()
        {
            locales.Locales.Clear();
            startupSelectors.Clear();
            stringDatabase.tables.Clear();
            SelectedLocaleChanged = null;
            selectedLocale = null;
            initialization.IsDone = false;
            defaultTable = "Default";
            LocalizationStandIn.AddLocale("en", "English");
            LocalizationStandIn.AddLocale("es", "Spanish");
        }

        public static LocalizationSettings Instance => instance;

        public static ILocalesProvider AvailableLocales => locales;

        /// <summary>Finished at once here: the first use picks the startup locale.</summary>
        public static LocalizationInitializationOperation InitializationOperation
        {
            get
            {
                Initialize();
                return initialization;
            }
        }

        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get
            {
                Initialize();
                return selectedLocale;
            }
            set
            {
                Initialize();
                if (ReferenceEquals(selectedLocale, value)) return;
                selectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        public LocalizedStringDatabase GetStringDatabase() => stringDatabase;

        /// <summary>The first locale a startup selector returns, in the order registered, else the first available one.</summary>
        static void Initialize()
        {
            if (initialization.IsDone) return;
            initialization.IsDone = true;
            foreach (var selector in startupSelectors.ToArray())
            {
                var locale = selector.GetStartupLocale(locales);
                if (locale != null)
                {
                    selectedLocale = locale;
                    return;
                }
            }
            selectedLocale = locales.Locales.Count > 0 ? locales.Locales[0] : null;
        }
    }

    /// <summary>What LocalizationSettings.InitializationOperation returns; a coroutine can yield it.</summary>
    public sealed class LocalizationInitializationOperation : IEnumerator
    {
        public bool IsDone { get; internal set; }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !IsDone;

        void IEnumerator.Reset()
        {
        }
    }

    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }

        Locale GetLocale(LocaleIdentifier id);
    }

    public class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        /// <summary>The locale with this code, or null.</summary>
        public Locale GetLocale(LocaleIdentifier id)
        {
            foreach (var locale in Locales)
                if (locale != null && locale.Identifier == id) return locale;
            return null;
        }
    }

    /// <summary>Picks the locale at start-up; null lets the next selector decide.</summary>
    public interface IStartupLocaleSelector
    {
        Locale GetStartupLocale(ILocalesProvider availableLocales);
    }

    /// <summary>The startup selector that picks the locale code saved under PlayerPreferenceKey in PlayerPrefs.</summary>
    [Serializable]
    public class PlayerPrefLocaleSelector : IStartupLocaleSelector
    {
        public string PlayerPreferenceKey { get; set; } = "selected-locale";

        public Locale GetStartupLocale(ILocalesProvider availableLocales)
        {
            if (!PlayerPrefs.HasKey(PlayerPreferenceKey)) return null;
            var code = PlayerPrefs.GetString(PlayerPreferenceKey);
            return string.IsNullOrEmpty(code) ? null : availableLocales.GetLocale(new LocaleIdentifier(code));
        }
    }

    /// <summary>The string tables: table name, entry key, locale code, text.</summary>
    public class LocalizedStringDatabase
    {
        internal readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> tables
            = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        /// <summary>The entry of the default table (LocalizationStandIn.DefaultTable); its key when missing. A null locale means the selected one.</summary>
        public string GetLocalizedString(TableEntryReference tableEntryReference, Locale selectedLocale = null)
            => GetLocalizedString(default(TableReference), tableEntryReference, selectedLocale);

        /// <summary>The entry of the table (the default table when not set); its key when missing. A null locale means the selected one.</summary>
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, Locale selectedLocale = null)
        {
            var locale = selectedLocale != null ? selectedLocale : LocalizationSettings.SelectedLocale;
            string table = tableReference.IsEmpty ? LocalizationSettings.defaultTable : tableReference.TableCollectionName;
            string key = tableEntryReference.Key;
            if (locale != null
                && tables.TryGetValue(table ?? "", out var entries)
                && entries.TryGetValue(key, out var texts)
                && texts.TryGetValue(locale.Identifier.Code ?? "", out var text))
                return text;
            return key;
        }
    }
}
