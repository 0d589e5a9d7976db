/*
 * Supplies the text shown by Rewired's Control Mapper from a creatable asset. Most labels and
 * messages resolve a LocalizedString at the moment they are read, so they follow the active
 * locale. Messages with a placeholder pass it through string.Format. Action, category and layout
 * names are translated through the key/value pairs in _customEntries, falling back to the raw
 * name. Controller element names come from ControllerGlyphs, chosen by controller type, and
 * keyboard keys are built from Rewired key names plus the configurable modifier words.
 */
using Rewired.UI.ControlMapper;
using System;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// CreateAssetMenu adds this asset type to the editor's Create menu so instances can be made there.
/// </summary>
[Serializable]
[CreateAssetMenu(menuName = "Saviorless/MapperLanguageData")]
public class MapperLanguageData : LanguageDataBase
{

    //Localized strings template
    [SerializeField]
    public LocalizedString
        localized_yes,
        localized_no,
        localized_add,
        localized_replace,
        localized_remove,
        localized_swap,
        localized_cancel,
        localized_none,
        localized_okay,
        localized_done,
        localized_default,
        localized_elementAssignmentPrePollingWindowMessage;

    /// <summary>
    /// Template for GetJoystickElementAssignmentPollingWindowMessage, where the action name fills
    /// {0}: a template "Press a button for {0}" with action Jump yields "Press a button for Jump".
    /// </summary>
    [SerializeField]
    [Tooltip("{0} = Action Name")]
    public LocalizedString localized_joystickElementAssignmentPollingWindowMessage;

    /// <summary>
    /// Read only by GetJoystickElementAssignmentPollingWindowMessage_FullAxisFieldOnly, which fills
    /// {0} the same way.
    /// </summary>
    [SerializeField]
    [Tooltip("This text is only displayed when split-axis fields have been disabled and the user clicks on the full-axis field. Button/key/D-pad input cannot be assigned to a full-axis field.\n{0} = Action Name")]
    public LocalizedString localized_joystickElementAssignmentPollingWindowMessage_fullAxisFieldOnly;

    /// <summary>
    /// Keyboard counterpart, formatted by GetKeyboardElementAssignmentPollingWindowMessage.
    /// </summary>
    [SerializeField]
    [Tooltip("{0} = Action Name")]
    public LocalizedString localized_keyboardElementAssignmentPollingWindowMessage;

    /// <summary>
    /// Mouse counterpart, formatted by GetMouseElementAssignmentPollingWindowMessage.
    /// </summary>
    [SerializeField]
    [Tooltip("{0} = Action Name")]
    public LocalizedString localized_mouseElementAssignmentPollingWindowMessage;

    /// <summary>
    /// Used by GetMouseElementAssignmentPollingWindowMessage_FullAxisFieldOnly.
    /// </summary>
    [SerializeField]
    [Tooltip("This text is only displayed when split-axis fields have been disabled and the user clicks on the full-axis field. Button/key/D-pad input cannot be assigned to a full-axis field.\n{0} = Action Name")]
    public LocalizedString localized_mouseElementAssignmentPollingWindowMessage_fullAxisFieldOnly;

    /// <summary>
    /// Returned as is by elementAssignmentConflictWindowMessage, with no placeholder filled.
    /// </summary>
    [SerializeField]
    public LocalizedString localized_elementAssignmentConflictWindowMessage;

    /// <summary>
    /// Filled with the element name by GetElementAlreadyInUseBlocked.
    /// </summary>
    [SerializeField]
    [Tooltip("{0} = Element Name")]
    public LocalizedString localized_elementAlreadyInUseBlocked;

    /// <summary>
    /// GetElementAlreadyInUseCanReplace uses this template when conflicts are not allowed and the
    /// next one when they are.
    /// </summary>
    [SerializeField]
    [Tooltip("{0} = Element Name")]
    public LocalizedString localized_elementAlreadyInUseCanReplace;

    [SerializeField]
    [Tooltip("{0} = Element Name")]
    public LocalizedString localized_elementAlreadyInUseCanReplace_conflictAllowed;

    /// <summary>
    /// Returned by mouseAssignmentConflictWindowTitle.
    /// </summary>
    [SerializeField]
    public LocalizedString localized_mouseAssignmentConflictWindowTitle;

    /// <summary>
    /// Shown by restoreDefaultsWindowMessage only when Rewired reports at most one player.
    /// </summary>
    [SerializeField]
    [Tooltip("Message for a single player game.")]
    public LocalizedString localized_restoreDefaultsWindowMessage_onePlayer;

