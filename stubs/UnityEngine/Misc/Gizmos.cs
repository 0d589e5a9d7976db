// Stand-in for UnityEngine.Gizmos and GL (the engine is not available here): editor drawing and
// immediate-mode clears; nothing is drawn.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
        }
    }
}
