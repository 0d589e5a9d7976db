// Stand-in for Rewired's ReInput (Rewired is not available here): the players, the action/category/
// layout data and the controller connection events. The data itself is kept by RewiredStandIn.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        /// <summary>Always ready: the stand-in's data exists from the first call.</summary>
        public static bool isReady => true;

        public static PlayerHelper players { get; } = new PlayerHelper();

        public static MappingHelper mapping { get; } = new MappingHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

        internal static void RaiseConnected(ControllerStatusChangedEventArgs args) => ControllerConnectedEvent?.Invoke(args);
        internal static void RaisePreDisconnect(ControllerStatusChangedEventArgs args) => ControllerPreDisconnectEvent?.Invoke(args);
        internal static void RaiseDisconnected(ControllerStatusChangedEventArgs args) => ControllerDisconnectedEvent?.Invoke(args);

        public sealed class PlayerHelper
        {
            internal PlayerHelper() { }

            public int playerCount => RewiredStandIn.players.Count;

            /// <summary>The player with this name, or null.</summary>
            public Player GetPlayer(string name) => RewiredStandIn.players.Find(p => p.name == name);

            /// <summary>The player with this id, or null.</summary>
            public Player GetPlayer(int playerId) => RewiredStandIn.players.Find(p => p.id == playerId);
        }

        public sealed class MappingHelper
        {
            internal MappingHelper() { }

            /// <summary>The action with this name, or null.</summary>
            public InputAction GetAction(string name)
                => name != null && RewiredStandIn.actionsByName.TryGetValue(name, out var a) ? a : null;

            /// <summary>The action with this id, or null.</summary>
            public InputAction GetAction(int actionId)
                => RewiredStandIn.actionsById.TryGetValue(actionId, out var a) ? a : null;

            /// <summary>The map category with this id, or null.</summary>
            public InputMapCategory GetMapCategory(int mapCategoryId) => RewiredStandIn.mapCategories.Find(c => c.id == mapCategoryId);

            /// <summary>The action category with this id, or null.</summary>
            public InputCategory GetActionCategory(int actionCategoryId) => RewiredStandIn.actionCategories.Find(c => c.id == actionCategoryId);

            /// <summary>The layout with this id for a controller type, or null (each type has "Default", id 0).</summary>
            public InputLayout GetLayout(ControllerType controllerType, int layoutId)
                => layoutId == 0 ? new InputLayout("Default") : null;
        }
    }

    public enum InputActionType
    {
        Axis,
        Button,
    }

    /// <summary>An action of the input data: its id, names and type.</summary>
    public sealed class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public InputActionType type { get; internal set; }
        public string descriptiveName { get; internal set; }
        public string positiveDescriptiveName { get; internal set; }
        public string negativeDescriptiveName { get; internal set; }

        /// <summary>The map category whose maps carry this action: it reads as released while that map is disabled.</summary>
        internal string mapCategory;

        public override string ToString() => name;
    }

    public sealed class InputMapCategory
    {
        internal InputMapCategory(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int id { get; }
        public string name { get; }
    }

    public sealed class InputCategory
    {
        internal InputCategory(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int id { get; }
        public string name { get; }
    }

    public sealed class InputLayout
    {
        internal InputLayout(string name) => this.name = name;

        public string name { get; }
    }

    /// <summary>What a controller (dis)connection event passes; src reads nothing of it.</summary>
    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        internal ControllerStatusChangedEventArgs() { }
    }
}
