using System.Collections.Generic;
using DG.Tweening;
using Lightbug.CharacterControllerPro.Core;
using PixelCrushers.DialogueSystem;
using PowerTools;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InteractableTests
{
    /// <summary>The trigger area an interactable is used from, two units high, standing on the ground.</summary>
    static void Area(GameObject go, float width)
        => Build.Add<BoxCollider2D>(go, b =>
        {
            // The trigger lets the player walk through the area while still being detected inside
            // it.
            b.isTrigger = true;
            b.size = new Vector2(width, 2f);
            // Raising the centre by half the height makes the box span y 0 to 2 above the root, so
            // it stands on the ground rather than half sunk into it.
            b.offset = new Vector2(0f, 1f);
        });

    /// <summary>An idle tween of an item's sprite, built paused (the item plays it).</summary>
    static DOTweenAnimation Bob(SpriteRenderer sprite)
        => Build.Add<DOTweenAnimation>(sprite.gameObject, t =>
        {
            t.target = sprite.transform;
            t.animationType = DOTweenAnimation.AnimationType.LocalMove;
            t.endValueV3 = new Vector3(0f, 0.2f);
            // With DOTween a loop count of -1 repeats forever, and Yoyo moves the sprite up 0.2
            // and back on each pair of loops.
            t.loops = -1;
            t.loopType = LoopType.Yoyo;
            t.autoPlay = false;
        });

    /// <summary>A lever whose pull (OnInteract) opens a door that closes the way at x 3, through its proxy.</summary>
    static (SwitchInteractable, Door) LeverAndDoor()
    {
        var door = Build.Root("Door", new Vector3(3f, 0f));
        var body = Build.Child(door, "Body");
        // On the Ground layer the body blocks the character, which is why the first walk right
        // stops short of x 3.
        body.layer = LayerMask.NameToLayer("Ground");
        Build.Add<BoxCollider2D>(body, b =>
        {
            b.size = new Vector2(0.5f, 4f);
            // A 0.5 by 4 box offset by 2 fills x 2.75 to 3.25 and y 0 to 4 around the door at x 3.
            b.offset = new Vector2(0f, 2f);
        });
        // The kinematic body is moved only by the door, not by gravity or collisions; the test
        // expects it lifted to y 4 when open.
        var doorComponent = Build.Add<Door>(door, d => d.doorBody = Build.Add<Rigidbody2D>(body, r => r.bodyType = RigidbodyType2D.Kinematic));
        // The proxy lists the door, so one call to its Open reaches every door it holds.
        var proxy = Build.Add<DoorProxy>(door, p => p.doors.Add(doorComponent));

        var lever = Build.Root("Lever", new Vector3(1.5f, 0f));
        // The 1.5-wide area spans x 0.75 to 2.25, in front of the closed door.
        Area(lever, 1.5f);
        var anchor = Build.Child(lever, "Anchor", new Vector3(0f, 0.5f));
        var switchComponent = Build.Add<SwitchInteractable>(lever, s =>
        {
            s.InteractAnimation = new PlayAnimation2D.AnimationRequest { Name = "Interact", ExitOnFinished = true };
            s.leverAnchorTransform = anchor.transform;
            s.delayToFollowTransform = 0.2f;
        });
        // Added as a persistent listener, like an inspector-wired event, so pulling the lever
        // calls DoorProxy.Open with no code in the test.
        EngineStandIn.AddPersistentListener(switchComponent.OnInteract, proxy, nameof(DoorProxy.Open));
        return (switchComponent, doorComponent);
    }

    /// <summary>The key lying at x, picked up with the interact button.</summary>
    static ItemInteractable KeyPickup(float x)
    {
        var go = Build.Root("Key", new Vector3(x, 0f));
        Area(go, 1f);
        var sprite = Build.Child<SpriteRenderer>(go, "Sprite");
        return Build.Add<ItemInteractable>(go, i =>
        {
            i.item = GameAssets.Key;
            i.itemRenderer = sprite;
            i.itemTween = Bob(sprite);
            i.InteractAnimation = new PlayAnimation2D.AnimationRequest { Name = "PickUp", ExitOnFinished = true };
            // The "Taken" sprite starts disabled; a test expects it enabled once the key counts as
            // taken.
            i.enableOnFinished.Add(Build.Child<SpriteRenderer>(go, "Taken", r => r.enabled = false));
        });
    }

    /// <summary>
    /// A chest locked by the key, holding the start scene's page: its prompt (with the key's icon when
    /// carried), the lid that animates open, the content that rises, and the no-key conversation whose
    /// end is wired back to its dialogue trigger.
    /// </summary>
    static ChestInteractable Chest(float x, bool described = false)
    {
        var go = Build.Root("Chest", new Vector3(x, 0f));
        Area(go, 1.5f);
        var prompt = Build.Child(go, "ItemPrompt");
        var icon = Build.Child(prompt, "Icon");
        // Builds one conversation child: the Dialogue System trigger names "Chest/" plus the
        // child's name, and its end event calls back DialogueTrigger.DialogueEnded, which the
        // no-key test relies on to give control back.
        DialogueTrigger Talk(string name)
        {
            var child = Build.Child(go, name);
            var conversation = Build.Add<DialogueSystemTrigger>(child, t => t.conversation = "Chest/" + name);
            var dialogue = Build.Add<DialogueTrigger>(child, t =>
            {
                t.trigger = conversation;
                t.players = GameAssets.Players;
            });
            Build.Add<DialogueSystemEvents>(child, e => EngineStandIn.AddPersistentListener(e.conversationEvents.onConversationEnd, dialogue, nameof(DialogueTrigger.DialogueEnded)));
            return dialogue;
        }
        var content = Build.Child<SpriteRenderer>(go, "Content");
        return Build.Add<ChestInteractable>(go, c =>
        {
            c.isVanitas = false;
            c.keyItem = GameAssets.Key;
            c.pageItem = GameAssets.Page;
            // The same ActionPrompt serves as both the chest's prompt and its item prompt.
            c.prompt = c.ItemPrompt = Build.Add<ActionPrompt>(prompt, p =>
            {
                p.keepSize = false;
                p.Actions = new List<string> { "interact" };
                p.canvasGroup = Build.Add<CanvasGroup>(prompt);
                p.text = Build.Child<TextMeshProUGUI>(prompt, "Text");
                // The icon image sits under the "Icon" child, whose active state the main test
                // reads to see that the carried key is shown.
                p.ActionIcon = Build.Child<Image>(icon, "Image");
            });
            c.dialogueTriggerNoKey = Talk("NoKey");
            // The description conversation exists only when asked for, so plain chests have none.
            if (described) c.dialogueTriggerDescription = Talk("Description");
            c.topLidOpen = Build.Child(go, "LidOpen");
            // The closed lid's default clip is named "LidOpening"; the main test checks that this
            // clip plays after the chest opens.
            c.topLidClosed = Build.Child<SimpleSpriteAnimator>(go, "LidClosed", a => a.defaultAnim = new AnimationClip { name = "LidOpening" });
            c.chestContent = content;
            c.itemTween = Bob(content);
            c.enterAnimationLeft = new PlayAnimation2D.AnimationRequest { Name = "ChestOpenLeft" };
            c.enterAnimationRight = new PlayAnimation2D.AnimationRequest { Name = "ChestOpenRight" };
            c.exitAnimation = new PlayAnimation2D.AnimationRequest { Name = "ChestExit", ExitOnFinished = true };
        });
    }

    /// <summary>The HUD: the world items' slots (a template slot with its fading group and icon) and the scene's pages.</summary>
    static (WorldItemUI, CollectableItemUI) Hud()
    {
        var save = GameAssets.SaveGameManager;
        var hud = Build.Root("HUD");
        Build.Add<Canvas>(hud);
        var items = Build.Child(hud, "Items");
        var slot = Build.Child(items, "Slot");
        // The slot starts fully transparent; after a pickup the test expects it at alpha 1.
        Build.Add<CanvasGroup>(slot, g => g.alpha = 0f);
        Build.Child<Image>(slot, "Icon");
        var worldItems = Build.Add<WorldItemUI>(hud, w =>
        {
            // The template slot itself is shown and filled, so the tests read the key's icon
            // straight from it.
            w.itemTemplate = slot;
            w.horizontalLayout = Build.Add<HorizontalLayoutGroup>(items);
            w.worldItemAdded = save.AddedWorldItemEvent;
            w.worldItemUsed = save.UsedWorldItemEvent;
        });
        var pages = Build.Child(hud, "Pages");
        Build.Add<Canvas>(pages);
        var pagesUI = Build.Add<CollectableItemUI>(pages, p =>
        {
            p.rootObject = pages;
            p.collectableItemAdded = save.AddedCollectableItemEvent;
            p.collectablesDelivered = save.PagesDeliveredEvent;
            p.groupCanvas = Build.Add<CanvasGroup>(pages);
            // A single page image, disabled until the page is collected.
            p.PageImages = new List<Image> { Build.Child<Image>(pages, "Page", i => i.enabled = false) };
        });
        return (worldItems, pagesUI);
    }

    /// <summary>Holds left or right until the player passes x.</summary>
    internal static void WalkTo(CharacterActor player, float x)
    {
        // Mathf.Sign gives 1 for zero, so a player already at x gives a product of zero and the
        // loop never steps.
        float direction = Mathf.Sign(x - player.Position.x);
        RewiredStandIn.SetAxis("move_h", direction);
        // Moving while the signed gap is positive: from x 3.5 to -1.6 the direction is -1 and the
        // gap starts at 5.1, ending once the player passes -1.6 or after 300 frames.
        for (int i = 0; i < 300 && (x - player.Position.x) * direction > 0f; i++) EngineStandIn.Step(1);
        RewiredStandIn.SetAxis("move_h", 0f);
        // Releasing the axis and waiting lets the player come to rest before the next step.
        GameHost.Act("wait 10");
    }

    /// <summary>
    /// The first child of the template is the "Icon" image built in Hud.
    /// </summary>
    static Image Slot(WorldItemUI hud) => hud.itemTemplate.transform.GetChild(0).GetComponent<Image>();

    [Fact]
    public void J29_an_animation_asked_for_while_another_plays_leaves_each_its_own_exit_callback()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var state = player.CharacterStateController.GetComponent<PlayAnimation2D>();
        var interact = new PlayAnimation2D.AnimationRequest { Name = "Interact", ExitOnFinished = true };
        int first = 0, second = 0;

        state.PlayAnimation(interact, () => first++);
        GameHost.Act("wait 5");
        state.PlayAnimation(interact, () => second++);
        GameHost.Act("wait 5");
        // The second request called the first callback right away and left its own pending, while
        // the player stays in the animation state.
        Assert.Equal((1, 0), (first, second));
        Assert.IsType<PlayAnimation2D>(player.CharacterStateController.CurrentState);
        GameHost.Act("wait 120");
        // Only when the animation ends does the second callback run and the player return to
        // normal movement.
        Assert.Equal((1, 1), (first, second));
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
    }

    [Fact]
    public void J29_the_lever_opens_the_door_to_the_key_and_the_key_opens_the_chest_items_landing_in_the_save_and_the_hud()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var save = SaveGameManager.Instance.CurrentSave;
        SwitchInteractable lever = null;
        Door door = null;
        ItemInteractable key = null;
        ChestInteractable chest = null;
        WorldItemUI items = null;
        CollectableItemUI pages = null;
        Build.Scene(() =>
        {
            (lever, door) = LeverAndDoor();
            key = KeyPickup(3.6f);
            chest = Chest(-2f);
            (items, pages) = Hud();
        })();

        GameHost.Act("Horizontal 1 60");
        // The door body's face at x 2.75 keeps the player's centre below 2.4.
        Assert.True(player.Position.x < 2.4f, $"the closed door stops the player at x {player.Position.x}");
        GameHost.Act("Interact");
        Assert.IsType<PlayAnimation2D>(player.CharacterStateController.CurrentState);
        GameHost.Act("wait 160");
        Assert.Equal(Door.State.Open, door.currentState);
        // The body rises by its full height of 4, clearing the opening.
        Assert.Equal(4f, door.doorBody.transform.position.y, 3);
        // The lever is used only once.
        Assert.False(lever.interactableNow);
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);

        GameHost.Act("Horizontal 1 40");
        Assert.True(player.Position.x > 3.3f, $"through the open door to x {player.Position.x}");
        GameHost.Act("Interact");
        GameHost.Act("wait 60");
        Assert.Equal(new[] { GameAssets.Key }, save.worldItems);
        // Picking up clears the world sprite, while the HUD slot takes the key's world sprite and
        // fades in.
        Assert.Null(key.itemRenderer.sprite);
        Assert.True(items.itemTemplate.activeSelf);
        Assert.Same(GameAssets.Key.worldSprite, Slot(items).sprite);
        Assert.Equal(1f, items.itemTemplate.GetComponent<CanvasGroup>().alpha, 3);
        // No page is collected yet, so the page image stays off.
        Assert.False(pages.PageImages[0].enabled);

        // The chest at x -2 has an area from -2.75 to -1.25, and -1.6 falls inside it.
        WalkTo(player, -1.6f);
        Assert.True(chest.ItemPrompt.ActionIcon.transform.parent.gameObject.activeSelf, "the prompt shows the carried key");
        GameHost.Act("Interact");
        GameHost.Act("wait 240");
        Assert.True(chest.topLidClosed.IsPlaying);
        Assert.Equal("LidOpening", chest.topLidClosed.Clip.name);
        // Opening uses up the key and collects the chest's page, so the HUD drops the slot and
        // shows the page.
        Assert.Empty(save.worldItems);
        Assert.Equal(new[] { GameAssets.Page }, save.collectedItems);
        Assert.False(items.itemTemplate.activeSelf, "the used key leaves the HUD");
        Assert.True(pages.PageImages[0].enabled, "the page shows in the HUD");
        Assert.False(chest.interactableNow);
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J29_a_door_closed_while_it_waits_to_open_stays_closed()
    {
        PlayerMovementTests.EnterStartScene();
        Door door = null;
        Build.Scene(() => door = LeverAndDoor().Item2)();
        // The delay is set after the scene is built, so only this test's door waits before
        // opening.
        door.openDelay = 0.5f;

        door.Open();
        GameHost.Act("wait 10");
        // Close comes after 10 frames, while the open is still pending; the door is expected to
        // stay shut with its body at y 0.
        door.Close();
        GameHost.Act("wait 60");
        Assert.Equal(Door.State.Closed, door.currentState);
        Assert.Equal(0f, door.doorBody.transform.position.y, 3);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J29_a_chest_opened_and_described_stays_shut_for_a_second_key()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var save = SaveGameManager.Instance.CurrentSave;
        SaveGameManager.Instance.addWorldItem(GameAssets.Key);
        // Two keys, so a second use of the chest would still find a key.
        SaveGameManager.Instance.addWorldItem(GameAssets.Key);
        ChestInteractable chest = null;
        Build.Scene(() => chest = Chest(1.5f, described: true))();

        GameHost.Act("Horizontal 1 15");
        GameHost.Act("Interact");
        GameHost.Act("wait 200");
        // With a description trigger the opened chest starts the description conversation.
        Assert.Equal("Chest/Description", DialogueManager.lastConversationStarted);
        DialogueManager.StopConversation();
        GameHost.Act("wait 60");
        Assert.Equal(new[] { GameAssets.Page }, save.collectedItems);
        Assert.False(chest.interactableNow);

        GameHost.Act("Interact");
        GameHost.Act("wait 240");
        // The second interaction neither uses the remaining key nor collects a second page.
        Assert.Single(save.worldItems);
        Assert.Single(save.collectedItems);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J29_a_locked_chest_without_its_key_tells_so_and_stays_shut()
    {
        var player = PlayerMovementTests.EnterStartScene();
        ChestInteractable chest = null;
        Build.Scene(() => chest = Chest(1.5f))();
        var input = player.GetComponentInChildren<RewiredInputHandler>();

        GameHost.Act("Horizontal 1 15");
        // Two rounds check that the chest can be tried again after the no-key conversation ends.
        for (int attempt = 0; attempt < 2; attempt++)
        {
            GameHost.Act("Interact");
            Assert.True(DialogueManager.isConversationActive);
            Assert.Equal("Chest/NoKey", DialogueManager.lastConversationStarted);
            // While the conversation runs, the player's input is off and the chest can't be used.
            Assert.False(input.enabled);
            Assert.False(chest.interactableNow);
            GameHost.Act("wait 240");
            // The lid never plays and nothing is collected without the key.
            Assert.False(chest.topLidClosed.IsPlaying);
            Assert.Empty(SaveGameManager.Instance.CurrentSave.collectedItems);

            DialogueManager.StopConversation();
            GameHost.Act("wait 40");
            // Stopping the conversation fires its end event, which gives back input and makes the
            // chest usable again.
            Assert.True(input.enabled);
            Assert.True(chest.interactableNow);
        }
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J29_items_already_in_the_save_stay_taken()
    {
        var player = PlayerMovementTests.EnterStartScene();
        SaveGameManager.Instance.addWorldItem(GameAssets.Key);
        SaveGameManager.Instance.addCollectableItem(GameAssets.Page);
        ItemInteractable key = null;
        Collectable page = null;
        ChestInteractable chest = null;
        Build.Scene(() =>
        {
            key = KeyPickup(1.5f);
            var pageGo = Build.Root("Page", new Vector3(-3f, 0f));
            Area(pageGo, 1f);
            var sprite = Build.Child<SpriteRenderer>(pageGo, "Sprite");
            page = Build.Add<Collectable>(pageGo, c =>
            {
                c.item = GameAssets.Page;
                c.itemRenderer = sprite;
                c.tween = Bob(sprite);
            });
            chest = Chest(-6f);
        })();
        // The scene's load event asks the pickup to check the save.
        key.disableIfCollected();
        // Two frames let the pickup, page and chest settle from the save before the checks.
        GameHost.Act("wait 2");

        Assert.False(key.interactableNow);
        Assert.Null(key.itemRenderer.sprite);
        // An item already taken shows its "Taken" sprite.
        Assert.True(((SpriteRenderer)key.enableOnFinished[0]).enabled);
        Assert.False(page.gameObject.activeSelf);
        // The save already holds the chest's page, so the chest starts open and can't be used.
        Assert.True(chest.topLidOpen.activeSelf);
        Assert.False(chest.topLidClosed.gameObject.activeSelf);
        Assert.False(chest.interactableNow);

        GameHost.Act("Horizontal 1 15");
        GameHost.Act("Interact");
        GameHost.Act("wait 60");
        // Interacting at the taken key adds no second key to the save.
        Assert.Single(SaveGameManager.Instance.CurrentSave.worldItems);
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }
}
