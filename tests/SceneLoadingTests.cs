using DV.Events;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneLoadingTests
{
    [Fact]
    public void J4_a_scene_load_fades_out_loads_the_banks_and_opens_the_scene_with_the_player_at_its_spawn_point()
    {
        GameHost.Boot(TestData.NewFolder());
        GameHost.Act("wait 60");
        var menuLoader = Object.FindObjectOfType<SceneLoader>();
        // As MainMenu raises it for a new game's slot.
        GameAssets.SceneLoad.Raise(null, EventScope.Global, new SceneLoad { spawnPoint = GameAssets.StartSpawn });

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
        Assert.Equal(LOADING_STATE.LOADED, FMODStandIn.GetSampleDataState("Lighthouse"));

        var player = GameAssets.Players.getOne();
        Assert.Equal(Object.FindObjectOfType<CharacterActorSpawner>().transform.position, player.Position);
        var handler = player.GetComponent<RewiredInputHandler>();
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
        GameHost.Act("Horizontal -1 180");
        for (int i = 0; i < 120 && !(player.CharacterStateController.CurrentState is Harmed2D); i++) EngineStandIn.Step(1);
        Assert.IsType<Harmed2D>(player.CharacterStateController.CurrentState);

        GameHost.Act("wait 180");
        var respawned = GameAssets.Players.getOne();
        Assert.False(player, "the dead player went with the scene");
        Assert.Same(GameAssets.StartSpawn, SaveGameManager.Instance.CurrentSave.currentSpawnPoint);
        Assert.Equal(Vector3.zero, respawned.Position);
        Assert.True(respawned.GetComponent<RewiredInputHandler>().enabled);
        TestData.AssertNoErrors();
    }
}
