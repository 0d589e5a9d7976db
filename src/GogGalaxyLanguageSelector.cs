/*
 * A startup locale selector for Unity Localization that always returns null, so it never chooses a
 * locale.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

[Serializable]
[UnityEngine.Localization.DisplayName("GogGalaxy Language Selector")]
public class GogGalaxyLanguageSelector : IStartupLocaleSelector
{
    public Locale GetStartupLocale(ILocalesProvider availableLocales)
    {
        return default;
    }
}
