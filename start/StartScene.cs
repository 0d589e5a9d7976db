// The game's start scene (SaveGameManager's GameStartSpawnPoint), as its scene file would hold it: the
// remote config and analytics managers, the 16:9 camera with its brain and the area's virtual camera
// following the players, what the menus rest on (event system, Steam, glyphs, brightness), the dialogue
// UI, the pause menu with its settings menu, the scene loader (black overlay, FMOD banks, loading logo),
// the spawners of the player at the start spawn point, the demo's and the checkpoint's, the development
// shortcuts (DebugSpawnLoader over the scene's spawn points, a debug sound on X heard at the camera's
// listener), and the level: ground on
// the "Ground" layer with a step and an end wall, two one-way edges stacked above each other (jump up
// through them, drop down through them, or walk off the high one for a hard fall) and, past the left end
// of the ground, the abyss whose InfiniteFall harm kills.
using System.Collections.Generic;
using Cinemachine;
using DV.Utils;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameAssets
{
    /// <summary>The FMOD banks of each scene, which the scene loader loads before the scene.</summary>
    public static List<SceneLoader.SceneBank> SceneBanks;

    /// <summary>The banks every scene needs, loaded by each scene loader as it wakes.</summary>
    public static List<string> InitialBanks;

    public static FMODGameEvent MusicEvent, AmbientEvent;

    static void CreateStartAssets()
    {
        InitialBanks = new List<string> { "Master" };
        SceneBanks = new List<SceneLoader.SceneBank>
        {
            new SceneLoader.SceneBank { scene = new SceneReference { ScenePath = StartScene }, banks = new List<string> { "Lighthouse" } },
        };
        MusicEvent = Build.Asset<FMODGameEvent>("FMODMusicEvent");
        AmbientEvent = Build.Asset<FMODGameEvent>("FMODAmbientEvent");
    }
}

