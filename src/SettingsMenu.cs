/*
 * Drives the settings screen. The nested static SettingsManager saves each option in PlayerPrefs
 * under version-suffixed keys and applies it to the engine, to FMOD buses or to the brightness
 * manager. The MonoBehaviour wires the menu's selectors and buttons to those properties. Start
 * fills every selector from stored values, reapplies the stored graphics and audio values, then
 * hides all panels. goToState shows one panel at a time and restores the remembered focus a frame
 * later, while goBack steps back to the main panel or exits. Update maps UICancel to goBack and
 * rebuilds the resolution list when the window's display changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using DV.Events;
using DV.Sets;
using FMOD;
using FMODUnity;
using Rewired;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using CheckBox = Rewired.UI.ControlMapper.CheckBox;
using Random = UnityEngine.Random;
using static SettingsMenu;

public class SettingsMenu : MonoBehaviour
{
    // --- SETTINGS MANAGER ---
    public static class SettingsManager
    {
        // --- Version Management ---
        private static string SettingsVersion = " v0.3";

        // --- PlayerPrefs Keys ---
        private static string brightnessKey = "brightness-level" + SettingsVersion;
        /// <summary>
        /// Every key ends with SettingsVersion, so changing that suffix makes every setting read
        /// its default again, because values saved under the previous keys are no longer looked up.
        /// </summary>
        private static string localizationKey = "selected-locale" + SettingsVersion;
        private static string vibrationKey = "controller-vibration" + SettingsVersion;
        private static string screenShakeKey = "screen-shake" + SettingsVersion;
        private static string vsyncKey = "vsync-active" + SettingsVersion;
        private static string qualityKey = "quality-active" + SettingsVersion;
        private static string antialiasingKey = "antialiasing-level" + SettingsVersion;
        private static string masterKey = "master-volume" + SettingsVersion;
        private static string musicKey = "music-volume" + SettingsVersion;
        private static string ambientKey = "ambient-volume" + SettingsVersion;
        private static string effectsKey = "effects-volume" + SettingsVersion;
        /// <summary>
        /// FMOD bus paths: "bus:/" is FMOD's master bus, and the other two are child buses for
        /// music and sound effects.
        /// </summary>
        private static string masterMixerParameter = "bus:/";
        private static string musicMixerParameter = "bus:/Music";
        private static string effectsMixerParameter = "bus:/SFX";
        /// <summary>
        /// Scales only the gain sent to the SFX bus in EffectsVolume's setter. The stored effects
        /// volume stays the unscaled slider value, and a new multiplier takes effect at the next
        /// EffectsVolume assignment.
        /// </summary>
        public static float effectsMultiplier = 1f;


        // --- PROPERTIES ---
        public static bool Vibration
        {
            // Defaults to on when nothing has been saved yet.
            get => getBoolean(vibrationKey, true);
            set => setBoolean(vibrationKey, value);
        }
        
        /// <summary>
        /// Defaults to 0.5. The setter saves the value and pushes it to the BrightnessManager
        /// singleton in the same step.
        /// </summary>
        public static float ScreenBrightness
        {
            get => getFloat(brightnessKey, 0.5f);
            set {
                setFloat(brightnessKey, value); 
                GlobalBehaviour<BrightnessManager>.Instance.UpdateBrightness(value);
            }
        }
        
        public static bool ScreenShake
        {
            get => getBoolean(screenShakeKey, true);
            set => setBoolean(screenShakeKey, value);
        }
        
        /// <summary>
        /// Not stored under a settings key. It reads and writes the engine's fullscreen flag
        /// directly.
        /// </summary>
        public static bool FullScreen
        {
            get => Screen.fullScreen;
            set => Screen.fullScreen = value;
        }
        public static bool Vsync
        {
            get => getBoolean(vsyncKey, true);
            // With vsync on, vSyncCount 1 syncs to the display and the frame target is 60. With
            // vsync off, vSyncCount 0 hands frame pacing to targetFrameRate, which is raised to
            // 2000.
            set {
                setBoolean(vsyncKey, value);
                if(value) 
                {
                    QualitySettings.vSyncCount = 1;
                    Application.targetFrameRate = 60;
                } 
                else 
                {
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = 2000;
                }

            }
        }

        public static List<Resolution> getUniqueResolutions()
        {
            Resolution[] resolutions = Screen.resolutions;

            List<Resolution> uniqueResolutions = new List<Resolution>(resolutions.Length);

            for(int i = 0; i < resolutions.Length; i++)
            {
                // Becomes true once an already-kept entry has the same size. The loop then stops,
                // and the new entry is added only if no match was found.
                bool unique = false;
                Resolution newRes = resolutions[i];

                for(int j = 0; j < uniqueResolutions.Count; j++)
                {
                    unique = (uniqueResolutions[j].width == newRes.width && uniqueResolutions[j].height == newRes.height);
                    if (unique) break;
                }

                if(!unique)
                {
                    uniqueResolutions.Add(newRes);
                }
            }

            return uniqueResolutions;
        }
        /// <summary>
        /// An index into getUniqueResolutions, not a size. The getter returns the index of the
        /// entry equal to the current window size, or 0 if none matches. The setter applies the
        /// chosen size and keeps the current fullscreen state.
        /// </summary>
        public static int Resolution
        {
            get
            {
                var uniqueResolutions = getUniqueResolutions();
                Rect windowRect = new Rect(0, 0, Screen.width, Screen.height);
                for(int i = 0; i < uniqueResolutions.Count; i++)
                {
                    if(windowRect.width == uniqueResolutions[i].width)
                    {
                        if(windowRect.height == uniqueResolutions[i].height)
                        {
                            return i;
                        }
                    }
                }

                return 0;
            }
            set {
                var uniqueResolutions = getUniqueResolutions();
                // Keeps the index inside the list. With 5 entries, 7 becomes 4 and -1 becomes 0.
                value = Math.Clamp(value, 0, uniqueResolutions.Count - 1);
                Resolution resolution = uniqueResolutions[value];
                Screen.SetResolution(resolution.width, resolution.height, FullScreen);
            }
        }
        
        /// <summary>
        /// Switches the active locale at once, which raises
        /// LocalizationSettings.SelectedLocaleChanged (handled by OnLocaleChanged below). It also
        /// saves the locale's identifier code.
        /// </summary>
        public static void SetLocale(Locale locale)
        {
            LocalizationSettings.SelectedLocale = locale;
            PlayerPrefs.SetString(localizationKey, locale.Identifier.Code);
        }
        
        public static int QualityLevel
        {
            // Saved as a float and truncated back to an int on read. Defaults to 3.
            get => (int)getFloat(qualityKey, 3);
            set {
                int val = value;
                // Limits the level to 0 to 3, so 5 becomes 3 and -2 becomes 0.
                val = Math.Clamp(val, 0, 3);
                setFloat(qualityKey, val);
                QualitySettings.SetQualityLevel(val);
                // Setting a quality level applies that level's own settings, which include
                // vSyncCount. Reassigning Vsync to itself puts the saved vsync choice and frame
                // target back on top.
                Vsync = Vsync;
            }
        }

        
        private static float scaledVolume(float vol) {
            if(vol <= 0.0) return -80;
            return Mathf.Log10(vol) * 20;
        }

        public static float MasterVolume
        {
            // Volumes default to 1. The stored slider value is passed unchanged to FMOD's
            // Bus.setVolume, which takes a linear gain.
            get => getFloat(masterKey, 1);
            set {
                setFloat(masterKey, value);
                RuntimeManager.GetBus(masterMixerParameter).setVolume(value);
            }
        }
        
        public static float MusicVolume
        {
            get => getFloat(musicKey, 1);
            set {
                setFloat(musicKey, value);
                RuntimeManager.GetBus(musicMixerParameter).setVolume(value);
            }
        }
        
        public static float AmbientVolume
        {
            get => getFloat(ambientKey, 1);
            set {setFloat(ambientKey, value);}
        }
        
        public static float EffectsVolume
        {
            get => getFloat(effectsKey, 1);
            set {
                setFloat(effectsKey, value);
                // For example, a slider value of 0.8 with effectsMultiplier 0.5 gives the SFX bus
                // a gain of 0.4, while 0.8 is what gets saved.
                RuntimeManager.GetBus(effectsMixerParameter).setVolume(value * effectsMultiplier);
            }
        }

        // --- PlayerPref Helper Methods ---
        private static void setBoolean(string key, bool value) {
            // Booleans are kept as the strings "true" or "false".
            PlayerPrefs.SetString(key, value ? "true" : "false");
        }
        
        private static bool getBoolean(string key, bool def) {
            // The default goes through the same string form, so a missing key returns def. Reading
            // lowercases first, so "True" also counts as true, and any other stored text reads as
            // false.
            return PlayerPrefs.GetString(key, def ? "true" : "false").ToLower() == "true";
        }

        private static void setFloat(string key, float value) {PlayerPrefs.SetFloat(key, value);}
        
        private static float getFloat(string key, float def) {return PlayerPrefs.GetFloat(key, def);}
        
    }
    // --- END OF SETTINGS MANAGER ---
    
    
    public CanvasGroup settingsGroup;
    public Button controls;
    public Button graphics;
    public Button volumes;
    public Button game;
    public Button backButtonSettings;
    
    public CanvasGroup settingsGameGroup;
    public EnumSelector languaje;
    public EnumSelector vibration;
    /// <summary>
    /// Raised after the vibration flag is saved, so listeners that read SettingsManager.Vibration
    /// see the new value.
    /// </summary>
    public VoidGameEvent vibrationEvent;
    public EnumSelector screenshake;
    /// <summary>
    /// Each item's value is cast to CinemachineImpulseListener and enabled or disabled to match the
    /// screen-shake setting.
    /// </summary>
    public ComponentRuntimeSet shakeListeners;
    public Button backButtonSettingsGame;
    
    public CanvasGroup settingsGraphicsGroup;
    public SliderSelector brightness;
    public EnumSelector resolution;
    public EnumSelector fullscreen;
    public EnumSelector quality;
    public EnumSelector vsync;
    public Button backButtonSettingsGraphics;
    
    public ControlMapper controlMapper;
    
    public CanvasGroup settingsAudioGroup;
    public SliderSelector master;
    public SliderSelector music;
    public SliderSelector ambient;
    public SliderSelector effects;
    public Button backButtonSettingsAudio;

    [Header("Sounds")] 
    public EventReference backSoundFMOD;

    [Header("Localization")]
    public LocalizedString EnabledEnum;
    public LocalizedString DisabledEnum;
    public LocalizedString WindowedEnum;
    public LocalizedString FullscreenEnum;
    /// <summary>
    /// Entry i labels quality level i. The selector's index is passed straight to
    /// SettingsManager.QualityLevel, which limits it to 0 to 3.
    /// </summary>
    public LocalizedString[] QualityLevels;

    public ActionPrompt backPrompt;
    /// <summary>
    /// Looked up by the lowercase, trimmed identifier code of each available locale to label the
    /// language selector.
    /// </summary>
    public LanguageEntry[] languageEntries;
    
    /// <summary>
    /// Rewired player whose input drives the selectors and UICancel. Start does nothing while this
    /// is null.
    /// </summary>
    [NonSerialized] public Player player;

    /// <summary>
    /// Invoked by ExitSettingsMenu when its triggerEvent argument is true. That includes leaving
    /// through goBack from the main panel.
    /// </summary>
    public Action onExitSettings;
    
    public enum State 
    {
        /// <summary>
        /// Done means no panel is shown and the control mapper is closed. It is the state in which
        /// Update ignores UICancel.
        /// </summary>
        Settings, SettingsGame, SettingsGraphics, SettingsControls, SettingsAudio, Done
    }


    private State currentState;
    
    /// <summary>
    /// Focus targets restored when a panel is shown again. Only lastSettingsSelection changes
    /// later, through the category buttons; the sub-panel targets are set once in Start.
    /// </summary>
    private GameObject lastSettingsSelection;
    private GameObject lastSettingsGameSelection;
    private GameObject lastSettingsAudioSelection;
    private GameObject lastSettingsGraphicsSelection;

    private bool started = false;

    public void Start()
    {
        // Returns before setting started when no player is assigned, so a call made after
        // assigning player still performs the setup. Once setup has run, further calls do nothing.
        if (player == null || started) return;
        started = true;

        // --- MAIN SETTINGS ---
        backButtonSettings.onClick.AddListener(goBack);
        
        // Each category button records itself before switching, so going back to the main panel
        // refocuses the button that opened the sub-panel.
        game.onClick.AddListener(() => 
        {
            lastSettingsSelection = game.gameObject;
            StartCoroutine(goToState(State.SettingsGame));
        });
        controls.onClick.AddListener(() => 
        {
            lastSettingsSelection = controls.gameObject;
            StartCoroutine(goToState(State.SettingsControls));
        });
        graphics.onClick.AddListener(() => 
        {
            lastSettingsSelection = graphics.gameObject;
            StartCoroutine(goToState(State.SettingsGraphics));
        });
        volumes.onClick.AddListener(() => 
        {
            lastSettingsSelection = volumes.gameObject;
            StartCoroutine(goToState(State.SettingsAudio));
        });
        lastSettingsSelection = game.gameObject;
        
        // --- GAME SETTINGS ---
        backButtonSettingsGame.onClick.AddListener(goBack);

        SetupAsToggle(vibration, SettingsManager.Vibration, OnEnumValueChanged, player);
        SetupAsToggle(screenshake, SettingsManager.ScreenShake, OnEnumValueChanged, player);
        
        // Applies the saved screen-shake choice to every registered impulse listener at startup,
        // the same way OnEnumValueChanged does on change.
        bool screenShakeValue = SettingsManager.ScreenShake;
        foreach(var pair in shakeListeners.items) {
            (pair.Value as CinemachineImpulseListener).enabled = screenShakeValue;
        }

        lastSettingsGameSelection = languaje.gameObject;

        // One label is added per available locale, in locale order, so a selector index is also an
        // index into AvailableLocales.Locales, which OnEnumValueChanged relies on. The selection
        // stays 0 unless a locale equals the selected one. Find returns null when no entry has a
        // matching key; for example, a code of "EN " is looked up as "en".
        int languajeSelection = 0;
        List<LocalizedString> localization = new List<LocalizedString>();
        for(int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++)
        {
            var locale = LocalizationSettings.AvailableLocales.Locales[i];
            if(LocalizationSettings.SelectedLocale == locale) languajeSelection = i;
            localization.Add(LanguageEntry.Find(languageEntries, locale.Identifier.Code.ToLower().Trim()));
        }
        
        languaje.SetupLocalized(localization.ToArray(), languajeSelection, OnEnumValueChanged, player);
        
        // ---- GRAPHICS SETTINGS ----

        backButtonSettingsGraphics.onClick.AddListener(goBack);

        SetupAsToggle(vsync, SettingsManager.Vsync, OnEnumValueChanged, player);
        brightness.Setup(SettingsManager.ScreenBrightness, OnSliderValueChanged, player);
        // Index 0 is windowed and 1 is fullscreen, matching the check against 1 in
        // OnEnumValueChanged.
        fullscreen.SetupLocalized(new LocalizedString[] {WindowedEnum, FullscreenEnum}, SettingsManager.FullScreen ? 1 : 0, OnEnumValueChanged, player);
        quality.SetupLocalized(QualityLevels, SettingsManager.QualityLevel, OnEnumValueChanged, player);

        lastSettingsGraphicsSelection = resolution.gameObject;

        setupResolutions(false);

        // Assigning each property to itself runs its setter, which pushes the saved value to the
        // brightness manager and the quality and vsync settings. Reading the getters alone only
        // reads PlayerPrefs.
        SettingsManager.ScreenBrightness = SettingsManager.ScreenBrightness;
        SettingsManager.QualityLevel = SettingsManager.QualityLevel;
        SettingsManager.Vsync = SettingsManager.Vsync;

        // ---- AUDIO SETTINGS ----

        backButtonSettingsAudio.onClick.AddListener(goBack);

        master.Setup(SettingsManager.MasterVolume, OnSliderValueChanged, player);
        music.Setup(SettingsManager.MusicVolume, OnSliderValueChanged, player);
        effects.Setup(SettingsManager.EffectsVolume, OnSliderValueChanged, player);
        ambient.Setup(SettingsManager.AmbientVolume, OnSliderValueChanged, player);
        
        lastSettingsAudioSelection = master.gameObject;

        // Same self-assignment, so the FMOD buses receive the saved volumes at startup.
        SettingsManager.MasterVolume = SettingsManager.MasterVolume;
        SettingsManager.MusicVolume = SettingsManager.MusicVolume;
        SettingsManager.EffectsVolume = SettingsManager.EffectsVolume;
        SettingsManager.AmbientVolume = SettingsManager.AmbientVolume;

        // Ends setup with every panel hidden. The menu stays closed until EnterSettingsMenu is
        // called.
        StartCoroutine(goToState(State.Done));
    }

    /// <summary>
    /// Rebuilds the resolution selector with labels such as "1280 x 720" from getUniqueResolutions.
    /// It selects the entry equal to the current window size, or index 0 when none matches, the
    /// same fallback the Resolution getter uses.
    /// </summary>
    public void setupResolutions(bool forceDafult = false)
    {
        int resSelected = 0;

        Rect windowRect = new Rect(0, 0, Screen.width, Screen.height);

        var uniqueResolutions = SettingsManager.getUniqueResolutions();

        List<string> resOptions = new();

        for(int i = 0; i < uniqueResolutions.Count; i++)
        {
            if(windowRect.width == uniqueResolutions[i].width && windowRect.height == uniqueResolutions[i].height) resSelected = i;
            
            var option = uniqueResolutions[i].width.ToString() + " x " + uniqueResolutions[i].height.ToString();
            resOptions.Add(option);
        }

        resolution.SetupLiteral(resOptions.ToArray(), resSelected, OnEnumValueChanged, player);
    }

    public void EnterSettingsMenu()
    {
        StartCoroutine(goToState(State.Settings));
    }

    /// <summary>
    /// StartCoroutine runs goToState up to its first yield immediately, so every panel is already
    /// hidden when onExitSettings is invoked.
    /// </summary>
    public void ExitSettingsMenu(bool triggerEvent = true)
    {
        StartCoroutine(goToState(State.Done));
        if(triggerEvent)
            onExitSettings?.Invoke();
    }

    private void UpdateSettingsStatus()
    {
        SetupAsToggle(vibration, true, OnEnumValueChanged, player);
        SetupAsToggle(screenshake, true, OnEnumValueChanged, player);
    }
    
    /// <summary>
    /// Finds the selector that changed by reference. For toggles, index 1 means enabled because
    /// SetupAsToggle puts Disabled at 0 and Enabled at 1.
    /// </summary>
    private void OnEnumValueChanged(EnumSelector selector) 
    {
        if(selector == languaje)
        {
            var locales = LocalizationSettings.AvailableLocales.Locales;
            // The index matches the locale order used to build the labels in Start.
            SettingsManager.SetLocale(locales[selector.currentSelection]);
        }
        else if(selector == vibration)
        {
            SettingsManager.Vibration = selector.currentSelection == 1;
            vibrationEvent.Raise(this);
        }
        else if(selector == screenshake)
        {
            bool screenShakeValue = selector.currentSelection == 1;
            SettingsManager.ScreenShake = screenShakeValue;
            foreach(var pair in shakeListeners.items) {
                (pair.Value as CinemachineImpulseListener).enabled = screenShakeValue;
            }
        }
        else if(selector == vsync)
        {
            SettingsManager.Vsync = selector.currentSelection == 1;
        }
        else if(selector == fullscreen)
        {
            SettingsManager.FullScreen = selector.currentSelection == 1;
        }
        else if(selector == resolution)
        {
            SettingsManager.Resolution = selector.currentSelection;
        }
        else if(selector == quality)
        {
            SettingsManager.QualityLevel = selector.currentSelection;
        }
    }
    
    /// <summary>
    /// Finds the slider that changed by reference and hands the value to the matching
    /// SettingsManager property, which saves it and applies it where that property does so.
    /// </summary>
    private void OnSliderValueChanged(SliderSelector selector, float value)
    {
        if(selector == master)
        {
            SettingsManager.MasterVolume = value;
        } 
        else if(selector == music)
        {
            SettingsManager.MusicVolume = value;
        } 
        else if(selector == effects)
        {
            SettingsManager.EffectsVolume = value;
        } 
        else if(selector == ambient)
        {
            SettingsManager.AmbientVolume = value;
        } 
        else if(selector == brightness)
        {
            SettingsManager.ScreenBrightness = value;
        } 
    }

    private void SetupAsToggle(EnumSelector selector, bool active, Action<EnumSelector> OnValueChangeMethod, Player player) 
    {
        // Builds a two-option selector: index 0 is DisabledEnum and index 1 is EnabledEnum, with
        // the current value preselected.
        selector.SetupLocalized(new [] {DisabledEnum, EnabledEnum}, active ? 1 : 0, OnValueChangeMethod, player);
    }
    
    /// <summary>
    /// Hides panels by setting alpha and interactable only, so their GameObjects stay active. It
    /// also closes the control mapper and hides the back prompt at once.
    /// </summary>
    private void DisableAll()
    {
        settingsGroup.alpha = 0;
        settingsGroup.interactable = false;
        
        settingsGameGroup.alpha = 0;
        settingsGameGroup.interactable = false;
        
        settingsGraphicsGroup.alpha = 0;
        settingsGraphicsGroup.interactable = false;
        
        settingsAudioGroup.alpha = 0;
        settingsAudioGroup.interactable = false;
        
        controlMapper.Close(true);

        backPrompt.HidePromptInstant();
    }
    
    // ---------------------------------------------- TRANSITIONS ---------------------------------------------------//
    
    private IEnumerator goToState(State state)
    {
        // Every target state first hides everything, then shows only its own panel. The controls
        // state opens the ControlMapper instead and sets no selection, so no focus change follows.
        GameObject nextSelection = null; 
        
        switch(state) 
        {
            case State.Done: {
                DisableAll();
                break;
            }
            case State.Settings: {
                DisableAll();

                settingsGroup.alpha = 1;
                settingsGroup.interactable = true;
                
                nextSelection = lastSettingsSelection.gameObject;
                
                backPrompt.ShowPrompt();
                break;
            }
            case State.SettingsControls: {
                DisableAll();
                
                controlMapper.Open();
                
                backPrompt.ShowPrompt();
                break;
            }
            case State.SettingsGame: {
                DisableAll();
                
                settingsGameGroup.alpha = 1;
                settingsGameGroup.interactable = true;
                
                nextSelection = lastSettingsGameSelection.gameObject;
                
                backPrompt.ShowPrompt();
                break;
            }
            case State.SettingsAudio: {
                DisableAll();

                settingsAudioGroup.alpha = 1;
                settingsAudioGroup.interactable = true;

                nextSelection = lastSettingsAudioSelection.gameObject;
                
                backPrompt.ShowPrompt();
                break;
            }
            case State.SettingsGraphics: {
                DisableAll();

                settingsGraphicsGroup.alpha = 1;
                settingsGraphicsGroup.interactable = true;

                nextSelection = lastSettingsGraphicsSelection.gameObject;
                
                backPrompt.ShowPrompt();
                break;
            }
        }

        // The state is recorded before the yield, so goBack and Update act on the new state during
        // the frame that is skipped.
        currentState = state;

        // The focus change is applied one frame after the panel has been shown.
        yield return null;
        
        if(nextSelection != null) 
        {
            // Telling the target's ButtonSoundEffect to skip its next selection sound keeps this
            // programmatic focus change from playing the selection sound.
            var soundComponent = nextSelection.GetComponent<ButtonSoundEffect>();
            if(soundComponent != null) 
            {
                soundComponent.SkipNextSelectionSound();
            }
            EventSystem.current.SetSelectedGameObject(nextSelection);
        }

    }

    void OnEnable() {
        // Subscribed only while enabled and removed in OnDisable, so a disabled menu does not
        // react to locale changes.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    void OnLocaleChanged(Locale obj) {
        // Every locale change, including those made through SetLocale, resets the ControlMapper.
        controlMapper.Reset();
    }

    void OnDisable() {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    public void goBack()
    {
        // From the main panel this exits, invoking onExitSettings, and then plays the back sound.
        // From any sub-panel it plays the sound and returns to the main panel. In Done it does
        // nothing.
        switch(currentState) {
            case State.Settings: {
                ExitSettingsMenu();
                FMODExtensions.PlayOneShot(backSoundFMOD);
                break;
            }
            case State.SettingsGame:
            case State.SettingsGraphics:
            case State.SettingsControls:
            case State.SettingsAudio: {
                FMODExtensions.PlayOneShot(backSoundFMOD);
                StartCoroutine(goToState(State.Settings));
                break;
            }
        }
    }

    bool AnyOn() {
        // True when any sub-panel is fully visible or the control mapper is open; the main
        // settings group is not checked.
        return (settingsGameGroup.alpha == 1) 
            || (settingsGraphicsGroup.alpha == 1) 
            || (settingsAudioGroup.alpha == 1) 
            || (controlMapper.isOpen);
    }

    /// <summary>
    /// Name of the display holding the main window, cached so a change of display can be detected.
    /// </summary>
    private string screenName;

    void Update() {
        if(player != null && currentState != State.Done) 
        {
            // While the control-mapping screen is waiting for an input to bind, UICancel does not
            // trigger goBack.
            if(currentState != State.SettingsControls || !controlMapper.isPollingForInput) 
            {
                if(player.GetButtonDown("UICancel"))
                {
                    goBack();
                }
            }
        }

        // The first frame only records the name, so no rebuild happens then. This check runs even
        // while the menu is closed.
        if(screenName == null)
            screenName = Screen.mainWindowDisplayInfo.name;

        if(screenName != Screen.mainWindowDisplayInfo.name)
        {
            screenName = Screen.mainWindowDisplayInfo.name;
            // When the window moves to a display with a different name, the resolution labels and
            // the selected index are rebuilt from that display's resolution list.
            setupResolutions(true);
        }
    }

    [Serializable] 
    public class LanguageEntry 
    {
        public string key;
        public LocalizedString value;

        public LanguageEntry() {}

        public LanguageEntry(string key, LocalizedString value) 
        {
            this.key = key;
            this.value = value;
        }

        /// <summary>
        /// Linear search returning the first entry whose key equals the given key exactly, or null
        /// if none does. Start passes lowercase, trimmed codes, so keys need that form to match.
        /// </summary>
        public static LocalizedString Find(LanguageEntry[] container, string key)
        {
            for(int i = 0; i < container.Length; ++i) {
                if(container[i].key == key) return container[i].value;
            }
            return null;
        }
    }
}
