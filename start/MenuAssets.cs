// The main menu's assets, as the asset database would hand them over: the settings menu's event and set,
// the brightness volume's profile, and the few menu texts (placeholders: one English entry each).
using DV.Events;
using DV.Sets;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public static partial class GameAssets
{
    /// <summary>Raised by the settings menu when vibration is switched (RumbleManager listens).</summary>
    public static VoidGameEvent VibrationChanged;

    /// <summary>The camera impulse listeners the screen-shake option switches.</summary>
    public static ComponentRuntimeSet ShakeListeners;

    /// <summary>The brightness volume's profile (a ColorAdjustments whose post exposure BrightnessManager shifts).</summary>
    public static VolumeProfile BrightnessProfile;

    static partial void CreateMenuAssets()
    {
        foreach (var (key, text) in new[]
        {
            ("enabled", "Enabled"), ("disabled", "Disabled"), ("windowed", "Windowed"), ("fullscreen", "Fullscreen"),
            ("quality.0", "Low"), ("quality.1", "Medium"), ("quality.2", "High"), ("quality.3", "Ultra"),
            ("language.en", "English"), ("language.es", "Español"),
        })
            LocalizationStandIn.AddEntry("UI", key, "en", text);

        VibrationChanged = Build.Asset<VoidGameEvent>("VibrationChanged");
        ShakeListeners = Build.Asset<ComponentRuntimeSet>("ShakeListeners");
        BrightnessProfile = Build.Asset<VolumeProfile>("BrightnessProfile",
            p => p.components.Add(Build.Asset<ColorAdjustments>("BrightnessColorAdjustments")));
    }
}
