using System.IO;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

public class CheckpointTests
{
    /// <summary>
    /// The checkpoint on the shore, as its prefab would hold it (a trigger the player walks into, the
    /// saved icon's event, the music of its spawn), placed at the scene's spawner of its spawn point.
    /// </summary>
    internal static Checkpoint PlaceCheckpoint()
    {
        var spawner = Object.FindObjectsOfType<CharacterActorSpawner>().Single(s => s.spawnPoint == GameAssets.CheckpointSpawn);
        Checkpoint checkpoint = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Checkpoint", spawner.transform.position + new Vector3(0f, 1f));
            Build.Add<BoxCollider2D>(go, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(1f, 2f);
            });
            checkpoint = Build.Add<Checkpoint>(go, c =>
            {
                c.spawner = spawner;
                c.spawnPoint = GameAssets.CheckpointSpawn;
                c.CheckpointGameSaved = GameAssets.CheckpointSaved;
                c.interactFMOD = FMODStandIn.Event("event:/Checkpoint");
                c.musicEvent.Event = FMODStandIn.Event("event:/Music/Lighthouse");
                c.ambientEvent.Event = FMODStandIn.Event("event:/Ambient/Lighthouse");
            });
        })();
        return checkpoint;
    }

    /// <summary>
    /// The stored JSON of a slot once it holds the id: the file is written by a task that the save's
    /// coroutine waits for, so frames run (and time passes) until then.
    /// </summary>
    internal static string SlotFile(int slot, string id)
    {
        string json = "";
        for (int i = 0; i < 500 && !(json.Contains(id) && json.EndsWith("}")); i++)
        {
            System.Threading.Thread.Sleep(1);
            EngineStandIn.Step(1);
            try
            {
                json = File.ReadAllText(Directory.GetFiles(Application.persistentDataPath, $"*save_slot_{slot}_v{SaveGame.version}.json").Single());
            }
            catch (IOException)
            {
            }
        }
        return json;
    }

    [Fact]
    public void J5_walking_into_a_checkpoint_saves_its_spawn_point_and_after_dying_the_player_respawns_there()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var checkpoint = PlaceCheckpoint();
        var logo = Object.FindObjectOfType<LoadingLogo>();

        GameHost.Act("Horizontal -1 100");
        Assert.Same(GameAssets.CheckpointSpawn, SaveGameManager.Instance.CurrentSave.currentSpawnPoint);
        Assert.False(checkpoint.interactableNow);
        Assert.True(logo.logoGroup.alpha > 0f, "saved icon shown");
        Assert.Contains("\"currentSpawnPoint\":\"spawn.checkpoint\"", SlotFile(0, "spawn.checkpoint"));

        GameHost.Act("Horizontal -1 120");
        for (int i = 0; i < 120 && !(player.CharacterStateController.CurrentState is Harmed2D); i++) EngineStandIn.Step(1);
        Assert.IsType<Harmed2D>(player.CharacterStateController.CurrentState);
        GameHost.Act("wait 180");

        var respawned = GameAssets.Players.getOne();
        Assert.False(player, "the dead player went with the scene");
        Assert.Same(GameAssets.CheckpointSpawn, SaveGameManager.Instance.CurrentSave.currentSpawnPoint);
        Assert.Equal(new Vector3(-10f, 0f), respawned.Position);
        Assert.True(respawned.GetComponentInChildren<RewiredInputHandler>().enabled);
        TestData.AssertNoErrors();
    }
}
