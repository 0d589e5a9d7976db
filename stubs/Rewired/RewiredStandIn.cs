// The host side of the Rewired stand-in (Rewired is not available here): the input data (players,
// actions, map categories, controllers and their maps) with the default content the game asks for,
// the per-frame sampling of the players' actions, and the few host calls a test or start program uses
// to act as the player's devices.
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired.UI.ControlMapper;
using UnityEngine;

namespace Rewired
{
    public static class RewiredStandIn
    {
        internal static readonly List<Player> players = new List<Player>();
        internal static readonly Dictionary<string, InputAction> actionsByName = new Dictionary<string, InputAction>();
        internal static readonly Dictionary<int, InputAction> actionsById = new Dictionary<int, InputAction>();
        internal static readonly List<InputMapCategory> mapCategories = new List<InputMapCategory>();
        internal static readonly List<InputCategory> actionCategories = new List<InputCategory>();
        internal static Keyboard keyboard;
        internal static Mouse mouse;
        static int nextJoystickId;

        static RewiredStandIn()
        {
            EngineStandIn.FrameBegun += Sample;
            EngineStandIn.ResetHooks += Reset;
            Reset();
        }

        // ---------------------------------------------------------------- host API

        /// <summary>Restores the default content: the players, actions, map categories and keyboard bindings below, nothing pressed, every map enabled, no joystick.</summary>
        public static void Reset()
        {
            players.Clear();
            actionsByName.Clear();
            actionsById.Clear();
            mapCategories.Clear();
            actionCategories.Clear();
            keyboard = new Keyboard();
            mouse = new Mouse();
            nextJoystickId = 0;
            Player.reportedUnknown.Clear();

            actionCategories.Add(new InputCategory(0, "Default"));
            foreach (var category in new[] { "Default", "UI", "Extras" }) MapCategory(category);

            // The actions the game reads: the character's (through RewiredInputHandler and
            // CharacterActions), the menus' and the pause. move_h and move_v have the ids
            // RewiredInputHandler.MOVE_H_ID/MOVE_V_ID (4 and 5).
            DefineAction(0, "jump", InputActionType.Button);
            DefineAction(1, "run", InputActionType.Button);
            DefineAction(2, "dash", InputActionType.Button);
            DefineAction(3, "attack", InputActionType.Button);
            DefineAction(4, "move_h", InputActionType.Axis, "Default", "right", "left");
            DefineAction(5, "move_v", InputActionType.Axis, "Default", "up", "down");
            DefineAction(6, "pullpush", InputActionType.Button);
            DefineAction(7, "interact", InputActionType.Button);
            DefineAction(8, "pause", InputActionType.Button, "Extras");
            DefineAction(9, "UIHorizontal", InputActionType.Axis, "UI");
            DefineAction(10, "UIVertical", InputActionType.Axis, "UI");
            DefineAction(11, "UICancel", InputActionType.Button, "UI");
            DefineAction(12, "UIDelete", InputActionType.Button, "UI");

            var main = AddPlayer("MainPlayer");

            // Keyboard bindings (data for prompts and the mapper; element id = (int)KeyCode).
            KeyBinding(main, "Default", "jump", KeyCode.Space);
            KeyBinding(main, "Default", "run", KeyCode.LeftShift);
            KeyBinding(main, "Default", "dash", KeyCode.C);
            KeyBinding(main, "Default", "attack", KeyCode.X);
            KeyBinding(main, "Default", "move_h", KeyCode.D);
            KeyBinding(main, "Default", "move_h", KeyCode.A, Pole.Negative);
            KeyBinding(main, "Default", "move_v", KeyCode.W);
            KeyBinding(main, "Default", "move_v", KeyCode.S, Pole.Negative);
            KeyBinding(main, "Default", "pullpush", KeyCode.Z);
            KeyBinding(main, "Default", "interact", KeyCode.E);
            KeyBinding(main, "Extras", "pause", KeyCode.Escape);
            KeyBinding(main, "UI", "UIHorizontal", KeyCode.RightArrow);
            KeyBinding(main, "UI", "UIHorizontal", KeyCode.LeftArrow, Pole.Negative);
            KeyBinding(main, "UI", "UIVertical", KeyCode.UpArrow);
            KeyBinding(main, "UI", "UIVertical", KeyCode.DownArrow, Pole.Negative);
            KeyBinding(main, "UI", "UICancel", KeyCode.Backspace);
            KeyBinding(main, "UI", "UIDelete", KeyCode.Delete);
        }

        /// <summary>Adds (or replaces) an action; it reads as released while the maps of its map category are disabled.</summary>
        public static InputAction DefineAction(int id, string name, InputActionType type, string mapCategory = "Default",
            string positiveDescriptiveName = "", string negativeDescriptiveName = "")
        {
            if (actionsById.TryGetValue(id, out var old)) actionsByName.Remove(old.name);
            MapCategory(mapCategory);
            var action = new InputAction
            {
                id = id,
                name = name,
                type = type,
                descriptiveName = name,
                positiveDescriptiveName = positiveDescriptiveName ?? "",
                negativeDescriptiveName = negativeDescriptiveName ?? "",
                mapCategory = mapCategory,
            };
            actionsById[id] = action;
            actionsByName[name] = action;
            return action;
        }

        /// <summary>Adds a player with the next id.</summary>
        public static Player AddPlayer(string name)
        {
            var p = new Player(players.Count == 0 ? 0 : players.Max(x => x.id) + 1, name);
            players.Add(p);
            return p;
        }

        /// <summary>Holds a button down (value 1) from the next frame on. player: its name, null for the first player.</summary>
        public static void Press(string action, string player = null) => SetAxis(action, 1f, player);

