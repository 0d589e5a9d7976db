// Stand-in for UnityEngine.Application (the engine is not available here). persistentDataPath comes from
// the environment variable UNITY_PERSISTENT_DATA_PATH (the host and the tests set it to a folder of their own),
// the build's version from UNITY_APPLICATION_VERSION ("1.0" when unset).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
                    ?? Path.Combine(Path.GetTempPath(), "unity-standin-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version => Environment.GetEnvironmentVariable("UNITY_APPLICATION_VERSION") ?? "1.0";

        public static bool isPlaying => true;

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => EngineStandIn.QuitRequested = true;
    }
}
