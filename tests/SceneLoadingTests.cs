/*
 * Drives the game through boots, input acts and single engine steps to check how scenes change: a
 * raised SceneLoad fading to black behind a loading logo, loading its sound bank and placing the
 * player at the scene's spawner; a respawn after a fall; where a ScenePrefabLoader puts its
 * prefabs; a loader choosing its spawn point by the vanitas held; the intro video ending or being
 * skipped; and the development keys. Helpers build objects into the live scene with Build.Scene
 * before the test acts. Waits are loops bounded by a frame count that stop early once the awaited
 * scene is active, so a slow load fails an assertion instead of hanging.
 */
using System.Collections.Generic;
using DV.Events;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class SceneLoadingTests
{
    [Fact]
    public void J4_a_scene_load_fades_out_loads_the_banks_and_opens_the_scene_with_the_player_at_its_spawn_point()
    {
        // A fresh data folder means no slot file or PlayerPrefs left by another test; 60 frames
        // let the main menu come up.
        GameHost.Boot(TestData.NewFolder());
        GameHost.Act("wait 60");
        // Taken from the menu scene before the load starts, since its overlay is the one that must
        // reach full black while the old scene is still open.
        var menuLoader = Object.FindObjectOfType<SceneLoader>();
        // As MainMenu raises it for a new game's slot.
        GameAssets.SceneLoad.Raise(null, EventScope.Global, new SceneLoad { spawnPoint = GameAssets.StartSpawn });

        // The fade and the logo are passing states, so each frame ORs them into a flag; sampling
        // only after the switch would miss both.
        bool black = false, logoShown = false;
        for (int i = 0; i < 120 && SceneManager.GetActiveScene().path != GameAssets.StartScene; i++)
        {
            black |= menuLoader.blackOverlay.color.a >= 1f;
            logoShown |= Object.FindObjectOfType<LoadingLogo>().simpleAanimator.IsPlaying;
            EngineStandIn.Step(1);
        }
        Assert.True(black, "faded to black");
        Assert.True(logoShown, "loading logo shown");
        Assert.Equal(GameAssets.StartScene, SceneManager.GetActiveScene().path);
        // The bank's sample data is already LOADED when the start scene is active, so the banks
        // load as part of the switch.
        Assert.Equal(LOADING_STATE.LOADED, FMODStandIn.GetSampleDataState("Lighthouse"));

        var player = GameAssets.Players.getOne();
        Assert.Equal(Object.FindObjectOfType<CharacterActorSpawner>().transform.position, player.Position);
        var handler = player.GetComponentInChildren<RewiredInputHandler>();
        // Input stays off while the scene fades in; 90 frames later the overlay and logo alpha are
        // both back to 0 and the handler is on again.
        Assert.False(handler.enabled);

        GameHost.Act("wait 90");
        Assert.Equal(0f, Object.FindObjectOfType<SceneLoader>().blackOverlay.color.a);
        Assert.Equal(0f, Object.FindObjectOfType<LoadingLogo>().logoGroup.alpha);
        Assert.True(handler.enabled);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J4_a_player_dead_in_the_abyss_respawns_at_the_saves_spawn_point()
    {
        var player = PlayerMovementTests.EnterStartScene();
        // 180 frames of walking left take the player off the ground; the loop then steps at most
        // 120 frames until the harmed state is entered.
        GameHost.Act("Horizontal -1 180");
        for (int i = 0; i < 120 && !(player.CharacterStateController.CurrentState is Harmed2D); i++) EngineStandIn.Step(1);
        Assert.IsType<Harmed2D>(player.CharacterStateController.CurrentState);

        GameHost.Act("wait 180");
        var respawned = GameAssets.Players.getOne();
        // The implicit bool conversion of a Unity object is false once it is destroyed, so this
        // passes only if the dead player went with the reloaded scene.
        Assert.False(player, "the dead player went with the scene");
        Assert.Same(GameAssets.StartSpawn, SaveGameManager.Instance.CurrentSave.currentSpawnPoint);
        // The save's spawn point is still the start spawn, and the new player stands at the
        // origin.
        Assert.Equal(Vector3.zero, respawned.Position);
        Assert.True(respawned.GetComponentInChildren<RewiredInputHandler>().enabled);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J4_a_scene_prefab_loader_instantiates_its_prefabs_beside_it_under_it_or_at_the_root()
    {
        GameHost.Boot(TestData.NewFolder(), "Assets/Scenes/Test.unity");
        // Only the lamp carries a BoxCollider2D, so counting colliders counts its instances; the
        // count of 3 means one per loader.
        var lamp = EngineStandIn.Prefab("Lamp");
        lamp.AddComponent<BoxCollider2D>();
        Transform room = null;
        Build.Scene(() =>
        {
            room = Build.Root("Room").transform;
            // One loader per Hierarchy value, each named after its value, so room.Find("Child")
            // below reaches the Child loader.
            foreach (var setAs in new[] { ScenePrefabLoader.Hierarchy.Sibling, ScenePrefabLoader.Hierarchy.Child, ScenePrefabLoader.Hierarchy.None })
                Build.Child<ScenePrefabLoader>(room.gameObject, setAs.ToString(), l =>
                {
                    l.SetAs = setAs;
                    l.prefabs = new List<GameObject> { lamp };
                });
        })();

        var lamps = Object.FindObjectsOfType<BoxCollider2D>();
        Assert.Equal(3, lamps.Length);
        // Sibling puts the lamp under the loader's parent, Child under the loader itself, and None
        // at the root of the active scene.
        Assert.Single(lamps, c => c.transform.parent == room);
        Assert.Single(lamps, c => c.transform.parent == room.Find("Child"));
        Assert.Single(lamps, c => c.transform.parent == null && c.gameObject.scene == SceneManager.GetActiveScene());
        TestData.AssertNoErrors();
    }

    /// <summary>The start scene with the end of a level at x 3 whose loader leads on by the vanitas held; the player walks into it.</summary>
    static void WalkToTheLevelEnd(bool allVanitas)
    {
        PlayerMovementTests.EnterStartScene();
        // Holding GameAssets.Vanitas is what makes the loader take AllVanitasScene instead of
        // SomeVanitasScene.
        if (allVanitas) SaveGameManager.Instance.CurrentSave.vanitasItems.Add(GameAssets.Vanitas);
        Build.Scene(() =>
        {
            var end = Build.Root("LevelEnd", new Vector3(3f, 1f));
            Build.Add<BoxCollider2D>(end, c => { c.isTrigger = true; c.size = new Vector2(1f, 4f); });
            var detector = Build.Add<TriggerDetector>(end, d => d.TriggerOnEnter = true);
            var loader = Build.Add<VanitasDependantSceneLoader>(end, l =>
            {
                l.AllVanitasScene = GameAssets.CreditsSpawn;
                l.SomeVanitasScene = GameAssets.CheckpointSpawn;
                l.LoadSceneEvent = GameAssets.SceneLoad;
            });
            // Wired as a persistent listener, the way a scene's serialized event would call
            // LoadScene when the player enters the box.
            EngineStandIn.AddPersistentListener(detector.OnEnter, loader, nameof(VanitasDependantSceneLoader.LoadScene));
        })();
        // 40 frames right carry the player into the box at x 3; 150 frames cover the fade and the
        // load.
        GameHost.Act("Horizontal 1 40");
        GameHost.Act("wait 150");
    }

    [Fact]
    public void J4_a_vanitas_dependant_load_picks_its_spawn_point_by_the_vanitas_the_save_holds()
    {
        WalkToTheLevelEnd(allVanitas: false);
        Assert.Equal(GameAssets.StartScene, SceneManager.GetActiveScene().path);
        // Without all vanitas the checkpoint spawn is used: the start scene again, with the player
        // at (-10, 0).
        Assert.Equal(new Vector3(-10f, 0f), GameAssets.Players.getOne().Position);
        TestData.AssertNoErrors();

        WalkToTheLevelEnd(allVanitas: true);
        Assert.Equal(GameAssets.CreditsScene, SceneManager.GetActiveScene().path);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// The intro video's objects, built into the main menu scene (whose scene loader answers the load):
    /// the video player, its images, the scene load triggers of the demo and the game, and a skip button
    /// wired to SkipVideo, selected as the trailer scene's event system would select it first.
    /// </summary>
    static TrailerControl PlayIntroVideo(double seconds)
    {
        GameHost.Boot(TestData.NewFolder());
        GameHost.Act("wait 60");
        TrailerControl trailer = null;
        Button skip = null;
        // Both triggers raise the same SceneLoad event and differ only by spawn point, so the
        // scene that opens shows which one fired.
        SceneLoadGameEventTrigger Trigger(GameObject go, SceneSpawnPoint spawn) => Build.Add<SceneLoadGameEventTrigger>(go, t =>
        {
            t.gameEvent = GameAssets.SceneLoad;
            t.payload = new SceneLoad { spawnPoint = spawn };
        });
        Build.Scene(() =>
        {
            var canvas = Build.Root("Trailer");
            Build.Add<Canvas>(canvas);
            var video = Build.Add<VideoPlayer>(canvas);
            // Fixes the video's length so its end falls at a known time: 4 s ends it, 60 s keeps
            // it running past every wait.
            MediaStandIn.SetVideoLength(video, seconds);
            trailer = Build.Add<TrailerControl>(canvas, t =>
            {
                t.videoPlayer = video;
                t.videoRawImage = Build.Child<RawImage>(canvas, "Video");
                t.blackOverlay = Build.Child<Image>(canvas, "Black");
                t.whishlistImage = Build.Child<Image>(canvas, "Wishlist");
                t.videoAudio = FMODStandIn.Event("event:/Trailer");
                t.DemoTrigger = Trigger(canvas, GameAssets.DemoSpawn);
                t.GameTrigger = Trigger(canvas, GameAssets.StartSpawn);
            });
            skip = Build.Child<Button>(canvas, "Skip");
            EngineStandIn.AddPersistentListener(skip.onClick, trailer, nameof(TrailerControl.SkipVideo));
        })();
        // Selected so that a Submit act presses the skip button.
        EventSystem.current.SetSelectedGameObject(skip.gameObject);
        return trailer;
    }

    static void WaitForTheStartScene(int frames)
    {
        for (int i = 0; i < frames && SceneManager.GetActiveScene().path != GameAssets.StartScene; i++) EngineStandIn.Step(1);
    }

    [Fact]
    public void J4_when_the_intro_video_ends_the_games_start_scene_loads()
    {
        var trailer = PlayIntroVideo(seconds: 4);
        GameHost.Act("wait 10");
        Assert.True(trailer.videoPlayer.isPlaying);
        // While playing, the raw image shows the video player's texture and the trailer sound
        // runs.
        Assert.Equal(trailer.videoPlayer.texture, trailer.videoRawImage.texture);
        Assert.True(FMODStandIn.Last("event:/Trailer").IsPlaying);

        WaitForTheStartScene(240);
        Assert.Equal(GameAssets.StartScene, SceneManager.GetActiveScene().path);
        Assert.False(FMODStandIn.Last("event:/Trailer").IsPlaying);
        // GetInt with a default of -1 returning 0 shows the skip key was written as 0, not left
        // unset.
        Assert.Equal(1, PlayerPrefs.GetInt(TrailerControl.WATCHED_VIDEO));
        Assert.Equal(0, PlayerPrefs.GetInt(TrailerControl.SKIPPED_VIDEO, -1));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J4_the_intro_video_skips_only_once_the_skip_delay_has_passed()
    {
        PlayIntroVideo(seconds: 60);
        GameHost.Act("wait 60");
        // Pressed after 60 frames the skip is refused: 120 frames later the menu scene is still
        // active.
        GameHost.Act("Submit");
        WaitForTheStartScene(120);
        Assert.Equal(GameAssets.MainMenuScene, SceneManager.GetActiveScene().path);

        GameHost.Act("Submit");
        WaitForTheStartScene(120);
        Assert.Equal(GameAssets.StartScene, SceneManager.GetActiveScene().path);
        // The accepted skip writes SKIPPED_VIDEO as 1 and never writes WATCHED_VIDEO.
        Assert.Equal(1, PlayerPrefs.GetInt(TrailerControl.SKIPPED_VIDEO));
        Assert.False(PlayerPrefs.HasKey(TrailerControl.WATCHED_VIDEO));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J40_development_keys_load_a_listed_spawn_point_give_a_vanitas_and_play_a_debug_sound()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var save = SaveGameManager.Instance;

        // Shift + 1 is spawn point 11, past the scene's three: nothing happens.
        GameHost.Act("Key LeftShift+Alpha1");
        GameHost.Act("wait 30");
        // Same spawn point and same player object after 30 frames: no load was started.
        Assert.Same(GameAssets.StartSpawn, save.CurrentSave.currentSpawnPoint);
        Assert.Same(player, GameAssets.Players.getOne());

        // V with 0 gives the first vanitas; X plays the debug sound at the camera's listener.
        GameHost.Act("Key V+Alpha0");
        Assert.True(save.HasVanitas(GameAssets.Vanitas));
        GameHost.Act("Key X");
        // The marker sound is played where the main camera is.
        Assert.Equal(Camera.main.transform.position, FMODStandIn.Last("event:/Debug/Marker").Position);

        // 1 saves the checkpoint's spawn point and loads its scene: the player comes back there.
        GameHost.Act("Key Alpha1");
        GameHost.Act("wait 150");
        Assert.Same(GameAssets.CheckpointSpawn, save.CurrentSave.currentSpawnPoint);
        // The player comes back at (-10, 0), the checkpoint spawn's place in the start scene.
        Assert.Equal(new Vector3(-10f, 0f), GameAssets.Players.getOne().Position);
        TestData.AssertNoErrors();
    }
}