        /// <summary>Lets a button go (value 0) from the next frame on.</summary>
        public static void Release(string action, string player = null) => SetAxis(action, 0f, player);

        /// <summary>Sets an action's value (an axis in -1..1; a button is pressed above 0.5), seen from the next frame on.</summary>
        public static void SetAxis(string action, float value, string player = null)
        {
            var a = ReInput.mapping.GetAction(action) ?? throw new ArgumentException($"Rewired stand-in: no action named '{action}'");
            PlayerNamed(player).State(a.id).value = Mathf.Clamp(value, -1f, 1f);
        }

        /// <summary>Sets the controller GetLastActiveController returns (ControllerType.Keyboard: the keyboard, Mouse: the mouse).</summary>
        public static void SetLastActiveController(Controller controller, string player = null)
            => PlayerNamed(player).lastActiveController = controller;

        /// <summary>The keyboard, the mouse, or a player's joystick by index.</summary>
        public static Controller GetController(ControllerType type, int joystickIndex = 0, string player = null)
        {
            switch (type)
            {
                case ControllerType.Keyboard: return keyboard;
                case ControllerType.Mouse: return mouse;
                case ControllerType.Joystick:
                    var sticks = PlayerNamed(player).joysticks;
                    return joystickIndex < sticks.Count ? sticks[joystickIndex] : null;
                default: return null;
            }
        }

        /// <summary>Plugs in a joystick, gives it to a player and raises ReInput.ControllerConnectedEvent.</summary>
        public static Joystick ConnectJoystick(string name, Guid hardwareTypeGuid, bool supportsVibration = true,
            IEnumerable<Guid> templateGuids = null, string player = null)
        {
            var joystick = new Joystick(nextJoystickId++, name, hardwareTypeGuid, supportsVibration, templateGuids);
            PlayerNamed(player).joysticks.Add(joystick);
            ReInput.RaiseConnected(new ControllerStatusChangedEventArgs());
            return joystick;
        }

        /// <summary>Unplugs a joystick: ControllerPreDisconnectEvent, removal from its player, its maps and last-active use, ControllerDisconnectedEvent.</summary>
        public static void DisconnectJoystick(Joystick joystick)
        {
            var args = new ControllerStatusChangedEventArgs();
            ReInput.RaisePreDisconnect(args);
            foreach (var p in players)
            {
                p.joysticks.Remove(joystick);
                p.maps.RemoveAll(m => m.controller == joystick);
                if (p.lastActiveController == joystick) p.lastActiveController = null;
            }
            ReInput.RaiseDisconnected(args);
        }

        /// <summary>
        /// Binds an element of a controller to an action in the player's map of a category (layout
        /// "Default"). axisRange: Positive/Negative for a half axis; axisContribution: the side a key
        /// or button drives.
        /// </summary>
        public static ActionElementMap Bind(Controller controller, string category, string action, int elementIdentifierId,
            string elementIdentifierName, AxisRange axisRange = AxisRange.Full, Pole axisContribution = Pole.Positive,
            string player = null)
        {
            var p = PlayerNamed(player);
            var a = ReInput.mapping.GetAction(action) ?? throw new ArgumentException($"Rewired stand-in: no action named '{action}'");
            MapCategory(category); // a category is known from its first binding on
            var map = p.maps.FirstOrDefault(m => m.controller == controller && m.categoryName == category);
            if (map == null) p.maps.Add(map = new ControllerMap(p, controller, category, "Default"));
            var element = new ActionElementMap
            {
                controllerMap = map,
                actionId = a.id,
                elementIdentifierId = elementIdentifierId,
                elementIdentifierName = elementIdentifierName,
                axisRange = axisRange,
                axisContribution = axisContribution,
            };
            map.elementMaps.Add(element);
            return element;
        }

        /// <summary>Whether a player's maps of a category and layout are enabled.</summary>
        public static bool IsMapEnabled(string category, string layout = "Default", string player = null)
            => PlayerNamed(player).IsMapEnabled(category, layout);

        /// <summary>The level a joystick motor (0 left, 1 right) runs at now.</summary>
        public static float GetVibration(Joystick joystick, int motor) => joystick.Vibration(motor);

        /// <summary>Makes an open Control Mapper wait (or stop waiting) for the element to bind.</summary>
        public static void SetPollingForInput(ControlMapper mapper, bool polling) => mapper.polling = polling;

        /// <summary>The texts an open Control Mapper shows: a header (map category, keyboard, mouse and controller column labels), then per action row its name and its element on each of the three.</summary>
        public static IReadOnlyList<string[]> MapperRows(ControlMapper mapper) => mapper.rows;

        // ---------------------------------------------------------------- internals

        static Player PlayerNamed(string name)
        {
            if (name == null) return players.Count > 0 ? players[0] : throw new InvalidOperationException("Rewired stand-in: no player");
            return ReInput.players.GetPlayer(name) ?? throw new ArgumentException($"Rewired stand-in: no player named '{name}'");
        }

        static InputMapCategory MapCategory(string name)
        {
            var c = mapCategories.Find(x => x.name == name);
            if (c == null) mapCategories.Add(c = new InputMapCategory(mapCategories.Count, name));
            return c;
        }

        static void KeyBinding(Player p, string category, string action, KeyCode key, Pole contribution = Pole.Positive)
            => Bind(keyboard, category, action, (int)key, Keyboard.GetKeyName(key), AxisRange.Full, contribution, p.name);

        static void Sample()
        {
            foreach (var p in players) p.Sample();
        }
    }
}