    /// <summary>
    /// These back removeControllerButtonLabel, restoreDefaultsButtonLabel and
    /// mapCategoriesGroupLabel.
    /// </summary>
    [SerializeField]
    public LocalizedString
        localized_removeControllerButtonLabel,
        localized_restoreDefaultsButtonLabel,
        localized_mapCategoriesGroupLabel;

    /// <summary>
    /// Words and separator used by ModifierKeyFlagsToString and by key names that carry modifiers.
    /// </summary>
    [SerializeField]
    private ModifierKeys _modifierKeys;
    /// <summary>
    /// Translation table for names. Only the first entry with a given key is ever returned, since
    /// lookups scan in order and stop at the first match.
    /// </summary>
    [SerializeField]
    private CustomEntry[] _customEntries;

    /// <summary>
    /// Nothing to prepare: every string here is resolved on demand.
    /// </summary>
    public override void Initialize()
    {

    }

    /// <summary>
    /// Uses an exact, case-sensitive comparison. The first match is localized now, and an unmatched
    /// key comes back unchanged, so an action named Jump with no entry is shown as Jump.
    /// </summary>
    public override string GetCustomEntry(string key)
    {
        for (int i = 0; i < _customEntries.Length; i++)
        {
            if (_customEntries[i].key == key) return _customEntries[i].value.GetLocalizedString();
        }
        return key;
    }

    /// <summary>
    /// Uses the same matching as GetCustomEntry, so it is true exactly when that method would
    /// translate rather than echo the key.
    /// </summary>
    public override bool ContainsCustomEntryKey(string key)
    {
        for (int i = 0; i < _customEntries.Length; i++)
        {
            if (_customEntries[i].key == key) return true;
        }
        return false;
    }

    /// <summary>
    /// Each of these getters asks its LocalizedString for a fresh string on every read rather than
    /// caching, so a locale change shows up the next time the property is read.
    /// </summary>
    public override string yes
    {
        get { return localized_yes.GetLocalizedString(); }
    }

    public override string no
    {
        get { return localized_no.GetLocalizedString(); }
    }

    public override string add
    {
        get { return localized_add.GetLocalizedString(); }
    }

    public override string replace
    {
        get { return localized_replace.GetLocalizedString(); }
    }

    public override string remove
    {
        get { return localized_remove.GetLocalizedString(); }
    }

    public override string swap
    {
        get { return localized_swap.GetLocalizedString(); }
    }

    public override string cancel
    {
        get { return localized_cancel.GetLocalizedString(); }
    }

    public override string none
    {
        get { return localized_none.GetLocalizedString(); }
    }

    public override string okay
    {
        get { return localized_okay.GetLocalizedString(); }
    }

    public override string done
    {
        get { return localized_done.GetLocalizedString(); }
    }

    public override string default_
    {
        get { return localized_default.GetLocalizedString(); }
    }

    public override string assignControllerWindowTitle
    {
        get { return ""; }
    }

    public override string assignControllerWindowMessage
    {
        get { return ""; }
    }

    public override string controllerAssignmentConflictWindowTitle
    {
        get { return ""; }
    }

    public override string elementAssignmentPrePollingWindowMessage
    {
        get { return localized_elementAssignmentPrePollingWindowMessage.GetLocalizedString(); }
    }

    public override string elementAssignmentConflictWindowMessage
    {
        get { return localized_elementAssignmentConflictWindowMessage.GetLocalizedString(); }
    }

    public override string mouseAssignmentConflictWindowTitle
    {
        get { return localized_mouseAssignmentConflictWindowTitle.GetLocalizedString(); }
    }

    public override string calibrateControllerWindowTitle
    {
        get { return ""; }
    }

    public override string calibrateAxisStep1WindowTitle
    {
        get { return ""; }
    }

    public override string calibrateAxisStep2WindowTitle
    {
        get { return ""; }
    }

    public override string inputBehaviorSettingsWindowTitle
    {
        get { return ""; }
    }

    public override string restoreDefaultsWindowTitle
    {
        get { return ""; }
    }

    public override string actionColumnLabel
    {
        get { return ""; }
    }

    /// <summary>
    /// Returns a rich-text sprite tag from the Maps sprite asset, tinted, instead of words.
    /// </summary>
    public override string keyboardColumnLabel
    {
        get { return "<sprite=\"Maps\" index=0 color=#FFF8B0>"; }
    }

