// Stand-in for Rewired's controllers and maps (Rewired is not available here): the keyboard, the mouse
// and the joysticks the host connects, their controller maps per category and layout, and the element
// maps that bind an element (key, button, axis) to an action. Maps are data: the action values
// themselves are set by the host (RewiredStandIn).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
    }

    public enum AxisRange
    {
        Full,
        Positive,
        Negative,
    }

    public enum Pole
    {
        Positive,
        Negative,
    }

    public enum ModifierKey
    {
        Control = 1,
        Alt = 2,
        Shift = 3,
        Command = 4,
    }

    [Flags]
    public enum ModifierKeyFlags
    {
        None = 0,
        Control = 1,
        Alt = 2,
        Shift = 4,
        Command = 8,
    }

    /// <summary>An input device.</summary>
    public abstract class Controller
    {
        internal Controller(int id, string name, ControllerType type)
        {
            this.id = id;
            this.name = name;
            this.type = type;
        }

        public int id { get; }
        public string name { get; }
        public ControllerType type { get; }

        public override string ToString() => $"{type} {id} '{name}'";
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard) { }

        /// <summary>A readable key name: "Space", "Left Shift", "1" for Alpha1.</summary>
        public static string GetKeyName(KeyCode keyCode)
        {
            string s = keyCode.ToString();
            if (s.StartsWith("Alpha") && s.Length == 6) return s.Substring(5);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && (char.IsUpper(s[i]) || char.IsDigit(s[i]) && !char.IsDigit(s[i - 1]))) sb.Append(' ');
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static bool ModifierKeyFlagsContain(ModifierKeyFlags flags, ModifierKey key)
        {
            switch (key)
            {
                case ModifierKey.Control: return (flags & ModifierKeyFlags.Control) != 0;
                case ModifierKey.Alt: return (flags & ModifierKeyFlags.Alt) != 0;
                case ModifierKey.Shift: return (flags & ModifierKeyFlags.Shift) != 0;
                case ModifierKey.Command: return (flags & ModifierKeyFlags.Command) != 0;
                default: return false;
            }
        }
    }

    public sealed class Mouse : Controller
    {
        internal Mouse() : base(0, "Mouse", ControllerType.Mouse) { }
    }

    /// <summary>A gamepad or joystick connected by the host.</summary>
    public sealed class Joystick : Controller
    {
        internal readonly HashSet<Guid> templates;
        internal readonly float[] motorLevels = new float[2];
        internal readonly float[] motorUntil = new float[2];

        internal Joystick(int id, string name, Guid hardwareTypeGuid, bool supportsVibration, IEnumerable<Guid> templates)
            : base(id, name, ControllerType.Joystick)
        {
            this.hardwareTypeGuid = hardwareTypeGuid;
            this.supportsVibration = supportsVibration;
            this.templates = new HashSet<Guid>(templates ?? Array.Empty<Guid>());
        }

        public Guid hardwareTypeGuid { get; }
        public bool supportsVibration { get; }

        public bool ImplementsTemplate(Guid templateGuid) => templates.Contains(templateGuid);

        /// <summary>Runs each motor at its level for its duration in seconds (0: until changed).</summary>
        public void SetVibration(float leftMotorLevel, float rightMotorLevel, float leftMotorDuration, float rightMotorDuration)
        {
            if (!supportsVibration) return;
            SetMotor(0, leftMotorLevel, leftMotorDuration);
            SetMotor(1, rightMotorLevel, rightMotorDuration);
        }

        void SetMotor(int motor, float level, float duration)
        {
            motorLevels[motor] = Mathf.Clamp01(level);
            motorUntil[motor] = duration > 0f ? Time.unscaledTime + duration : float.PositiveInfinity;
        }

        internal float Vibration(int motor)
            => motor >= 0 && motor < motorLevels.Length && Time.unscaledTime < motorUntil[motor] ? motorLevels[motor] : 0f;
    }

    /// <summary>The map of one controller of one player for a map category and layout.</summary>
    public sealed class ControllerMap
    {
        internal readonly Player player;
        internal readonly string categoryName, layoutName;
        internal readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        internal ControllerMap(Player player, Controller controller, string categoryName, string layoutName)
        {
            this.player = player;
            this.controller = controller;
            this.categoryName = categoryName;
            this.layoutName = layoutName;
        }

        public Controller controller { get; }
        public ControllerType controllerType => controller.type;

        /// <summary>Enabled state kept by the player per category and layout (see Player.ControllerHelper.MapHelper).</summary>
        public bool enabled => player.IsMapEnabled(categoryName, layoutName);
    }

    /// <summary>One binding: an element of a controller to an action.</summary>
    public sealed class ActionElementMap
    {
        internal ActionElementMap() { }

        public ControllerMap controllerMap { get; internal set; }
        public int actionId { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public Pole axisContribution { get; internal set; }

        /// <summary>
        /// The action's name as this binding drives it: for an axis action, the positive or negative
        /// descriptive name for a half-axis (or a keyboard key by its contribution), else the action's
        /// descriptive name.
        /// </summary>
        public string actionDescriptiveName
        {
            get
            {
                var action = ReInput.mapping.GetAction(actionId);
                if (action == null) return "";
                if (action.type == InputActionType.Axis)
                {
                    bool keyboard = controllerMap.controllerType == ControllerType.Keyboard;
                    bool positive = axisRange == AxisRange.Positive || axisRange == AxisRange.Full && keyboard && axisContribution == Pole.Positive;
                    bool negative = axisRange == AxisRange.Negative || axisRange == AxisRange.Full && keyboard && axisContribution == Pole.Negative;
                    if (positive && !string.IsNullOrEmpty(action.positiveDescriptiveName)) return action.positiveDescriptiveName;
                    if (negative && !string.IsNullOrEmpty(action.negativeDescriptiveName)) return action.negativeDescriptiveName;
                }
                return string.IsNullOrEmpty(action.descriptiveName) ? action.name : action.descriptiveName;
            }
        }

        public override string ToString() => $"{controllerMap.controller.name} {elementIdentifierName} -> {actionDescriptiveName}";
    }
}
