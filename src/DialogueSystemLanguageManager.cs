using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization.Settings;

/// <summary>
/// Passes the Unity Localization language to the Dialogue System.
/// </summary>
public class DialogueSystemLanguageManager : MonoBehaviour
{
    // Start is called before the first frame update
    IEnumerator Start()
    {
        // Wait for localization system to initialize, if necessary
        yield return LocalizationSettings.InitializationOperation;

        // Forces the "change language" code to run on startup with the current
        // language, so this default language doesn't have to be selected in the
        // project's Locale Settings object:
        OnLocaleChanged(LocalizationSettings.SelectedLocale);
    }

    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    void OnLocaleChanged(UnityEngine.Localization.Locale obj)
    {
        var lang = obj.Identifier.Code;
        // Brazilian Portuguese maps to the plain pt code that the Dialogue System uses.
        if (lang == "pt-BR")
        {
            lang = "pt";
        }
        DialogueManager.SetLanguage(lang);
    }

    public void LogCurrentDialogue()
    {
        Debug.Log("----> " + DialogueManager.lastConversationStarted);
    }
}