    /// <summary>
    /// Same kind of sprite tag as the keyboard column, with a different index.
    /// </summary>
    public override string mouseColumnLabel
    {
        get { return "<sprite=\"Maps\" index=1 color=#FFF8B0>"; }
    }
    public override string controllerColumnLabel
    {
        get
        {
            // The controller column gets its sprite tag only when BuildGameManager's
            // MouseAndKeyboard flag is set; the flag is read on each access.
            if (DV.Utils.SingletonScriptableObject<BuildGameManager>.Instance.MouseAndKeyboard)
            {
                return "<sprite=\"Maps\" index=2 color=#FFF8B0>";
            }
            else
            {
                return "";
            }
        }
    }

    public override string removeControllerButtonLabel
    {
        get { return localized_removeControllerButtonLabel.GetLocalizedString(); }
    }

    public override string calibrateControllerButtonLabel
    {
        get { return ""; }
    }

    public override string assignControllerButtonLabel
    {
        get { return ""; }
    }

    public override string inputBehaviorSettingsButtonLabel
    {
        get { return ""; }
    }

    public override string doneButtonLabel
    {
        get { return ""; }
    }

    public override string restoreDefaultsButtonLabel
    {
        get { return localized_restoreDefaultsButtonLabel.GetLocalizedString(); }
    }

    public override string controllerSettingsGroupLabel
    {
        get { return ""; }
    }

    public override string playersGroupLabel
    {
        get { return ""; }
    }

    public override string assignedControllersGroupLabel
    {
        get { return ""; }
    }

    public override string settingsGroupLabel
    {
        get { return ""; }
    }

    public override string mapCategoriesGroupLabel
    {
        get { return localized_mapCategoriesGroupLabel.GetLocalizedString(); }
    }

    /// <summary>
    /// The player count is read from Rewired each time the property is accessed.
    /// </summary>
    public override string restoreDefaultsWindowMessage
    {
        get
        {
            return Rewired.ReInput.players.playerCount > 1 ? "" : localized_restoreDefaultsWindowMessage_onePlayer.GetLocalizedString();             
        }
    }

    public override string calibrateWindow_deadZoneSliderLabel
    {
        get { return ""; }
    }

    public override string calibrateWindow_zeroSliderLabel
    {
        get { return ""; }
    }

    public override string calibrateWindow_sensitivitySliderLabel
    {
        get { return ""; }
    }

    public override string calibrateWindow_invertToggleLabel
    {
        get { return ""; }
    }

    public override string calibrateWindow_calibrateButtonLabel
    {
        get { return ""; }
    }

    public override string GetControllerAssignmentConflictWindowMessage(string joystickName, string otherPlayerName, string currentPlayerName)
    {
        return string.Format("", joystickName, otherPlayerName, currentPlayerName);
    }

    /// <summary>
    /// string.Format throws FormatException if a localized template uses a placeholder index above
    /// {0}, so translations must keep to {0}.
    /// </summary>
    public override string GetJoystickElementAssignmentPollingWindowMessage(string actionName)
    {
        return string.Format(localized_joystickElementAssignmentPollingWindowMessage.GetLocalizedString(), actionName);
    }

    public override string GetJoystickElementAssignmentPollingWindowMessage_FullAxisFieldOnly(string actionName)
    {
        return string.Format(localized_joystickElementAssignmentPollingWindowMessage_fullAxisFieldOnly.GetLocalizedString(), actionName);
    }

    public override string GetKeyboardElementAssignmentPollingWindowMessage(string actionName)
    {
        return String.Format(localized_keyboardElementAssignmentPollingWindowMessage.GetLocalizedString(), actionName);
    }

    public override string GetMouseElementAssignmentPollingWindowMessage(string actionName)
    {
        return String.Format(localized_mouseElementAssignmentPollingWindowMessage.GetLocalizedString(), actionName);
    }

    public override string GetMouseElementAssignmentPollingWindowMessage_FullAxisFieldOnly(string actionName)
    {

        return String.Format(localized_mouseElementAssignmentPollingWindowMessage_fullAxisFieldOnly.GetLocalizedString(), actionName);
    }

    public override string GetElementAlreadyInUseBlocked(string elementName)
    {
        return String.Format(localized_elementAlreadyInUseBlocked.GetLocalizedString(), elementName);
    }

    public override string GetElementAlreadyInUseCanReplace(string elementName, bool allowConflicts)
    {
        if (!allowConflicts)
            return String.Format(localized_elementAlreadyInUseCanReplace.GetLocalizedString(), elementName);
        else
            return String.Format(localized_elementAlreadyInUseCanReplace_conflictAllowed.GetLocalizedString(), elementName);
    }

    public override string GetMouseAssignmentConflictWindowMessage(string otherPlayerName, string thisPlayerName)
    {
        return String.Format("", otherPlayerName, thisPlayerName);
    }

