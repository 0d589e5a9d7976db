/*
 * Drives screen brightness by shifting the post-exposure of the ColorAdjustments override in a URP
 * Volume profile, offset from the profile's own value. The value is applied from the saved setting
 * on Awake, and the profile's value is put back on disable.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class BrightnessManager : GlobalBehaviour<BrightnessManager>
{
    public Volume brigthnessVolume;

    public float range = 2;

    private ColorAdjustments colorGrading;
    private float defaultValue;

    protected override void Awake()
    {
        base.Awake();
        if (brigthnessVolume.profile.TryGet<ColorAdjustments>(out colorGrading))
        {
            defaultValue = colorGrading.postExposure.value;
        }

        UpdateBrightness(SettingsMenu.SettingsManager.ScreenBrightness);
    }

    public void UpdateBrightness(float brightness)
    {
        // The setting is remapped around the profile's value. With range 2: brightness 0.5 leaves
        // it unchanged, 1 adds 2 stops and 0 removes 2 stops.
        colorGrading.postExposure.value = defaultValue + (brightness * 2 - 1) * range;
    }

    protected void OnDisable()
    {
        colorGrading.postExposure.value = defaultValue;
    }
}
