// Stand-in for the engine's legacy UnityEngine.Input (the engine is not available here). The host has no
// keyboard of its own (the player's input comes through the Rewired stand-in), so no key is ever held.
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
        public static bool GetKey(KeyCode key) => false;

        public static bool GetKeyDown(KeyCode key) => false;
    }
}
