// Stand-in for Rewired's Player (Rewired is not available here): the buttons and axes of its actions
// are set by the host (RewiredStandIn) as a device would and sampled once per frame, at the start of
// the frame; controllers and controller maps are data. An action reads as released while the maps of
// its map category are disabled.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        /// <summary>A button counts as pressed above this value (an axis: its positive side; below minus this: its negative side).</summary>
        internal const float ButtonThreshold = 0.5f;
        /// <summary>Unscaled seconds a button is held before GetButtonLongPressDown.</summary>
        internal const float LongPressSeconds = 1f;

        internal sealed class ActionState
        {
            public float value;        // set by the host
            public float sampled;      // value seen this frame
            public bool held;
            public int downFrame = -1, longPressFrame = -1;
            public float pressTime;
            public bool longPressFired;
        }

        internal readonly Dictionary<int, ActionState> states = new Dictionary<int, ActionState>();
        internal readonly List<ControllerMap> maps = new List<ControllerMap>();
        internal readonly List<Joystick> joysticks = new List<Joystick>();
        internal Controller lastActiveController;
        bool allMapsEnabled = true;
        readonly Dictionary<string, bool> mapEnabled = new Dictionary<string, bool>();
        /// <summary>Unknown action names already reported (cleared by RewiredStandIn.Reset).</summary>
        internal static readonly HashSet<string> reportedUnknown = new HashSet<string>();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        // ---------------------------------------------------------------- input

        public bool GetButton(string actionName) => Read(actionName, s => s.held);

        public bool GetButtonDown(string actionName) => Read(actionName, s => s.downFrame == Time.frameCount);

        /// <summary>True while the action's value is below minus the threshold (the negative side of an axis).</summary>
        public bool GetNegativeButton(string actionName) => Read(actionName, s => s.sampled < -ButtonThreshold);

        /// <summary>True on the frame the button has been held for LongPressSeconds.</summary>
        public bool GetButtonLongPressDown(string actionName) => Read(actionName, s => s.longPressFrame == Time.frameCount);

        public float GetAxis(string actionName) => Read(actionName, s => s.sampled);
        public float GetAxis(int actionId) => Read(actionId, s => s.sampled);

        public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId));

        T Read<T>(string actionName, Func<ActionState, T> read)
        {
            var action = ReInput.mapping.GetAction(actionName);
            if (action == null)
            {
                if (reportedUnknown.Add(actionName ?? "(null)")) Debug.LogError($"Rewired: no action named '{actionName}'.");
                return default;
            }
            return Read(action, read);
        }

        T Read<T>(int actionId, Func<ActionState, T> read)
        {
            var action = ReInput.mapping.GetAction(actionId);
            if (action == null)
            {
                if (reportedUnknown.Add("#" + actionId)) Debug.LogError($"Rewired: no action with id {actionId}.");
                return default;
            }
            return Read(action, read);
        }

        T Read<T>(InputAction action, Func<ActionState, T> read)
        {
            // A map disabled during the frame hides the input at once.
            if (!IsActionEnabled(action)) return default;
            return read(State(action.id));
        }

        internal ActionState State(int actionId)
        {
            if (!states.TryGetValue(actionId, out var s)) states[actionId] = s = new ActionState();
            return s;
        }

        internal bool IsActionEnabled(InputAction action) => IsMapEnabled(action.mapCategory, "Default");

        internal bool IsMapEnabled(string category, string layout)
            => mapEnabled.TryGetValue(category + "/" + (layout ?? "Default"), out bool on) ? on : allMapsEnabled;

        /// <summary>What the device gives this frame (called at the start of each frame).</summary>
        internal void Sample()
        {
            int frame = Time.frameCount;
            float now = Time.unscaledTime;
            foreach (var pair in states)
            {
                var action = ReInput.mapping.GetAction(pair.Key);
                var s = pair.Value;
                s.sampled = action != null && IsActionEnabled(action) ? s.value : 0f;
                bool held = s.sampled > ButtonThreshold;
                if (held && !s.held)
                {
                    s.downFrame = frame;
                    s.pressTime = now;
                    s.longPressFired = false;
                }
                if (held && !s.longPressFired && now - s.pressTime >= LongPressSeconds - 1e-4f)
                {
                    s.longPressFrame = frame;
                    s.longPressFired = true;
                }
                s.held = held;
            }
        }

        public override string ToString() => $"Player {id} '{name}'";

        // ---------------------------------------------------------------- controllers and maps

        public sealed class ControllerHelper
        {
            readonly Player player;

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(player);
            }

            public MapHelper maps { get; }

            public Keyboard Keyboard => RewiredStandIn.keyboard;
            public Mouse Mouse => RewiredStandIn.mouse;
            public int joystickCount => player.joysticks.Count;
            public IList<Joystick> Joysticks => player.joysticks.AsReadOnly();

            /// <summary>The controller last used, as the host set it (null until then).</summary>
            public Controller GetLastActiveController() => player.lastActiveController;

            public sealed class MapHelper
            {
                readonly Player player;

                internal MapHelper(Player player) => this.player = player;

                /// <summary>Enables or disables every map of the player.</summary>
                public void SetAllMapsEnabled(bool enabled)
                {
                    player.mapEnabled.Clear();
                    player.allMapsEnabled = enabled;
                }

                /// <summary>Enables or disables the maps of a category and layout.</summary>
                public void SetMapsEnabled(bool enabled, string categoryName, string layoutName)
                {
                    if (categoryName == null) return;
                    player.mapEnabled[categoryName + "/" + (layoutName ?? "Default")] = enabled;
                }

                /// <summary>The first binding of the action on this controller, or null.</summary>
                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                    => Find(controller, actionId, skipDisabledMaps).FirstOrDefault();

                /// <summary>Puts every binding of the action on this controller into results (cleared first); returns how many.</summary>
                public int GetElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
                {
                    if (results == null) throw new ArgumentNullException(nameof(results));
                    results.Clear();
                    results.AddRange(Find(controller, actionId, skipDisabledMaps));
                    return results.Count;
                }

                IEnumerable<ActionElementMap> Find(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    if (controller == null) return Enumerable.Empty<ActionElementMap>();
                    return player.maps
                        .Where(m => m.controller == controller && (!skipDisabledMaps || m.enabled))
                        .SelectMany(m => m.elementMaps)
                        .Where(e => e.actionId == actionId);
                }
            }
        }
    }
}
