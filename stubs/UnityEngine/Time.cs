// Stand-in for UnityEngine.Time (the engine is not available here): advanced by the frame loop of
// EngineStandIn, scaled by timeScale, with the fixed step inside FixedUpdate.
namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta, unscaledDelta;
        static bool inFixedStep;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => inFixedStep ? fixedDeltaTime : unscaledDelta;

        internal static void BeginFrame(float frame)
        {
            unscaledDelta = frame;
            scaledDelta = frame * timeScale;
            unscaledTime += frame;
            // This advances by the frame's step instead of reading a real clock as Unity does, so
            // it always equals unscaledTime.
            realtimeSinceStartup += frame;
            time += scaledDelta;
        }

        internal static void EndFrame() => frameCount++;

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            inFixedStep = true;
        }

        internal static void EndFixedStep() => inFixedStep = false;

        internal static void Reset()
        {
            time = unscaledTime = realtimeSinceStartup = fixedTime = 0f;
            scaledDelta = unscaledDelta = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            inFixedStep = false;
        }
    }
}
