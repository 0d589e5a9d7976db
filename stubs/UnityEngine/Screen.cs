// Stand-in for UnityEngine.Screen, QualitySettings and Cursor (the engine is not available here): one
// display whose resolution and mode the game sets and reads back. As the engine's player does, the window
// size and mode are kept in PlayerPrefs ("Screenmanager ..." keys), so a restart opens the window as left.
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;

        public override string ToString() => $"{width} x {height} @ {refreshRateRatio.value}Hz";
    }

    public struct RefreshRate
    {
        public uint numerator, denominator;

        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct DisplayInfo
    {
        public string name;
    }

    public enum FullScreenMode { FullScreenWindow = 1, Windowed = 3 }

    public static class Screen
    {
        const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height", ModeKey = "Screenmanager Fullscreen mode";

        public static int width => PlayerPrefs.GetInt(WidthKey, 1920);

        public static int height => PlayerPrefs.GetInt(HeightKey, 1080);

        public static bool fullScreen
        {
            get => PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.FullScreenWindow) != (int)FullScreenMode.Windowed;
            set => PlayerPrefs.SetInt(ModeKey, (int)(value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed));
        }

        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } },
            new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } },
        };

        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { name = "Stand-in display" };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            PlayerPrefs.SetInt(WidthKey, width);
            PlayerPrefs.SetInt(HeightKey, height);
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }

        public static int qualityLevel { get; private set; }

        public static void SetQualityLevel(int index) => qualityLevel = index;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
