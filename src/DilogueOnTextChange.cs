/*
 * When a TextMeshPro field's text changes, a trimmed text containing "_key" is treated as an entry
 * key and replaced with its localized string.
 */
using UnityEngine;
using TMPro;
using PixelCrushers.DialogueSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.PropertyVariants.TrackedProperties;
using UnityEngine.Localization.Components;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class DilogueOnTextChange : MonoBehaviour
{
    public TextMeshProUGUI TextField;
    UnityEngine.Localization.Settings.LocalizedStringDatabase db;
    public void OnTextChange()
    {
        if (db == null)
        {
            // The string database is fetched on the first call and cached.
            db = LocalizationSettings.Instance.GetStringDatabase();
        }
        var text = TextField.text.Trim();
        if (text.Contains("_key"))
        {
            // Passing a null locale lets the database use the currently selected locale.
            TextField.text = db.GetLocalizedString(text, selectedLocale: null);
        }
    }
}
