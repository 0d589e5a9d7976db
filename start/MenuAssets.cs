// The main menu's assets, as the asset database would hand them over: the main menu's spawn point, the
// settings menu's event and set, the brightness volume's profile, the localization settings' startup
// selectors, the control mapper's language data, the joystick maps the glyphs are chosen by, and the few
// menu and credits texts (placeholders: English entries, Spanish for some, language names in both locales).
using System;
using System.Linq;
using DV.Events;
using DV.Sets;
using Rewired.Data.Mapping;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public static partial class GameAssets
{
    /// <summary>The spawn point of the main menu scene, which the credits (and a return to the menu) load.</summary>
    public static SceneSpawnPoint MainMenuSpawn;

    /// <summary>Raised by the settings menu when vibration is switched (RumbleManager listens).</summary>
    public static VoidGameEvent VibrationChanged;

    /// <summary>The camera impulse listeners the screen-shake option switches.</summary>
    public static ComponentRuntimeSet ShakeListeners;

    /// <summary>The brightness volume's profile (a ColorAdjustments whose post exposure BrightnessManager shifts).</summary>
    public static VolumeProfile BrightnessProfile;

    /// <summary>The control mapper's texts.</summary>
    public static MapperLanguageData MapperLanguage;

    /// <summary>The hardware type of one gamepad model with its own glyphs, and the gamepad template others fall back to.</summary>
    public static readonly Guid XboxGuid = new Guid("d74a350e-fe8b-4e9e-bbcd-efff16d34115"), GamepadTemplateGuid = new Guid("83b427e4-086f-47f3-bb06-be7de2fd5d2b");

    /// <summary>ControllerGlyphs' serialized data: Xbox glyphs for that model, generic gamepad glyphs for any gamepad, two extras.</summary>
    public static string ControllerGlyphsData;

    static partial void CreateMenuAssets()
    {
        // The localization settings asset's startup selectors, in its order: the language the player
        // chose in the settings (the key SettingsMenu.SettingsManager writes), then the store's, then the
        // first locale.
        LocalizationStandIn.AddStartupSelector(new PlayerPrefLocaleSelector { PlayerPreferenceKey = "selected-locale v0.3" });
        LocalizationStandIn.AddStartupSelector(new SteamLanguageSelector());
        LocalizationStandIn.AddStartupSelector(new GogGalaxyLanguageSelector());

        foreach (var (key, text) in new[]
        {
            ("enabled", "Enabled"), ("disabled", "Disabled"), ("windowed", "Windowed"), ("fullscreen", "Fullscreen"),
            ("quality.0", "Low"), ("quality.1", "Medium"), ("quality.2", "High"), ("quality.3", "Ultra"),
        })
            LocalizationStandIn.AddEntry("UI", key, "en", text);
        foreach (var (key, text) in new[] { ("enabled", "Activado"), ("disabled", "Desactivado"), ("windowed", "Ventana"), ("fullscreen", "Pantalla completa") })
            LocalizationStandIn.AddEntry("UI", key, "es", text);
        // Each language is named in its own tongue, whichever is selected.
        foreach (var locale in new[] { "en", "es" })
        {
            LocalizationStandIn.AddEntry("UI", "language.en", locale, "English");
            LocalizationStandIn.AddEntry("UI", "language.es", locale, "Español");
        }

        // The control mapper's names of map categories and actions (its custom entries); others show their key.
        var mapperEntries = new[]
        {
            ("Default", "Gameplay", "Juego"), ("UI", "Menus", "Menús"), ("jump", "Jump", "Saltar"), ("attack", "Attack", "Atacar"),
            ("right", "Right", "Derecha"), ("left", "Left", "Izquierda"), ("up", "Up", "Arriba"), ("down", "Down", "Abajo"),
        };
        foreach (var (key, en, es) in mapperEntries)
        {
            LocalizationStandIn.AddEntry("UI", "mapper." + key, "en", en);
            LocalizationStandIn.AddEntry("UI", "mapper." + key, "es", es);
        }
        string entries = string.Join(",", mapperEntries.Select(e => $"{{\"key\":\"{e.Item1}\",\"value\":{JsonUtility.ToJson(Text("mapper." + e.Item1))}}}"));
        MapperLanguage = Build.Asset<MapperLanguageData>("MapperLanguage", m => JsonUtility.FromJsonOverwrite($"{{\"_customEntries\":[{entries}]}}", m));

        var xbox = Build.Asset<HardwareJoystickMap>("XboxOne", m => m.Guid = XboxGuid);
        var gamepad = Build.Asset<HardwareJoystickMap>("GamepadTemplate", m => m.TemplateGuids.Add(GamepadTemplateGuid));
        string Entry(string name, HardwareJoystickMap map)
            => $"{{\"enabled\":true,\"name\":\"{name}\",\"joystickMaps\":[{{\"instanceID\":{map.GetInstanceID()}}}],\"SpriteAssetName\":\"{name}\",\"SpriteAssetIndexOffset\":0}}";
        ControllerGlyphsData = $"{{\"customControllers\":[{Entry("Xbox", xbox)}],\"fallbacks\":[{Entry("Gamepad", gamepad)}],\"ExtrasIdMapping\":[\"dpad\",\"leftstick\"]}}";

        // The credits' translated headers.
        foreach (var (key, en, es) in new[] { ("credits.design", "Game design", "Diseño"), ("credits.art", "Art", "Arte"), ("credits.thanks", "Thank you for playing", "Gracias por jugar") })
        {
            LocalizationStandIn.AddEntry("UI", key, "en", en);
            LocalizationStandIn.AddEntry("UI", key, "es", es);
        }

        MainMenuSpawn = Spawn("spawn.mainmenu", MainMenuScene, "Main menu");
        VibrationChanged = Build.Asset<VoidGameEvent>("VibrationChanged");
        ShakeListeners = Build.Asset<ComponentRuntimeSet>("ShakeListeners");
        BrightnessProfile = Build.Asset<VolumeProfile>("BrightnessProfile",
            p => p.components.Add(Build.Asset<ColorAdjustments>("BrightnessColorAdjustments")));
    }
}
