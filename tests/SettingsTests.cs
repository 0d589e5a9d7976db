/*
 * Checks the settings menu by walking it with navigation acts: values chosen there are written to
 * PlayerPrefs, applied at once, and applied again on the next boot of the same data folder. Other
 * tests cover the defaults when no keys exist, the locale fallback order, the screen shake
 * listener set, how selectors step, rumbling on vibration, brightness as post exposure, and a
 * mixer parameter fade. Small helpers read state back: the selected UI object's name, a row's
 * shown label and the brightness volume's post exposure. The panels are reached by position, so
 * each act sequence depends on the order of the menu entries and rows.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using DV.Events;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.Universal;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Null when nothing is selected, so an assertion shows null instead of throwing.
    /// </summary>
    static string Selected() => EventSystem.current.currentSelectedGameObject?.name;

    static string Shown(string row) => GameObject.Find(row).GetComponent<EnumSelector>().Enum.text;

    static float PostExposure()
    {
        // Reads the ColorAdjustments override of the BrightnessManager's volume profile, which is
        // where brightness ends up.
        UnityEngine.Object.FindObjectOfType<BrightnessManager>().brigthnessVolume.profile.TryGet<ColorAdjustments>(out var colors);
        return colors.postExposure.value;
    }

    static void Acts(params string[] lines)
    {
        foreach (var line in lines) GameHost.Act(line);
    }

    /// <summary>Boots on the main menu and opens one panel of the settings (Game, Controls, Graphics, Audio).</summary>
    static void OpenSettings(string data, int panel)
    {
        GameHost.Boot(data);
        // 40 frames reach the main menu; Down then Submit opens Settings, its second entry; each
        // "wait 1" lets a panel open before the next input.
        Acts("wait 40", "Down", "Submit", "wait 1");
        // Panel index: 0 Game, 1 Controls, 2 Graphics, 3 Audio.
        for (int i = 0; i < panel; i++) Acts("Down");
        Acts("Submit", "wait 1");
    }

    [Fact]
    public void J6_settings_changed_in_the_menu_are_kept_and_applied_at_the_next_start()
    {
        string data = TestData.NewFolder();
        OpenSettings(data, 0);
        Assert.Equal("Language", Selected());
        // Game panel: Language one step right, then the next row (Vibration) one step left, then
        // back to the panel list.
        Acts("UIHorizontal 1 2", "Down", "UIHorizontal -1 2", "Cancel");
        Acts("Down", "Down", "Submit", "wait 1");
        Assert.Equal("Resolution", Selected());
        Acts("UIHorizontal -1 2", "Down", "UIHorizontal -1 2", "Up", "Up", "UIHorizontal 1 2", "Cancel");
        Acts("Down", "Submit", "wait 1");
        Assert.Equal("Master", Selected());
        // Audio rows run Master, Music, Ambient, SFX, so from Music two Downs reach SFX. Each push
        // is one 0.1 step: Master and SFX end at 0.9, Music at 0.8 after two pushes.
        Acts("UIHorizontal -1 2", "Down", "UIHorizontal -1 2", "wait 1", "UIHorizontal -1 2", "Down", "Down", "UIHorizontal -1 2", "Cancel", "Cancel");
        // Two Cancels leave the settings with their main menu entry selected.
        Assert.Equal("Settings", Selected());
        TestData.AssertNoErrors();

        GameHost.Boot(data);
        // Connected before the menu loads so the rumble below has a joystick that could vibrate.
        var pad = RewiredStandIn.ConnectJoystick("Pad", GameAssets.XboxGuid);
        Acts("wait 40");
        Assert.Equal("es", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("es", DialogueSystemStandIn.Language);
        Assert.Equal(0.9f, FMODStandIn.GetBusVolume("bus:/"), 3);
        Assert.Equal(0.8f, FMODStandIn.GetBusVolume("bus:/Music"), 3);
        Assert.Equal(0.9f, FMODStandIn.GetBusVolume("bus:/SFX"), 3);
        // The resolution and fullscreen steps give a 1280 x 720 window.
        Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal(0.4f, PostExposure(), 3);
        Assert.False(SettingsMenu.SettingsManager.Vibration);
        UnityEngine.Object.FindObjectOfType<RumbleManager>().Rumble();
        // With vibration saved as off, a rumble leaves the pad's motor 1 at 0.
        Assert.Equal(0f, RewiredStandIn.GetVibration(pad, 1));
        // Labels come out in Spanish because the saved locale is es.
        Assert.Equal("Desactivado", Shown("Vibration"));
        Assert.Equal("Español", Shown("Language"));
        Assert.Equal("1280 x 720", Shown("Resolution"));
        Assert.Equal("Ventana", Shown("Fullscreen"));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Settings_missing_from_PlayerPrefs_start_at_their_defaults()
    {
        GameHost.Boot(TestData.NewFolder());
        Acts("wait 40");
        Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("en", DialogueSystemStandIn.Language);
        Assert.Equal(1f, FMODStandIn.GetBusVolume("bus:/Music"));
        Assert.Equal(0f, PostExposure());
        Assert.True(SettingsMenu.SettingsManager.Vibration);
        Assert.True(SettingsMenu.SettingsManager.ScreenShake);
        Assert.Equal(3, QualitySettings.qualityLevel);
        // The defaults are vSync on every frame and a 60 frame target.
        Assert.Equal((1, 60), (QualitySettings.vSyncCount, Application.targetFrameRate));
        Assert.Equal("Enabled", Shown("Vibration"));
        Assert.Equal("1920 x 1080", Shown("Resolution"));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_saved_locale_the_game_lacks_falls_back_to_the_store_language_then_the_first_locale()
    {
        string data = TestData.NewFolder();
        // The store language is a static setting, restored in finally so other tests see it
        // unchanged even on a failure.
        string steamLanguage = SteamStandIn.GameLanguage;
        try
        {
            // Neither the saved locale nor the store's language is the game's; GOG's selector gives none.
            SteamStandIn.GameLanguage = "koreana";
            GameHost.Boot(data);
            // The first boot creates the folder's PlayerPrefs; the locale is then saved as fr and
            // read on the second boot.
            PlayerPrefs.SetString("selected-locale v0.3", "fr");
            GameHost.Boot(data);
            Acts("wait 40");
            // Neither fr nor koreana is a locale of the game, so the first locale, en, is chosen.
            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.Equal("English", Shown("Language"));
            Assert.Equal("en", DialogueSystemStandIn.Language);

            // With no usable saved locale, the store language "latam" gives es.
            SteamStandIn.GameLanguage = "latam";
            GameHost.Boot(data);
            Acts("wait 40");
            Assert.Equal("es", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.Equal("es", DialogueSystemStandIn.Language);

            // The player's own choice comes before the store's language.
            PlayerPrefs.SetString("selected-locale v0.3", "en");
            GameHost.Boot(data);
            Acts("wait 40");
            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
        }
        finally
        {
            SteamStandIn.GameLanguage = steamLanguage;
        }
        TestData.AssertNoErrors();
    }

    /// <summary>A camera's impulse listener in the settings' set of shake listeners, as a game scene's camera would be.</summary>
    static CinemachineImpulseListener ShakeListener()
    {
        var listener = new GameObject("Camera").AddComponent<CinemachineImpulseListener>();
        // The settings switch every listener in this set, so registering here stands for a game
        // camera.
        GameAssets.ShakeListeners.Add(listener);
        return listener;
    }

    [Fact]
    public void Screen_shake_switches_the_impulse_listeners_now_and_at_the_next_start()
    {
        string data = TestData.NewFolder();
        GameHost.Boot(data);
        var listener = ShakeListener();
        // Settings, then the Game panel, then two Downs to the screen shake row.
        Acts("wait 40", "Down", "Submit", "wait 1", "Submit", "wait 1", "Down", "Down");
        Assert.Equal("ScreenShake", Selected());
        Assert.True(listener.enabled);
        Acts("UIHorizontal -1 2");
        // One push left disables the listener at once, before any reboot.
        Assert.False(listener.enabled);
        Assert.False(SettingsMenu.SettingsManager.ScreenShake);

        GameHost.Boot(data);
        listener = ShakeListener();
        Acts("wait 2");
        // A listener registered after the reboot is disabled within 2 frames: the saved value is
        // applied on start.
        Assert.False(listener.enabled);
        Assert.Equal("Disabled", Shown("ScreenShake"));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Selectors_step_once_per_push_and_stop_at_their_ends()
    {
        OpenSettings(TestData.NewFolder(), 3);
        var master = GameObject.Find("Master").GetComponent<SliderSelector>();
        // The Master slider runs in steps of 1 and starts full at 10.
        Assert.Equal(10f, master.slider.value);
        // Held for many frames, one push is one step.
        Acts("UIHorizontal -1 30");
        Assert.Equal(9f, master.slider.value);
        // Two pushes, each released for a frame: 9 goes to 10 and the second push stays at 10, the
        // end.
        Acts("UIHorizontal 1 2", "wait 1", "UIHorizontal 1 2");
        Assert.Equal(10f, master.slider.value);
        // Bus volume is the slider value over 10.
        Assert.Equal(1f, FMODStandIn.GetBusVolume("bus:/"));
        // The ambient volume has no bus: it is only kept.
        Acts("Down", "Down", "UIHorizontal -1 2");
        Assert.Equal(0.9f, PlayerPrefs.GetFloat("ambient-volume v0.3"), 3);

        // Back to the panel list, three Ups from Audio to Game, then two pushes right on Language;
        // the change is saved and passed to the dialogue system at once.
        Acts("Cancel", "Up", "Up", "Up", "Submit", "wait 1", "UIHorizontal 1 2", "wait 1", "UIHorizontal 1 2");
        Assert.Equal("Language", Selected());
        Assert.Equal("Español", Shown("Language"));
        Assert.Equal("es", PlayerPrefs.GetString("selected-locale v0.3"));
        Assert.Equal("es", DialogueSystemStandIn.Language);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Switching_vibration_on_rumbles_a_joystick_that_can_and_off_silences_it()
    {
        GameHost.Boot(TestData.NewFolder());
        Acts("wait 2");
        var pad = RewiredStandIn.ConnectJoystick("Pad", GameAssets.XboxGuid, supportsVibration: true);
        // One pad that can vibrate and one unknown joystick that cannot.
        var plain = RewiredStandIn.ConnectJoystick("Plain", Guid.NewGuid(), supportsVibration: false);
        // 2 + 38 frames reach the main menu, then Settings, the Game panel and the Vibration row.
        Acts("wait 38", "Down", "Submit", "wait 1", "Submit", "wait 1", "Down");
        Assert.Equal("Vibration", Selected());

        Acts("UIHorizontal -1 2");
        Assert.False(SettingsMenu.SettingsManager.Vibration);
        Assert.Equal(0f, RewiredStandIn.GetVibration(pad, 1));
        Acts("wait 30", "UIHorizontal 1 1");
        Assert.True(SettingsMenu.SettingsManager.Vibration);
        // Switching on rumbles motor 1 of the capable pad at full strength; motor 0 and the plain
        // joystick stay at 0.
        Assert.Equal(1f, RewiredStandIn.GetVibration(pad, 1));
        Assert.Equal(0f, RewiredStandIn.GetVibration(pad, 0));
        Assert.Equal(0f, RewiredStandIn.GetVibration(plain, 1));
        Acts("wait 15");
        // The rumble is over within 15 frames.
        Assert.Equal(0f, RewiredStandIn.GetVibration(pad, 1));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Brightness_shifts_post_exposure_around_the_authored_value_and_restores_it_when_the_menu_goes()
    {
        OpenSettings(TestData.NewFolder(), 2);
        // Up reaches the brightness row; two pushes left store 0.3 and move post exposure from its
        // 0 to -0.8.
        Acts("Up", "UIHorizontal -1 2", "wait 1", "UIHorizontal -1 2");
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("brightness-level v0.3"), 3);
        Assert.Equal(-0.8f, PostExposure(), 3);

        var volume = UnityEngine.Object.FindObjectOfType<BrightnessManager>().brigthnessVolume;
        volume.profile.TryGet<ColorAdjustments>(out var colors);
        // Disabling the manager puts the profile's post exposure back to the authored 0.
        UnityEngine.Object.FindObjectOfType<BrightnessManager>().enabled = false;
        Assert.Equal(0f, colors.postExposure.value);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Mixer_parameters_fade_to_the_enable_state_and_jump_on_a_zero_time()
    {
        GameHost.Boot(TestData.NewFolder());
        Acts("wait 2");
        var mixer = MediaStandIn.CreateAudioMixer("Master");
        MediaStandIn.ExposeMixerParameter(mixer, "LowPass", 0f);
        var group = MediaStandIn.CreateMixerGroup(mixer, "Music");
        var enter = ScriptableObject.CreateInstance<FloatGameEvent>();
        var exit = ScriptableObject.CreateInstance<FloatGameEvent>();
        var go = new GameObject("Underwater");
        // Built inactive so the fields are set before the component's Awake and OnEnable run.
        go.SetActive(false);
        var listener = go.AddComponent<MixerParameterListener>();
        listener.EnableEvent = enter;
        listener.DisableEvent = exit;
        listener.statesActive = new List<MixerParameterListener.MixerState> { new MixerParameterListener.MixerState { mixerGroup = group, parameter = "LowPass", value = -20f, transitionTime = 1f } };
        listener.statesDisabled = new List<MixerParameterListener.MixerState> { new MixerParameterListener.MixerState { mixerGroup = group, parameter = "LowPass", value = 0f, transitionTime = 1f } };
        go.SetActive(true);

        // The raised 1 is the fade time: about 30 frames in, the parameter sits near halfway to
        // -20.
        enter.Raise(listener, 1f);
        Acts("wait 30");
        mixer.GetFloat("LowPass", out float half);
        Assert.InRange(half, -12f, -8f);
        // After 70 frames, past the 1 s transition, it is exactly -20.
        Acts("wait 40");
        mixer.GetFloat("LowPass", out float done);
        Assert.Equal(-20f, done);

        // Raised with 0, the parameter jumps back to 0 within one frame.
        exit.Raise(listener, 0f);
        Acts("wait 1");
        mixer.GetFloat("LowPass", out float back);
        Assert.Equal(0f, back);
        TestData.AssertNoErrors();
    }
}
