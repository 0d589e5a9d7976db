// Stand-in for the engine's legacy UnityEngine.Input (the engine is not available here): the keys the host
// holds down (InputStandIn), as a keyboard would. GetKeyDown is true in the frame after the key went down.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, C = 99, D = 100, E = 101, S = 115, V = 118, W = 119, X = 120, Z = 122,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift,
    }

    public static class Input
    {
        /// <summary>The held keys and the frame each went down in.</summary>
        internal static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();

        static Input() => EngineStandIn.ResetHooks += held.Clear;

        public static bool GetKey(KeyCode key) => held.ContainsKey(key);

        public static bool GetKeyDown(KeyCode key) => held.TryGetValue(key, out int frame) && frame == Time.frameCount;
    }

    /// <summary>The host's keyboard.</summary>
    public static class InputStandIn
    {
        /// <summary>Holds the key down from the next frame on.</summary>
        public static void Press(KeyCode key)
        {
            if (!Input.held.ContainsKey(key)) Input.held[key] = Time.frameCount;
        }

        /// <summary>Lets the key go.</summary>
        public static void Release(KeyCode key) => Input.held.Remove(key);
    }
}