    public override string GetCalibrateAxisStep1WindowMessage(string axisName)
    {
        return String.Format("", axisName);
    }

    public override string GetCalibrateAxisStep2WindowMessage(string axisName)
    {
        return String.Format("", axisName);
    }

    /// <summary>
    /// Throws ArgumentException for an id Rewired does not know.
    /// </summary>
    public override string GetPlayerName(int playerId)
    {
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(playerId);
        if (player == null) throw new ArgumentException("Invalid player id: " + playerId);
        return player.name;
    }

    /// <summary>
    /// Uses Rewired's own controller name without translation.
    /// </summary>
    public override string GetControllerName(Rewired.Controller controller)
    {
        if (controller == null) throw new ArgumentNullException("controller");
        return controller.name;
    }

    /// <summary>
    /// Chooses the glyph source by the map's controller type. Mouse and Joystick have their own
    /// sources, and any other type, keyboard included, falls to the keyboard glyphs. The as cast
    /// passes null when the map's controller is not a Joystick.
    /// </summary>
    public override string GetElementIdentifierName(Rewired.ActionElementMap actionElementMap)
    {
        if (actionElementMap == null) throw new ArgumentNullException("actionElementMap");
        if (actionElementMap.controllerMap.controllerType == Rewired.ControllerType.Mouse)
        {
            return ControllerGlyphs.GetMouseGlyphString(actionElementMap.elementIdentifierId, actionElementMap.axisRange);
        }
        else if (actionElementMap.controllerMap.controllerType == Rewired.ControllerType.Joystick)
        {
            return ControllerGlyphs.GetControllerGlyphString(actionElementMap.controllerMap.controller as Rewired.Joystick, actionElementMap.elementIdentifierId, actionElementMap.axisRange);
        }
        else
        {
            return ControllerGlyphs.GetKeyboardGlyphString(actionElementMap.elementIdentifierId, actionElementMap.axisRange);
        }
    }

    /// <summary>
    /// Same dispatch as the map overload, but keyed on the controller's own type.
    /// </summary>
    public override string GetElementIdentifierName(Rewired.Controller controller, int elementIdentifierId, Rewired.AxisRange axisRange)
    {
        if (controller == null) throw new ArgumentNullException("controller");
        if (controller.type == Rewired.ControllerType.Mouse)
        {
            return ControllerGlyphs.GetMouseGlyphString(elementIdentifierId, axisRange);
        }
        else if (controller.type == Rewired.ControllerType.Joystick)
        {
            return ControllerGlyphs.GetControllerGlyphString(controller as Rewired.Joystick, elementIdentifierId, axisRange); 
        }
        else
        {
            return ControllerGlyphs.GetKeyboardGlyphString(elementIdentifierId, axisRange);
        }
    }

    /// <summary>
    /// With modifiers, the result is the modifier words, the separator, then the key name; with the
    /// default words, Control and Shift on a key give Control + Shift + followed by that key's
    /// name.
    /// </summary>
    public override string GetElementIdentifierName(KeyCode keyCode, Rewired.ModifierKeyFlags modifierKeyFlags)
    {
        if (modifierKeyFlags == Rewired.ModifierKeyFlags.None)
            return Rewired.Keyboard.GetKeyName(keyCode);
        else
            return String.Format("{0}{1}{2}", ModifierKeyFlagsToString(modifierKeyFlags), _modifierKeys.separator, Rewired.Keyboard.GetKeyName(keyCode));
    }

    /// <summary>
    /// The raw action name is the lookup key, so custom entries are keyed by action names.
    /// </summary>
    public override string GetActionName(int actionId)
    {
        Rewired.InputAction action = Rewired.ReInput.mapping.GetAction(actionId);
        if (action == null) throw new ArgumentException("Invalid action id: " + actionId);
        return GetCustomEntry(action.name);
    }

