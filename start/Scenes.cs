// The scenes the program can show, as builders the engine stand-in runs when a scene loads.
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        EngineStandIn.RegisterScene(GameAssets.MainMenuScene, Build.Scene(MainMenu));
        EngineStandIn.RegisterScene(GameAssets.StartScene, Build.Scene(Start));
    }

    static void MainMenu()
    {
    }

    static void Start()
    {
    }
}