public static partial class Scenes
{
    static void BuildStart()
    {
        var services = Build.Root("Services");
        Build.Add<RemoteConfigManager>(services);
        Build.Add<AnalyticsManager>(services);

        var camera = Build.Root("Main Camera", new Vector3(0f, 1f, -10f));
        camera.tag = "MainCamera";
        var lens = Build.Add<Camera>(camera, c => c.orthographic = true);
        Build.Add<CinemachineBrain>(camera);
        Build.Add<FixedAspectRatioCamera>(camera, f => f._camera = lens);
        var cameras = Build.Asset<DV.Sets.TransformRuntimeSet>("Cameras");
        Build.Add<DV.Sets.RuntimeSetMember<Transform, DV.Sets.TransformRuntimeSet>>(camera, m => m.set = cameras);
        Build.Add<StudioListener>(camera);
        Build.Add<FollowCameraAudioListener>(camera, f => f.Follow = cameras);
        var area = Build.Root("CM Start", new Vector3(0f, 1f, -10f));
        Build.Add<CinemachineVirtualCamera>(area);
        var areaCamera = Build.Add<VirtualCameraHandler>(area, h => h.ActorSets.Add(GameAssets.Players));

        MenuServices();
        var dialogue = Build.Root("Dialogue Manager");
        Build.Add<Canvas>(dialogue);
        Build.Add<CanvasGroup>(dialogue);
        Build.Add<StandardDialogueUI>(dialogue);
        Build.Child<UIPanel>(dialogue, "Subtitle Panel");
        PauseMenuRoot();
        SceneLoaderRoot();

        Build.Add<CharacterActorSpawner>(Build.Root("Spawner"), s =>
        {
            s.spawnPoint = GameAssets.StartSpawn;
            s.actor = GameAssets.PlayerPrefab;
            // A new game is saved at its first spawn, so a death before any checkpoint respawns here.
            s.saveWhenSpawnHere = true;
            s.enableCamera = areaCamera;
            s.FMODMusicEvent = GameAssets.MusicEvent;
            s.FMODAmbientEvent = GameAssets.AmbientEvent;
            s.musicEvent.Event = FMODStandIn.Event("event:/Music/Lighthouse");
            s.ambientEvent.Event = FMODStandIn.Event("event:/Ambient/Lighthouse");
        });
        // Where the player respawns once the checkpoint on the shore has saved, and where the demo starts.
        foreach (var (name, point, x) in new[] { ("Checkpoint Spawner", GameAssets.CheckpointSpawn, -10f), ("Demo Spawner", GameAssets.DemoSpawn, -3f) })
            Build.Add<CharacterActorSpawner>(Build.Root(name, new Vector3(x, 0f)), s =>
            {
                s.spawnPoint = point;
                s.actor = GameAssets.PlayerPrefab;
                s.enableCamera = areaCamera;
                s.FMODMusicEvent = GameAssets.MusicEvent;
                s.FMODAmbientEvent = GameAssets.AmbientEvent;
                s.musicEvent.Event = FMODStandIn.Event("event:/Music/Lighthouse");
                s.ambientEvent.Event = FMODStandIn.Event("event:/Ambient/Lighthouse");
            });
        Build.Add<DebugSpawnLoader>(Build.Root("Debug Spawn Loader"), d =>
        {
            d.SceneLoadEvent = GameAssets.SceneLoad;
            d.SpawnPoints = new List<SceneSpawnPoint> { GameAssets.StartSpawn, GameAssets.CheckpointSpawn, GameAssets.DemoSpawn };
            d.DebugSounds = new List<DebugSpawnLoader.AudioKeyMap> { new DebugSpawnLoader.AudioKeyMap { Key = KeyCode.X, Sound = FMODStandIn.Event("event:/Debug/Marker") } };
        });

        int ground = LayerMask.NameToLayer("Ground");
        Solid("Ground", ground, new Vector2(-1f, -0.5f), new Vector2(26f, 1f));
        Solid("Step", ground, new Vector2(5.5f, 0.5f), new Vector2(3f, 1f));
        Solid("Wall", ground, new Vector2(12.5f, 3f), new Vector2(1f, 8f));
        OneWayEdge("OneWayEdge Low", new Vector3(-6f, 1.5f), 0.5f);
        OneWayEdge("OneWayEdge High", new Vector3(-6f, 3f), 1.5f);
        var abyss = Build.Root("Abyss", new Vector3(-34f, -8f));
        Build.Add<BoxCollider2D>(abyss, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(40f, 2f);
        });
        Build.Add<Harm2D>(abyss, h => h.harmType = Harm2D.HarmType.InfiniteFall);
    }

    /// <summary>The pause menu: its buttons (continue, settings, exit to the main menu), the settings menu and the back prompt.</summary>
    static void PauseMenuRoot()
    {
        var canvas = Build.Root("PauseMenu");
        Build.Add<Canvas>(canvas);
        var all = Build.Add<CanvasGroup>(canvas);
        var pause = Panel(canvas, "Pause");
        var resume = MenuButton(pause, "Continue", "Continue");
        var settings = MenuButton(pause, "Settings", "Settings");
        var exit = MenuButton(pause, "Exit", "Exit to menu");
        var settingsMenu = BuildSettings(canvas);
        Build.Add<PauseMenuUI>(canvas, p =>
        {
            p.AllCanvas = all;
            p.vanitasImages = new List<Image>();
            p.vanitasItems = new List<VanitasItem>();
            p.PauseCanvas = pause.GetComponent<CanvasGroup>();
            p.continueButton = resume;
            p.settingsButton = settings;
            p.exitButton = exit;
            p.pauseSnapshot = FMODStandIn.Event("snapshot:/Pause");
            p.gamePaused = GameAssets.GlobalEvents.OnPause;
            p.settingsMenu = settingsMenu;
            p.gameUnPaused = GameAssets.GlobalEvents.OnUnPause;
            p.SceneLoadEvent = GameAssets.SceneLoad;
            p.MainMenuSpawn = GameAssets.MainMenuSpawn;
            p.playersSet = GameAssets.Players;
            p.backPrompt = Prompt(canvas, "BackPrompt", "[0] Back", "UICancel");
        });
    }

    /// <summary>
    /// The scene loader each scene holds, the same in every scene: the canvas with the black overlay and
    /// the loading logo, the FMOD banks of every scene (loaded by the loader of the scene being left).
    /// </summary>
    static SceneLoader SceneLoaderRoot()
    {
        var loader = Build.Root("SceneLoader");
        Build.Add<Canvas>(loader);
        var black = Build.Child<Image>(loader, "Black", i => i.color = Color.black);
        var logo = Build.Child(loader, "LoadingLogo");
        Build.Add<LoadingLogo>(logo, l =>
        {
            l.auraImage = Build.Child<Image>(logo, "Aura");
            l.logoGroup = Build.Add<CanvasGroup>(logo);
            l.simpleAanimator = Build.Add<PowerTools.SimpleSpriteAnimator>(logo);
            l.clipOptions.Add(new AnimationClip { name = "Loading" });
            l.SceneStartedLoading = GameAssets.SceneStartedLoading;
            l.SceneDoneLoading = GameAssets.SceneDoneLoading;
            l.CheckpointGameSaved = GameAssets.CheckpointSaved;
        });
        return Build.Add<SceneLoader>(loader, s =>
        {
            s.SceneLoadEvent = GameAssets.SceneLoad;
            s.SceneStatedLoading = GameAssets.SceneStartedLoading;
            s.SceneDoneLoading = GameAssets.SceneDoneLoading;
            s.disablePlayerControl = GameAssets.DisablePlayerControl;
            s.enablePlayerControl = GameAssets.EnablePlayerControl;
            s.PlayerDead = GameAssets.PlayerDead;
            s.blackOverlay = black;
            s.preloadBanks = true;
            s.InitialBanks = GameAssets.InitialBanks;
            s.SceneBankMapping = GameAssets.SceneBanks;
        });
    }

    static void Solid(string name, int layer, Vector2 center, Vector2 size)
    {
        var go = Build.Root(name, center);
        go.layer = layer;
        Build.Add<BoxCollider2D>(go, b => b.size = size);
    }

    /// <summary>A one-way edge two units wide times its x scale, solid only for a player above it.</summary>
    static void OneWayEdge(string name, Vector3 position, float xScale)
    {
        var go = Build.Root(name, position);
        go.layer = LayerMask.NameToLayer("GroundOneWay");
        go.transform.localScale = new Vector3(xScale, 1f, 1f);
        Build.Add<EdgeCollider2D>(go);
        Build.Add<OneWayEdge>(go, e => e.Reference = GameAssets.Players);
    }
}
