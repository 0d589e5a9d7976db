using System.IO;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PowerTools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveTests
{
    /// <summary>The highlight each pickup prefab holds, played when the item is taken.</summary>
    static InteractionHighlight Highlight(GameObject item) => Build.Child<InteractionHighlight>(item, "Highlight", h =>
    {
        h.sprite = Build.Add<SpriteRenderer>(h.gameObject);
        h.simpleSpriteAnimator = Build.Add<SimpleSpriteAnimator>(h.gameObject);
        h.interactedClip = new AnimationClip { name = "Interacted" };
    });

    /// <summary>The floating sprite of a pickup, bobbing up and down.</summary>
    static DOTweenAnimation Bobbing(GameObject sprite) => Build.Add<DOTweenAnimation>(sprite, t =>
    {
        t.animationType = DOTweenAnimation.AnimationType.LocalMove;
        t.endValueV3 = new Vector3(0f, 0.2f);
        t.loops = -1;
        t.loopType = LoopType.Yoyo;
        t.autoPlay = false;
    });

    /// <summary>The start scene's page, as the Collectable prefab holds it: a trigger the player walks into.</summary>
    static void PlacePage(Vector3 position)
    {
        var go = Build.Root("Page", position);
        Build.Add<BoxCollider2D>(go, b => b.isTrigger = true);
        var sprite = Build.Child(go, "Sprite");
        Build.Add<Collectable>(go, c =>
        {
            c.item = GameAssets.Page;
            c.itemRenderer = Build.Add<SpriteRenderer>(sprite);
            c.tween = Bobbing(sprite);
            c.highLight = Highlight(go);
            c.CheckpointGameSaved = GameAssets.CheckpointSaved;
            c.takeSound = FMODStandIn.Event("event:/Items/Page");
        });
    }

    /// <summary>The key, as the ItemInteractable prefab holds it: a trigger where the player presses interact.</summary>
    static void PlaceKey(Vector3 position)
    {
        var go = Build.Root("Key", position);
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(2f, 2f);
        });
        var sprite = Build.Child(go, "Sprite");
        Build.Add<ItemInteractable>(go, i =>
        {
            i.item = GameAssets.Key;
            i.InteractAnimation = new PlayAnimation2D.AnimationRequest { Name = "PickUp", ExitOnFinished = true };
            i.itemRenderer = Build.Add<SpriteRenderer>(sprite);
            i.itemTween = Bobbing(sprite);
            i.highLight = Highlight(go);
            i.interactFMOD = FMODStandIn.Event("event:/Items/Take");
        });
    }

    [Fact]
    public void J3_items_picked_up_and_saved_at_a_checkpoint_are_read_back_from_the_slot_file_after_a_restart()
    {
        PlayerMovementTests.EnterStartScene();
        string data = Application.persistentDataPath;
        Build.Scene(() =>
        {
            PlacePage(new Vector3(1.5f, 0.8f));
            PlaceKey(new Vector3(-4f, 1f));
        })();
        CheckpointTests.PlaceCheckpoint();
        var save = SaveGameManager.Instance.CurrentSave;

        GameHost.Act("Horizontal 1 20");
        Assert.Equal(new[] { GameAssets.Page }, save.collectedItems);
        GameHost.Act("Horizontal -1 60");
        // The item is taken once the player's pickup animation has played a while.
        GameHost.Act("Interact");
        GameHost.Act("wait 40");
        Assert.Equal(new[] { GameAssets.Key }, save.worldItems);
        // As the vanitas conversation of the scene gives it once its page is found.
        Assert.True(Lua.Run("return IsVanitasReady()").AsBool);
        Lua.Run("GiveVanitas()");
        GameHost.Act("Horizontal -1 75");
        Assert.Same(GameAssets.CheckpointSpawn, save.currentSpawnPoint);
        Assert.Equal($"{{\"playerID\":\"{save.playerID}\",\"currentSpawnPoint\":\"spawn.checkpoint\",\"collectedItems\":[\"page.start\"],"
            + "\"worldItems\":[\"item.key\"],\"vanitasItems\":[\"vanitas.start\"],\"deliveredPages\":[],\"childOf\":-1}", CheckpointTests.SlotFile(0, "spawn.checkpoint"));

        GameHost.Boot(data);
        GameHost.Act("wait 40");
        save = SaveGameManager.Instance.getSlot(0);
        Assert.Same(GameAssets.CheckpointSpawn, save.currentSpawnPoint);
        Assert.Equal(new[] { GameAssets.Page }, save.collectedItems);
        Assert.Equal(new[] { GameAssets.Key }, save.worldItems);
        Assert.Equal(new[] { GameAssets.Vanitas }, save.vanitasItems);

        // Start, then the first slot: the game goes on at the checkpoint.
        GameHost.Act("Submit");
        GameHost.Act("Submit");
        GameHost.Act("wait 150");
        Assert.Equal(GameAssets.StartScene, SceneManager.GetActiveScene().path);
        Assert.Equal(new Vector3(-10f, 0f), GameAssets.Players.getOne().Position);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J3_a_page_saved_twice_does_not_stand_in_for_a_missing_one_of_the_vanitas()
    {
        PlayerMovementTests.EnterStartScene();
        // The scene's vanitas with a second page; the save holds the first page twice.
        var second = Build.Asset<CollectableItem>("page.second", p => p.Id = "page.second");
        GameAssets.Vanitas.dependantItems.Add(second);
        var save = SaveGameManager.Instance.CurrentSave;
        save.collectedItems.AddRange(new[] { GameAssets.Page, GameAssets.Page });
        Assert.False(Lua.Run("return IsVanitasReady()").AsBool);

        save.collectedItems.Add(second);
        Assert.True(Lua.Run("return IsVanitasReady()").AsBool);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J3_a_missing_or_empty_slot_file_gives_the_default_save()
    {
        GameHost.Boot(TestData.NewFolder());
        // A new game on the first slot, saved at its first spawn; then its file is emptied.
        foreach (var act in new[] { "wait 40", "Submit", "Submit", "wait 150" }) GameHost.Act(act);
        CheckpointTests.SlotFile(0, "spawn.start");
        File.WriteAllText(Directory.GetFiles(Application.persistentDataPath, "*save_slot_0_*").Single(), "");

        GameHost.Boot(Application.persistentDataPath);
        GameHost.Act("wait 40");
        Assert.Equal(GameAssets.MainMenuScene, SceneManager.GetActiveScene().path);
        foreach (int slot in new[] { 0, 1 })
        {
            var save = SaveGameManager.Instance.getSlot(slot);
            Assert.NotSame(SaveGameManager.Instance.defaultSaveGame, save);
            Assert.False(save.isValid());
            Assert.Empty(save.collectedItems.Concat<IDScriptableObject>(save.worldItems).Concat(save.vanitasItems));
            Assert.Equal("Slot " + (slot + 1) + " | New game", GameObject.Find("Slot" + (slot + 1)).GetComponentInChildren<TMP_Text>().text);
        }
        TestData.AssertNoErrors();
    }
}
