// Stand-in for Rewired's Control Mapper UI (Rewired.UI.ControlMapper), not available here: the mapper
// is a component whose window is its child objects. Open shows them, selects the first selectable and
// writes the texts it would draw from its language data (a header row, then one row per action of the
// shown map category: the action's name and its element's name for the keyboard, the mouse and the
// player's first joystick); Close hides them. A "MapCategorySelected" button switches the category.
// LanguageDataBase is the abstract source of its texts, which src/MapperLanguageData.cs implements.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.UI.ControlMapper
{
    /// <summary>
    /// Imitates Rewired's Control Mapper only as far as showing, hiding and the texts of its rows;
    /// no window or button is built. Open sets isOpen, activates each direct child, refills rows
    /// and selects the first interactable Selectable. Close clears isOpen and polling, ignores
    /// save, and hides the children. Redraw adds a header row, then one row per button action and
    /// two rows per axis action (positive side, then negative) of the current category, ordered by
    /// action id. A controller with no bound element gets an empty string in its column.
    /// </summary>
    public class ControlMapper : MonoBehaviour
    {
        [SerializeField] LanguageDataBase _language;
        [SerializeField] int _mapCategoryId;

        internal bool polling;
        internal readonly List<string[]> rows = new List<string[]>();

        /// <summary>The texts of the mapper.</summary>
        public LanguageDataBase language
        {
            get => _language;
            set => _language = value;
        }

        public bool isOpen { get; private set; }

        /// <summary>True while the mapper waits for the element to bind (set by the host: RewiredStandIn.SetPollingForInput).</summary>
        public bool isPollingForInput => isOpen && polling;

        void Awake()
        {
            if (!isOpen) ShowWindow(false);
        }

        public void Open()
        {
            isOpen = true;
            ShowWindow(true);
            Redraw();
            var first = GetComponentsInChildren<Selectable>().FirstOrDefault(s => s.IsInteractable());
            if (first != null && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(first.gameObject);
        }

        /// <summary>Closes the mapper; the bindings are data here, so there is nothing to save.</summary>
        public void Close(bool save)
        {
            isOpen = false;
            polling = false;
            ShowWindow(false);
        }

        /// <summary>Rebuilds the mapper: stops any polling and, when open, reads its texts again.</summary>
        public void Reset()
        {
            polling = false;
            if (isOpen) Redraw();
        }

        public void OnButtonActivated(ButtonInfo buttonInfo)
        {
            if (buttonInfo != null && buttonInfo.identifier == "MapCategorySelected")
            {
                _mapCategoryId = buttonInfo.intData;
                if (isOpen) Redraw();
            }
        }

        void ShowWindow(bool show)
        {
            foreach (Transform child in transform) child.gameObject.SetActive(show);
        }

        void Redraw()
        {
            rows.Clear();
            if (_language == null) return;
            _language.Initialize();
            var player = ReInput.players.GetPlayer(0);
            var category = ReInput.mapping.GetMapCategory(_mapCategoryId);
            if (player == null || category == null) return;
            var columns = new Controller[] { RewiredStandIn.keyboard, RewiredStandIn.mouse, player.joysticks.FirstOrDefault() };
            rows.Add(new[] { _language.GetMapCategoryName(category.id), _language.keyboardColumnLabel, _language.mouseColumnLabel, _language.controllerColumnLabel });
            foreach (var action in RewiredStandIn.actionsById.Values.Where(a => a.mapCategory == category.name).OrderBy(a => a.id))
            {
                if (action.type == InputActionType.Button)
                    rows.Add(Row(_language.GetActionName(action.id), player, category, columns, action, null));
                else
                {
                    rows.Add(Row(_language.GetActionName(action.id, AxisRange.Positive), player, category, columns, action, Pole.Positive));
                    rows.Add(Row(_language.GetActionName(action.id, AxisRange.Negative), player, category, columns, action, Pole.Negative));
                }
            }
        }

        /// <summary>An action (or one side of an axis action) and the name of its first element on each controller.</summary>
        string[] Row(string label, Player player, InputMapCategory category, Controller[] columns, InputAction action, Pole? pole)
        {
            var row = new string[columns.Length + 1];
            row[0] = label;
            for (int i = 0; i < columns.Length; i++)
            {
                var element = columns[i] == null ? null : player.maps
                    .Where(m => m.controller == columns[i] && m.categoryName == category.name)
                    .SelectMany(m => m.elementMaps)
                    .FirstOrDefault(e => e.actionId == action.id && (pole == null || Side(e) == pole));
                row[i + 1] = element == null ? "" : _language.GetElementIdentifierName(element);
            }
            return row;
        }

        static Pole Side(ActionElementMap e)
            => e.axisRange == AxisRange.Negative || (e.axisRange == AxisRange.Full && e.axisContribution == Pole.Negative) ? Pole.Negative : Pole.Positive;
    }

    /// <summary>The data of a mapper button: what it does (e.g. "MapCategorySelected") and its argument (e.g. the category id).</summary>
    public class ButtonInfo : MonoBehaviour
    {
        public string identifier;
        public int intData;
    }

    public class CheckBox : MonoBehaviour
    {
    }

    /// <summary>The texts of the Control Mapper.</summary>
    public abstract class LanguageDataBase : ScriptableObject
    {
        public abstract void Initialize();
        public abstract string GetCustomEntry(string key);
        public abstract bool ContainsCustomEntryKey(string key);

        public abstract string yes { get; }
        public abstract string no { get; }
        public abstract string add { get; }
        public abstract string replace { get; }
        public abstract string remove { get; }
        public abstract string swap { get; }
        public abstract string cancel { get; }
        public abstract string none { get; }
        public abstract string okay { get; }
        public abstract string done { get; }
        public abstract string default_ { get; }
        public abstract string assignControllerWindowTitle { get; }
        public abstract string assignControllerWindowMessage { get; }
        public abstract string controllerAssignmentConflictWindowTitle { get; }
        public abstract string elementAssignmentPrePollingWindowMessage { get; }
        public abstract string elementAssignmentConflictWindowMessage { get; }
        public abstract string mouseAssignmentConflictWindowTitle { get; }
        public abstract string calibrateControllerWindowTitle { get; }
        public abstract string calibrateAxisStep1WindowTitle { get; }
        public abstract string calibrateAxisStep2WindowTitle { get; }
        public abstract string inputBehaviorSettingsWindowTitle { get; }
        public abstract string restoreDefaultsWindowTitle { get; }
        public abstract string actionColumnLabel { get; }
        public abstract string keyboardColumnLabel { get; }
        public abstract string mouseColumnLabel { get; }
        public abstract string controllerColumnLabel { get; }
        public abstract string removeControllerButtonLabel { get; }
        public abstract string calibrateControllerButtonLabel { get; }
        public abstract string assignControllerButtonLabel { get; }
        public abstract string inputBehaviorSettingsButtonLabel { get; }
        public abstract string doneButtonLabel { get; }
        public abstract string restoreDefaultsButtonLabel { get; }
        public abstract string controllerSettingsGroupLabel { get; }
        public abstract string playersGroupLabel { get; }
        public abstract string assignedControllersGroupLabel { get; }
        public abstract string settingsGroupLabel { get; }
        public abstract string mapCategoriesGroupLabel { get; }
        public abstract string restoreDefaultsWindowMessage { get; }
        public abstract string calibrateWindow_deadZoneSliderLabel { get; }
        public abstract string calibrateWindow_zeroSliderLabel { get; }
        public abstract string calibrateWindow_sensitivitySliderLabel { get; }
        public abstract string calibrateWindow_invertToggleLabel { get; }
        public abstract string calibrateWindow_calibrateButtonLabel { get; }

        public abstract string GetControllerAssignmentConflictWindowMessage(string joystickName, string otherPlayerName, string currentPlayerName);
        public abstract string GetJoystickElementAssignmentPollingWindowMessage(string actionName);
        public abstract string GetJoystickElementAssignmentPollingWindowMessage_FullAxisFieldOnly(string actionName);
        public abstract string GetKeyboardElementAssignmentPollingWindowMessage(string actionName);
        public abstract string GetMouseElementAssignmentPollingWindowMessage(string actionName);
        public abstract string GetMouseElementAssignmentPollingWindowMessage_FullAxisFieldOnly(string actionName);
        public abstract string GetElementAlreadyInUseBlocked(string elementName);
        public abstract string GetElementAlreadyInUseCanReplace(string elementName, bool allowConflicts);
        public abstract string GetMouseAssignmentConflictWindowMessage(string otherPlayerName, string thisPlayerName);
        public abstract string GetCalibrateAxisStep1WindowMessage(string axisName);
        public abstract string GetCalibrateAxisStep2WindowMessage(string axisName);
        public abstract string GetPlayerName(int playerId);
        public abstract string GetControllerName(Controller controller);
        public abstract string GetElementIdentifierName(ActionElementMap actionElementMap);
        public abstract string GetElementIdentifierName(Controller controller, int elementIdentifierId, AxisRange axisRange);
        public abstract string GetElementIdentifierName(KeyCode keyCode, ModifierKeyFlags modifierKeyFlags);
        public abstract string GetActionName(int actionId);
        public abstract string GetActionName(int actionId, AxisRange axisRange);
        public abstract string GetMapCategoryName(int id);
        public abstract string GetActionCategoryName(int id);
        public abstract string GetLayoutName(ControllerType controllerType, int id);
        public abstract string ModifierKeyFlagsToString(ModifierKeyFlags flags);
    }
}
