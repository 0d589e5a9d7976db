/*
 * Checks conversations with talkable characters and timelines. The Character helper puts
 * everything a character needs on one object: a trigger area, an inspect interactable, both
 * dialogue triggers, conversation-end listeners and a dialogue-driven animator. Tests build these
 * inside Build.Scene and drive play with GameHost.Act. They then read Dialogue Manager, Lua,
 * input-map and animator state.
 */
using PixelCrushers.DialogueSystem;
using Rewired;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

public class DialogueTests
{
    /// <summary>
    /// A character the player inspects to talk with: its trigger area, the inspect interactable, the
    /// dialogue trigger with the Dialogue System's trigger of its conversation, the conversation's end
    /// wired back (DialogueEnded, DoneWithDialogue), and its animator answering dialogue animations.
    /// Made on the object given, inside a scene builder.
    /// </summary>
    static DialogueTrigger Character(GameObject go, string conversation)
    {
        // A 2 by 2 trigger area around the character, which the first talk test walks the player
        // into before pressing Interact.
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(2f, 2f);
        });
        var inspect = Build.Add<InspectInteractable>(go, i =>
        {
            i.instantInteraction = true;
            i.type = InspectInteractable.Type.ScriptControlled;
        });
        var system = Build.Add<DialogueSystemTrigger>(go, t => t.conversation = conversation);
        var trigger = Build.Add<DialogueTrigger>(go, t =>
        {
            t.trigger = system;
            t.players = GameAssets.Players;
        });
        var dialogue = Build.Add<InteractableDialogue>(go, d =>
        {
            d.Inspect = inspect;
            d.dialogueTrigger = trigger;
        });
        Build.Add<DialogueSystemEvents>(go, e =>
        {
            // Both listeners are persistent, so any end of the conversation calls DialogueEnded
            // and DoneWithDialogue, even one forced by StopConversation. The tests rely on this to
            // see control and interactability come back.
            EngineStandIn.AddPersistentListener(e.conversationEvents.onConversationEnd, trigger, nameof(DialogueTrigger.DialogueEnded));
            EngineStandIn.AddPersistentListener(e.conversationEvents.onConversationEnd, dialogue, nameof(InteractableDialogue.DoneWithDialogue));
        });
        var animator = Build.Add<Animator>(go, a => a.runtimeAnimatorController = MediaStandIn.CreateAnimatorController(go.name, "idle"));
        Build.Add<DialogueAnimationListener>(go, l =>
        {
            // Every listener shares the save manager's DialogueAnimation and is keyed by the
            // object name. The test expects an Animate call naming Keeper to change the keeper's
            // state and move the cat out of its talk.
            l.DialogueAnimation = GameAssets.SaveGameManager.DialogueAnimation;
            l.animator = animator;
            l.Character = go.name;
        });
        return trigger;
    }

    static bool Playing(DialogueTrigger character, string state) => character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

    [Fact]
    public void J32_talking_to_a_character_runs_its_conversation_whose_lua_changes_the_save_then_gives_control_back()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var save = SaveGameManager.Instance;
        save.addWorldItem(Build.Asset<WorldItem>("Key"));
        // The Keeper conversation's Lua lines animate the keeper, use up the Key item added just
        // before, and call ICT, after which GCT is expected to report 1.
        DialogueSystemStandIn.AddConversation("Keeper", "Animate(\"Keeper:T\")", "UseWorldItem(\"Key\")", "ICT()");
        DialogueTrigger keeper = null, cat = null;
        Build.Scene(() =>
        {
            keeper = Character(Build.Root("Keeper", new Vector3(2f, 0.8f)), "Keeper");
            cat = Character(Build.Root("Cat", new Vector3(-3f, 0.8f)), "Cat");
        })();
        // The cat starts in hand_talk so the test can see the keeper's talk move it on to
        // hand_to_idle.
        cat.GetComponent<Animator>().Play("hand_talk");

        GameHost.Act("Horizontal 1 15");
        GameHost.Act("Interact");
        Assert.True(DialogueManager.isConversationActive);
        Assert.Equal("Keeper", DialogueManager.lastConversationStarted);
        Assert.False(save.HasWorldItem("Key"));
        Assert.Equal(1, Lua.Run("return GCT()").AsInt);
        Assert.True(Playing(keeper, "to_talk"));
        Assert.True(Playing(cat, "hand_to_idle"));
        // While talking, the Default input map is off and only the UI map is on, which is why the
        // held move below leaves the player's x unchanged.
        Assert.False(RewiredStandIn.IsMapEnabled("Default"));
        Assert.True(RewiredStandIn.IsMapEnabled("UI"));

        GameHost.Act("wait 20");
        float x = player.Position.x;
        GameHost.Act("Horizontal 1 30");
        Assert.Equal(x, player.Position.x);

        DialogueManager.StopConversation();
        // Control comes back once the end listeners have run and some steps pass. The same input
        // time then moves the player more than 1.5 units.
        GameHost.Act("wait 35");
        Assert.True(RewiredStandIn.IsMapEnabled("Default"));
        Assert.True(keeper.GetComponent<InspectInteractable>().interactableNow);
        GameHost.Act("Horizontal 1 30");
        Assert.True(player.Position.x > x + 1.5f, $"x {x} -> {player.Position.x}");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_dialogue_marker_starts_its_conversation_once_and_holds_the_timeline_until_it_ends()
    {
        PlayerMovementTests.EnterStartScene();
        PlayableDirector director = null;
        DialogueTrigger trigger = null;
        Build.Scene(() =>
        {
            var cutscene = Build.Root("Cutscene");
            director = Build.Add<PlayableDirector>(cutscene, d => d.extrapolationMode = DirectorWrapMode.Loop);
            // Built with no conversation of its own; the marker below supplies Intro and names
            // this trigger as its target.
            trigger = Character(Build.Child(cutscene, "Keeper"), null);
        })();
        // A 2 second timeline with the marker at its midpoint, so the director should sit paused
        // at time 1.0, checked to one decimal, while Intro runs.
        TimelineStandIn.SetDuration(director, 2.0);
        TimelineStandIn.AddMarker(director, Build.Asset<DialogueMarker>("Intro", m =>
        {
            m.time = 1.0;
            m.conversation = "Intro";
        }), trigger);

        director.Play();
        GameHost.Act("wait 70");
        Assert.True(DialogueManager.isConversationActive);
        Assert.Equal("Intro", DialogueManager.lastConversationStarted);
        Assert.Equal(PlayState.Paused, director.state);
        Assert.Equal(1.0, director.time, 1);

        DialogueManager.StopConversation();
        // Ending the conversation resumes the director at once, before any further step.
        Assert.Equal(PlayState.Playing, director.state);
        GameHost.Act("wait 150");
        Assert.True(director.time > 1.0, $"time {director.time}");
        Assert.False(DialogueManager.isConversationActive);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_dialogue_line_holding_a_localization_key_shows_its_entry_and_other_lines_stay()
    {
        GameHost.Boot(TestData.NewFolder(), GameAssets.StartScene);
        LocalizationStandIn.AddEntry(LocalizationStandIn.DefaultTable, "keeper_key_1", "en", "Welcome back.");
        DilogueOnTextChange change = null;
        Build.Scene(() =>
        {
            var subtitle = Build.Root("Subtitle");
            change = Build.Add<DilogueOnTextChange>(subtitle, c => c.TextField = Build.Child<TMPro.TextMeshProUGUI>(subtitle, "Text"));
        })();

        // A key padded by a leading space and a trailing newline is still expected to match its
        // entry.
        change.TextField.text = " keeper_key_1\n";
        change.OnTextChange();
        Assert.Equal("Welcome back.", change.TextField.text);

        // Text that is not a known key is left exactly as it was.
        change.TextField.text = "Mind the lamp.";
        change.OnTextChange();
        Assert.Equal("Mind the lamp.", change.TextField.text);
        TestData.AssertNoErrors();
    }
}
