// The engine's part of a run, shared by the start program and the tests: a fresh data folder, the
// game's assets and scenes, then the boot with the game's [RuntimeInitializeOnLoadMethod] entries.
using System;
using System.IO;
using UnityEngine;

public static class GameHost
{
    /// <summary>Starts the game on the main menu, keeping saves and settings under dataPath.</summary>
    public static void Boot(string dataPath, string firstScene = GameAssets.MainMenuScene)
    {
        EngineStandIn.Reset();
        Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.GetFullPath(dataPath));
        GameAssets.Create();
        Scenes.Register();
        EngineStandIn.Boot(typeof(SaveGameManager).Assembly, firstScene);
    }
}
