/*
 * Picks the startup locale from the language reported by the Steam client. Each known language
 * name is mapped to a locale code, and that locale is looked up in the available locales. When
 * Steam is not initialized or the language is not in the table, the method returns null. In Unity
 * Localization, that lets the next startup selector decide.
 */
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine;

[System.Serializable]
[DisplayName("Steam Language Selector")]
public class SteamLanguageSelector : IStartupLocaleSelector
{
    public Locale GetStartupLocale(ILocalesProvider availableLocales)
    {
        if (SteamManager.Initialized)
        {
            var language = Steamworks.SteamApps.GetCurrentGameLanguage();
            string localeCode = null;

            // Both "spanish" and "latam" map to "es"; any other name leaves localeCode null.
            switch (language)
            {
                case "english":
                    localeCode = "en";
                    break;
                case "german":
                    localeCode = "de";
                    break;
                case "french":
                    localeCode = "fr";
                    break;
                case "spanish":
                    localeCode = "es";
                    break;
                case "schinese":
                    localeCode = "zh";
                    break;
                case "brazilian":
                    localeCode = "pt-BR";
                    break;
                case "russian":
                    localeCode = "ru";
                    break;
                case "tchinese":
                    localeCode = "zh-TW";
                    break;
                case "japanese":
                    localeCode = "ja";
                    break;
                case "latam":
                    localeCode = "es";
                    break;
            }

            if (localeCode == null)
                return null;

            return availableLocales.GetLocale(new LocaleIdentifier(localeCode));
        }

        return null;
    }
}
