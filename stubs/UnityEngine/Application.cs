// Stand-in for UnityEngine.Application (the engine is not available here). persistentDataPath comes from
// the environment variable UNITY_PERSISTENT_DATA_PATH (the host and the tests set it to a folder of their own).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, OSXPlayer = 1, LinuxPlayer = 13, Switch = 32, PS4 = 25, PS5 = 44, XboxOne = 27, GameCoreXboxSeries = 36 }

    public enum SystemLanguage { English = 10, Spanish = 34, French = 14, German = 15, Italian = 21, Portuguese = 28, Japanese = 22, Chinese = 6, Unknown = 43 }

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

        public static string version => "1.0";

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static void Quit() => EngineStandIn.QuitRequested = true;

        public static void Quit(int exitCode) => Quit();
    }
}
