// The game's assets, as the engine's asset database would hand them over: the singletons' assets
// (found through Resources), the event assets the scenes share, spawn points and items. Made anew at
// each boot. Their values are plain placeholders where the real ones lie in data this repository lacks.
using DV.Events;
using DV.Sets;
using DV.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public static partial class GameAssets
{
    /// <summary>
    /// Each spawn point stores one of these paths in its SceneReference; the start and demo spawn
    /// points both point at StartScene, and the credits spawn at CreditsScene.
    /// </summary>
    public const string MainMenuScene = "Assets/Scenes/MainMenu.unity";
    public const string StartScene = "Assets/Scenes/Start.unity";
    public const string CreditsScene = "Assets/Scenes/Credits.unity";

    // Events shared by the scenes.
    public static SceneLoadGameEvent SceneLoad;
    public static PlayerDeadGameEvent PlayerDead;
    public static TimerChangeGameEvent TimerChange;
    public static VoidGameEvent SceneStartedLoading, SceneDoneLoading, DisablePlayerControl, EnablePlayerControl, CheckpointSaved;

    // Spawn points and sets.
    public static SceneSpawnPoint StartSpawn, DemoSpawn, CreditsSpawn;
    public static CharacterActorRuntimeSet Players;
    public static NormalMovementParameters MovementParameters;

    // The singletons.
    public static SaveGameManager SaveGameManager;
    public static GlobalEvents GlobalEvents;

    /// <summary>
    /// A partial method that no part of the class gives a body is dropped together with its calls,
    /// so Create runs only the builders some part defines.
    /// </summary>
    static partial void CreateMenuAssets();
    static partial void CreatePlayerAssets();
    static partial void CreateResourceAssets();
    static partial void CreateItemAssets();
    static partial void CreateEnemyAssets();

    /// <summary>
    /// The key is looked up in the "UI" table; Spawn and Create add English entries to that same
    /// table so these strings resolve.
    /// </summary>
    public static LocalizedString Text(string key) => new LocalizedString("UI", key);

    /// <summary>
    /// The id serves as the asset name, the point's Id and its localization key; for example,
    /// "spawn.credits" also gives a name asset "spawn.credits.name" and an English entry "Credits"
    /// under the key "spawn.credits".
    /// </summary>
    static SceneSpawnPoint Spawn(string id, string scene, string title) => Build.Asset<SceneSpawnPoint>(id, s =>
    {
        s.Id = id;
        s.progressCount = 0;
        s.scene = new SceneReference { ScenePath = scene };
        s.PointName = Build.Asset<LocalizedStringObject>(id + ".name", n => n.text = Text(id));
        LocalizationStandIn.AddEntry("UI", id, "en", title);
    });

    /// <summary>Makes every asset and registers the singletons' ones where BuildInstance looks for them.</summary>
    public static void Create()
    {
        // The menus' "slot" and "newfile" texts, registered in English like the spawn point
        // titles.
        foreach (var (key, text) in new[] { ("slot", "Slot"), ("newfile", "New game") })
            LocalizationStandIn.AddEntry("UI", key, "en", text);
        // The sorting layer the scenes use besides Default: the characters' sprites are drawn on it.
        MediaStandIn.AddSortingLayer("Characters");

        SceneLoad = Build.Asset<SceneLoadGameEvent>("SceneLoadEvent");
        PlayerDead = Build.Asset<PlayerDeadGameEvent>("PlayerDead");
        TimerChange = Build.Asset<TimerChangeGameEvent>("TimerChange");
        SceneStartedLoading = Build.Asset<VoidGameEvent>("SceneStartedLoading");
        SceneDoneLoading = Build.Asset<VoidGameEvent>("SceneDoneLoading");
        DisablePlayerControl = Build.Asset<VoidGameEvent>("DisablePlayerControl");
        EnablePlayerControl = Build.Asset<VoidGameEvent>("EnablePlayerControl");
        CheckpointSaved = Build.Asset<VoidGameEvent>("CheckpointSaved");

        // The start and demo points share a scene and a title but have different ids, so each gets
        // its own asset, name asset and localization entry.
        StartSpawn = Spawn("spawn.start", StartScene, "Old Lighthouse");
        DemoSpawn = Spawn("spawn.demo", StartScene, "Old Lighthouse");
        CreditsSpawn = Spawn("spawn.credits", CreditsScene, "Credits");
        // Players must exist before CreateEnemyAssets runs, because the flyer builders copy this
        // reference into their fields when they run.
        Players = Build.Asset<CharacterActorRuntimeSet>("Players");
        MovementParameters = Build.Asset<NormalMovementParameters>("PlayerMovement");

        // The spawn points are made before this, because the fields set here read them; they are
        // also listed again in References.
        SaveGameManager = Build.Asset<SaveGameManager>("SaveGameManager", m =>
        {
            m.defaultSaveGame = Build.Asset<SaveGame>("DefaultSave");
            m.testSaveGame = Build.Asset<SaveGame>("TestSave");
            m.GameStartSpawnPoint = StartSpawn;
            m.DemoSpawnPoint = DemoSpawn;
            m.UsedWorldItemEvent = Build.Asset<ScriptableObjectGameEvent>("UsedWorldItem");
            m.AddedWorldItemEvent = Build.Asset<ScriptableObjectGameEvent>("AddedWorldItem");
            m.AddedCollectableItemEvent = Build.Asset<ScriptableObjectGameEvent>("AddedCollectableItem");
            m.AddedVanitasItemEvent = Build.Asset<ScriptableObjectGameEvent>("AddedVanitasItem");
            m.PagesDeliveredEvent = Build.Asset<VoidGameEvent>("PagesDelivered");
            m.OpenChestItemEvent = Build.Asset<VoidGameEvent>("OpenChest");
            m.KillForVanitasEvent = Build.Asset<VoidGameEvent>("KillForVanitas");
            m.DialogueAnimation = Build.Asset<StringGameEvent>("DialogueAnimation");
            m.References = new List<IDScriptableObject> { StartSpawn, DemoSpawn, CreditsSpawn };
        });
        GlobalEvents = Build.Asset<GlobalEvents>("GlobalEvents", g =>
        {
            g.OnPause = Build.Asset<VoidGameEvent>("OnPause");
            g.OnUnPause = Build.Asset<VoidGameEvent>("OnUnPause");
        });
        // These run after the shared events, spawn points and sets exist, because their builders
        // read those fields while they run and would otherwise copy nulls.
        CreateMenuAssets();
        CreatePlayerAssets();
        CreateResourceAssets();
        CreateItemAssets();
        CreateEnemyAssets();
        // Registered last, once both singleton assets have all their fields filled.
        EngineStandIn.AddResource("SaveGameManager", SaveGameManager);
        EngineStandIn.AddResource("GlobalEvents", GlobalEvents);
    }
}