    /// <summary>
    /// Example: action Move with no positive descriptive name and AxisRange.Positive looks up "Move
    /// +" in the custom entries, returning "Move +" itself if no entry matches. Any other range
    /// throws NotImplementedException.
    /// </summary>
    public override string GetActionName(int actionId, Rewired.AxisRange axisRange)
    {
        Rewired.InputAction action = Rewired.ReInput.mapping.GetAction(actionId);
        if (action == null) throw new ArgumentException("Invalid action id: " + actionId);

        switch (axisRange)
        {
            case Rewired.AxisRange.Full:
                return GetCustomEntry(action.name);
            case Rewired.AxisRange.Positive:
                return GetCustomEntry(!String.IsNullOrEmpty(action.positiveDescriptiveName) ? action.positiveDescriptiveName : action.name + " +");
            case Rewired.AxisRange.Negative:
                return GetCustomEntry(!String.IsNullOrEmpty(action.negativeDescriptiveName) ? action.negativeDescriptiveName : action.name + " -");
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Map category, action category and layout names follow the same pattern: unknown ids throw
    /// ArgumentException, and known names go through GetCustomEntry.
    /// </summary>
    public override string GetMapCategoryName(int id)
    {
        Rewired.InputMapCategory inputMapCategory = Rewired.ReInput.mapping.GetMapCategory(id);
        if (inputMapCategory == null) throw new ArgumentException("Invalid map category id: " + id);
        return GetCustomEntry(inputMapCategory.name);
    }

    public override string GetActionCategoryName(int id)
    {
        Rewired.InputCategory inputCategory = Rewired.ReInput.mapping.GetActionCategory(id);
        if (inputCategory == null) throw new ArgumentException("Invalid action category id: " + id);
        return GetCustomEntry(inputCategory.name);
    }

    /// <summary>
    /// The error message names the controller type as well as the id.
    /// </summary>
    public override string GetLayoutName(Rewired.ControllerType controllerType, int id)
    {
        Rewired.InputLayout inputLayout = Rewired.ReInput.mapping.GetLayout(controllerType, id);
        if (inputLayout == null) throw new ArgumentException("Invalid " + controllerType + " layout id: " + id);
        return GetCustomEntry(inputLayout.name);
    }

    /// <summary>
    /// Builds the modifier text in the fixed order Control, Command, Alt, Shift, inserting the
    /// separator only between words and only when it is non-empty. Example with defaults: Control
    /// and Alt give "Control + Alt" with count 2, so Shift, if present, is appended as "Control +
    /// Alt + Shift". With Control, Command and Alt set, count reaches 3 and Shift is omitted.
    /// </summary>
    public override string ModifierKeyFlagsToString(Rewired.ModifierKeyFlags flags)
    {

        int count = 0;
        string str = String.Empty;
        if (Rewired.Keyboard.ModifierKeyFlagsContain(flags, Rewired.ModifierKey.Control))
        {
            str += _modifierKeys.control;
            count++;
        }
        if (Rewired.Keyboard.ModifierKeyFlagsContain(flags, Rewired.ModifierKey.Command))
        {
            if (count > 0 && !String.IsNullOrEmpty(_modifierKeys.separator))
                str += _modifierKeys.separator;
            str += _modifierKeys.command;
            count++;
        }
        if (Rewired.Keyboard.ModifierKeyFlagsContain(flags, Rewired.ModifierKey.Alt))
        {
            if (count > 0 && !String.IsNullOrEmpty(_modifierKeys.separator))
                str += _modifierKeys.separator;
            str += _modifierKeys.alt;
            count++;
        }
        if (count >= 3) return str; // if all three buttons are pressed, don't include shift

        if (Rewired.Keyboard.ModifierKeyFlagsContain(flags, Rewired.ModifierKey.Shift))
        {
            if (count > 0 && !String.IsNullOrEmpty(_modifierKeys.separator))
                str += _modifierKeys.separator;
            str += _modifierKeys.shift;
            count++;
        }

        return str;
    }


    /// <summary>
    /// The initializers are defaults for a new asset; values saved on the asset replace them.
    /// </summary>
    [Serializable]
    protected class ModifierKeys
    {
        public string control = "Control";
        public string alt = "Alt";
        public string shift = "Shift";
        public string command = "Command";
        public string separator = " + ";
    }

    /// <summary>
    /// A key paired with the LocalizedString that replaces it.
    /// </summary>
    [Serializable]
    protected class CustomEntry
    {
        public string key;
        public LocalizedString value;

        public CustomEntry() { }
        public CustomEntry(string key, LocalizedString value)
        {
            this.key = key;
            this.value = value;
        }

        /// <summary>
        /// Builds a lookup from an array, skipping null entries and empty keys. On a duplicate key
        /// the first value is kept and an error is logged, and a null array yields an empty
        /// dictionary.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, LocalizedString> ToDictionary(CustomEntry[] array)
        {
            System.Collections.Generic.Dictionary<string, LocalizedString> d = new System.Collections.Generic.Dictionary<string, LocalizedString>();
            if (array == null) return d;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == null || String.IsNullOrEmpty(array[i].key)) continue;
                if (d.ContainsKey(array[i].key))
                {
                    Debug.LogError("Key \"" + array[i].key + "\" is already in dictionary!");
                    continue;
                }
                d.Add(array[i].key, array[i].value);
            }
            return d;
        }
    }
}
