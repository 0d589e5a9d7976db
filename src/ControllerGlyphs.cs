/*
 * Builds TextMeshPro sprite tags that show the glyph for a Rewired input element on a keyboard, a
 * mouse or a joystick. A scene instance registers itself in Awake, and every static getter returns
 * an empty string while that instance or its two controller arrays are null. For joysticks, custom
 * entries are searched by exact hardware GUID first, then fallback entries, which also accept
 * template matches. Extra glyphs use string ids, and an id's position in ExtrasIdMapping becomes
 * its index in a sprite asset whose name ends in "Extras".
 */
using Lightbug.CharacterControllerPro.Core;
using Rewired;
using Rewired.Data.Mapping;
using System.Collections.Generic;
using UnityEngine;

public class ControllerGlyphs : MonoBehaviour
{
    [SerializeField]
    private string KeyboardSpriteAsset = "Keyboard";
    [SerializeField]
    private string MouseSpriteAsset = "Mouse";
    /// <summary>
    /// One inspector-configured controller family: the joystick maps that identify it, and the
    /// sprite asset and index offset for its glyphs.
    /// </summary>
    [System.Serializable]
    private class ControllerEntry
    {
        public bool enabled = true;
        public string name;
        public List<HardwareJoystickMap> joystickMaps;
        public string SpriteAssetName;
        public int SpriteAssetIndexOffset;

        /// <summary>
        /// Disabled entries, or entries without maps, never match. Null maps are skipped, and the
        /// first map whose GUID equals the joystick's hardware GUID wins; with testTemplate, any
        /// template GUID the joystick implements also counts.
        /// </summary>
        public bool matchesJoystick(Joystick joystick, bool testTemplate)
        {
            if (!enabled || joystickMaps == null)
                return false;

            for (int i = 0; i < joystickMaps.Count; i++)
            {
                var jMap = joystickMaps[i];
                if (jMap == null)
                    continue;

                if (jMap.Guid == joystick.hardwareTypeGuid)
                {
                    return true;
                }

                if (testTemplate)
                {
                    foreach (var templateGuid in jMap.TemplateGuids)
                    {
                        if (joystick.ImplementsTemplate(templateGuid))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The index is the offset plus the element id, so an offset of 10 and element 3 give
        /// index=13; axisRange does not change the result.
        /// </summary>
        public string GetGlyphTMPString(int elementIdentifierId, AxisRange axisRange)
        {
            return $"<sprite=\"{SpriteAssetName}\" index={SpriteAssetIndexOffset + elementIdentifierId}>";
        }

        /// <summary>
        /// Extras indices are not shifted by SpriteAssetIndexOffset.
        /// </summary>
        public string GetGlyphTMPStringExtras(int extraId)
        {
            return $"<sprite=\"{SpriteAssetName}Extras\" index={extraId}>";
        }
    }

    [SerializeField] private ControllerEntry[] customControllers;
    [SerializeField] private ControllerEntry[] fallbacks;
    /// <summary>
    /// Position in this list is the sprite index for an extra id, so reordering it changes which
    /// sprite each id shows.
    /// </summary>
    [SerializeField] private List<string> ExtrasIdMapping;

    /// <summary>
    /// Set by the most recent Awake, so a later instance replaces an earlier one.
    /// </summary>
    static ControllerGlyphs Instance;

    void Awake()
    {
        Instance = this;
    }

    static bool SomethingNull()
    {
        return null == Instance || null == Instance.customControllers || null == Instance.fallbacks;
    }

    public static bool IsExtraId(string extraId)
    {
        if (SomethingNull())
            return false;

        return Instance.ExtrasIdMapping.Contains(extraId);
    }

    public static string GetControllerGlyphString(Joystick joystick, int elementIdentifierId, AxisRange axisRange)
    {
        if (SomethingNull())
            return "";

        var template = getControllerEntry(joystick);
        if (template != null)
            return template.GetGlyphTMPString(elementIdentifierId, axisRange);

        return "";
    }

    public static string GetControllerGlyphStringExtras(Joystick joystick, string extraId)
    {
        if (SomethingNull())
            return "";

        var template = getControllerEntry(joystick);
        if (template != null)
            return template.GetGlyphTMPStringExtras(Instance.ExtrasIdMapping.IndexOf(extraId));

        return "";
    }

    /// <summary>
    /// Custom entries take priority over fallbacks, and within each array the first matching entry
    /// in array order is returned.
    /// </summary>
    static ControllerEntry getControllerEntry(Joystick joystick)
    {
        for (int i = 0; i < Instance.customControllers.Length; i++)
        {
            if (Instance.customControllers[i] != null && Instance.customControllers[i].matchesJoystick(joystick, false))
                return Instance.customControllers[i];
        }

        for (int i = 0; i < Instance.fallbacks.Length; i++)
        {
            if (Instance.fallbacks[i] != null && Instance.fallbacks[i].matchesJoystick(joystick, true))
                return Instance.fallbacks[i];
        }

        return null;
    }

    /// <summary>
    /// Keyboard and mouse element ids are used directly as sprite indices, with no offset.
    /// </summary>
    public static string GetKeyboardGlyphString(int elementIdentifierId, AxisRange axisRange)
    {
        if (SomethingNull())
            return "";

        return $"<sprite=\"{Instance.KeyboardSpriteAsset}\" index={elementIdentifierId}>";
    }

    public static string GetMouseGlyphString(int elementIdentifierId, AxisRange axisRange)
    {
        if (SomethingNull())
            return "";

        return $"<sprite=\"{Instance.MouseSpriteAsset}\" index={elementIdentifierId}>";
    }

    public static string GetKeyboardGlyphStringExtras(string extraId)
    {
        if (SomethingNull())
            return "";

        return $"<sprite=\"{Instance.KeyboardSpriteAsset}Extras\" index={Instance.ExtrasIdMapping.IndexOf(extraId)}>";
    }
}
