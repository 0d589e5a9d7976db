// The scenes the program can show, as builders the engine stand-in runs when a scene loads.
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        EngineStandIn.RegisterScene(GameAssets.MainMenuScene, Build.Scene(BuildMainMenu));
        EngineStandIn.RegisterScene(GameAssets.StartScene, Build.Scene(BuildStart));
        EngineStandIn.RegisterScene(GameAssets.CreditsScene, Build.Scene(BuildCredits));
    }
}
