// Stand-in for the engine's legacy UnityEngine.Input (the engine is not available here): the keys a
// player holds are set by the host (EngineStandIn.SetKey).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        internal static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();

        public static bool GetKey(KeyCode key) => held.ContainsKey(key);

        public static bool GetKeyDown(KeyCode key) => held.TryGetValue(key, out int frame) && frame == Time.frameCount;
    }
}
