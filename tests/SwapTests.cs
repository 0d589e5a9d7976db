/*
 * Tests the swaps between the player's forms: the converter turns the boy into the Savior, and the
 * rotor or leaving a swap area turns him back. A last test covers the final transformation into
 * the deer. The static helpers build scene objects through Build inside a Build.Scene call and
 * wire them to the shared GameAssets events, so a swap raises TransformedToSavior or
 * TransformedToAntar and the timer and music events. Each test first enters the start scene with
 * PlayerMovementTests.EnterStartScene, then builds its own objects on top of it. It drives input
 * through GameHost.Act or RewiredStandIn axes with EngineStandIn.Step, then checks which actor
 * GameAssets.Players holds, along with PlayerSwapper.current, timers, sounds and positions. A
 * converter and a rotor are given one shared Swapper, so the rotor can undo the swap the converter
 * made.
 */
using System.Collections.Generic;
using DV.Events;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using PixelCrushers.DialogueSystem;
using PowerTools;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit tests; the static helpers are internal so other test classes can reuse Swapper and
/// EnterAsSavior.
/// </summary>
public class SwapTests
{
    /// <summary>
    /// A PlayerSwapper on a trigger area at `at` (the Savior as the other form, the swap's timer and
    /// music events); with SwapTrigger.Script it swaps only when a converter or a rotor calls it.
    /// </summary>
    internal static PlayerSwapper Swapper(Vector3 at, PlayerSwapper.SwapTrigger trigger)
    {
        // The box is 1 wide and 2 tall, raised by 1, so it spans from the root's height to two
        // units above it and covers a standing player from the feet up.
        var go = Build.Root("Swapper", at);
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1f, 2f);
            b.offset = new Vector2(0f, 1f);
        });
        return Build.Add<PlayerSwapper>(go, s =>
        {
            s.swapTrigger = trigger;
            s.alternativePrefab = GameAssets.SaviorPrefab;
            s.TransformedToSavior = GameAssets.TransformedToSavior;
            s.TransformedToAntar = GameAssets.TransformedToAntar;
            s.TimerChangeEvent = GameAssets.TimerChange;
            s.FMODMusicEvent = GameAssets.MusicEvent;
            s.FMODAmbientEvent = GameAssets.AmbientEvent;
            // These names are what the tests look up through FMODStandIn.Last: Savior music after
            // turning into the Savior, Lighthouse music after turning back.
            s.toSaviorMusicEvent = new FMODEvent { Event = FMODStandIn.Event("event:/Music/Savior") };
            s.toAntarMusicEvent = new FMODEvent { Event = FMODStandIn.Event("event:/Music/Lighthouse") };
        });
    }

    /// <summary>
    /// The start scene's boy, turned into the Savior by a converter just left of the spawn: returns the
    /// Savior, standing in the converter's pod at (-2.5, 0).
    /// </summary>
    internal static CharacterActor EnterAsSavior()
    {
        PlayerMovementTests.EnterStartScene();
        // The swapper sits at x -20, away from the player, so with the Script trigger it only
        // swaps when the converter calls it. The converter at x -3 has a 2-wide area spanning x -4
        // to -2, and its pod is 0.5 to the right, at -2.5.
        Build.Scene(() => Converter(new Vector3(-3f, 0f), Swapper(new Vector3(-20f, 0f), PlayerSwapper.SwapTrigger.Script), null))();
        // Walk left into the converter's area; Interact then starts the conversion, and 40 waits
        // are enough for the Savior to take over, as the first test also checks.
        GameHost.Act("Horizontal -1 20");
        GameHost.Act("Interact");
        GameHost.Act("wait 40");
        var savior = GameAssets.Players.getOne();
        Assert.StartsWith("Savior", savior.name);
        return savior;
    }

    static SimpleSpriteAnimator Animation(GameObject parent, string name)
    {
        // A named child holding the animator; its default clip carries the same name, and the
        // added SpriteRenderer is what it draws on.
        var a = Build.Child<SimpleSpriteAnimator>(parent, name, s => s.defaultAnim = new AnimationClip { name = name });
        Build.Add<SpriteRenderer>(a.gameObject);
        return a;
    }

    /// <summary>The converter machine: its interaction area, the machine that sinks once used, and where it pulls the boy to.</summary>
    static PlayerSwapInteractable Converter(Vector3 at, PlayerSwapper swapper, PlayerSwapBreakable rotor)
    {
        var go = Build.Root("Converter", at);
        // The interaction area is 2 by 2 and raised by 1, so with the converter at x 2 the boy can
        // use it from x 1 to x 3.
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(2f, 2f);
            b.offset = new Vector2(0f, 1f);
        });
        return Build.Add<PlayerSwapInteractable>(go, c =>
        {
            c.Swapper = swapper;
            c.swapBreakable = rotor;
            c.anim1 = Animation(go, "Ray");
            c.anim2 = Animation(go, "Arms");
            c.AntarEndAnim = Animation(go, "AntarEnd");
            c.auraFrame = Build.Child<SpriteRenderer>(go, "AuraFrame");
            c.aura = Build.Child<SpriteRenderer>(go, "Aura");
            c.eyesLight = Build.Child(go, "EyesLight");
            // The Machine child is the part the first test watches sink to a local y of -3.
            c.Converter = Build.Child(go, "Machine").transform;
            // The pod is 0.5 right of the converter, so a converter at (2, 0) puts the Savior at
            // (2.5, 0), as the first test asserts.
            c.antarDestination = Build.Child(go, "Pod", new Vector3(0.5f, 0f)).transform;
            // The boy's Animator is expected to be in this Convert state right after Interact.
            c.swapAnimation = new PlayAnimation2D.AnimationRequest { Name = "Convert" };
            c.SaviorSoundEvent = FMODStandIn.Event("event:/Savior/Presence");
            c.ConverterDown = FMODStandIn.Event("event:/Converter/Down");
            c.ConverterUp = FMODStandIn.Event("event:/Converter/Up");
            c.ConverterRay = FMODStandIn.Event("event:/Converter/Ray");
            c.TransformedToAntar = GameAssets.TransformedToAntar;
        });
    }

    /// <summary>
    /// The machete rotor: its aura catcher (the area that harms the boy and that the Savior touches to
    /// swap back) follows the player's height, the rotor blade harms too.
    /// </summary>
    static PlayerSwapBreakable Rotor(Vector3 at, PlayerSwapper swapper)
    {
        var go = Build.Root("Rotor", at);
        var catcher = Build.Child(go, "AuraCatcher", new Vector3(0f, 1.2f));
        // With an offset of -1.5 and a height of 3, the box hangs from the catcher's own point
        // down three units instead of being centred on it.
        Build.Add<BoxCollider2D>(catcher, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1f, 3f);
            b.offset = new Vector2(0f, -1.5f);
        });
        var blade = Build.Child(go, "Blade", new Vector3(0f, 1.2f));
        Build.Add<BoxCollider2D>(blade, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(0.5f, 2f);
        });
        return Build.Add<PlayerSwapBreakable>(go, r =>
        {
            r.Swapper = swapper;
            r.Players = GameAssets.Players;
            r.AuraCatcher = catcher.transform;
            r.saviorDetector = Build.Add<TriggerDetector>(catcher);
            r.Harm = Build.Add<Harm2D>(catcher, h => h.harmType = Harm2D.HarmType.Swapper);
            r.RotorHarm = Build.Add<Harm2D>(blade, h => h.harmType = Harm2D.HarmType.Swapper);
            r.RotorAnimation = Build.Add<DG.Tweening.DOTweenAnimation>(blade, a =>
            {
                a.animationType = DG.Tweening.DOTweenAnimation.AnimationType.LocalRotate;
                // A loop count of -1 makes DOTween repeat the blade's rotation without end.
                a.loops = -1;
            });
            r.From = Build.Child(go, "From").transform;
            // To sits 4 units above From, UpperSpike 3 above and BottomSpike at the root.
            r.To = Build.Child(go, "To", new Vector3(0f, 4f)).transform;
            r.UpperSpike = Build.Child(go, "UpperSpike", new Vector3(0f, 3f)).transform;
            r.BottomSpike = Build.Child(go, "BottomSpike").transform;
            // A linear curve from 0.1 at time 0 to 1 at time 1; halfway it gives 0.55.
            r.TrackingEasing = AnimationCurve.Linear(0f, 0.1f, 1f, 1f);
            r.animatedAura = Animation(catcher, "Aura");
            r.auraFrame = Build.Child<SpriteRenderer>(catcher, "AuraFrame");
            r.macheteRotor = FMODStandIn.Event("event:/Rotor/Machete");
            r.headMovement = FMODStandIn.Event("event:/Rotor/Head");
        });
    }

    /// <summary>The scene's music player, playing what the music event asks for.</summary>
    static void MusicRouter() => Build.Add<FMODEventsRouter>(Build.Root("Music"), r => r.FMODEvent = GameAssets.MusicEvent);

    [Fact]
    public void J23_the_converter_pulls_the_boy_into_its_pod_where_the_Savior_takes_over_with_its_timer_and_music()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        int toSavior = 0;
        // Counts each raise of TransformedToSavior so the test can check that the converter raises
        // it exactly once.
        GameAssets.TransformedToSavior.AddListener(Object.FindObjectOfType<SceneLoader>(), (c, v) => { toSavior++; return false; });
        PlayerSwapInteractable converter = null;
        Build.Scene(() =>
        {
            MusicRouter();
            // The converter is at x 2, right of the spawn, so walking right for 20 reaches its
            // area.
            converter = Converter(new Vector3(2f, 0f), Swapper(new Vector3(-20f, 0f), PlayerSwapper.SwapTrigger.Script), null);
        })();
        GameHost.Act("Horizontal 1 20");
        GameHost.Act("Interact");
        // Straight after Interact the boy is still active and held in the PlayAnimation2D state,
        // before any swap.
        Assert.IsType<PlayAnimation2D>(boy.CharacterStateController.CurrentState);
        Assert.True(boy.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Convert"));

        GameHost.Act("wait 40");
        var savior = GameAssets.Players.getOne();
        Assert.StartsWith("Savior", savior.name);
        // The boy's object is turned off rather than destroyed; the second test gets the same
        // instance back.
        Assert.False(boy.gameObject.activeSelf);
        Assert.Equal(converter.antarDestination.position, savior.Position);
        Assert.Equal(PlayerSwapper.Character.Savior, PlayerSwapper.current);
        Assert.Equal(1, toSavior);
        var timer = savior.GetComponentInChildren<PlayerTimer>();
        Assert.False(timer.paused);
        // The range allows for the few ticks the timer has already run since the swap.
        Assert.InRange(timer.TimeLeft, 9.5f, 10f);
        Assert.True(FMODStandIn.Last("event:/Music/Savior").IsPlaying);
        Assert.True(FMODStandIn.Last("event:/Savior/Presence").IsPlaying);

        // The machine sinks a second later, heard until it is down.
        GameHost.Act("wait 90");
        // After 90 waits the Down sound is playing; after 90 more it has stopped and the machine
        // sits at local y -3, checked to 2 decimals.
        Assert.True(FMODStandIn.Last("event:/Converter/Down").IsPlaying);
        GameHost.Act("wait 90");
        Assert.False(FMODStandIn.Last("event:/Converter/Down").IsPlaying);
        Assert.Equal(-3f, converter.Converter.localPosition.y, 2);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Once_the_converter_is_used_the_Savior_touching_the_rotor_turns_back_into_the_boy_flung_forward_and_the_rotor_harms_again()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        PlayerSwapBreakable rotor = null;
        Build.Scene(() =>
        {
            MusicRouter();
            // One swapper serves both machines: the rotor at x -3 lies left of the spawn and the
            // converter at x 2 lies right of it.
            var swapper = Swapper(new Vector3(-20f, 0f), PlayerSwapper.SwapTrigger.Script);
            rotor = Rotor(new Vector3(-3f, 0f), swapper);
            Converter(new Vector3(2f, 0f), swapper, rotor);
        })();
        // The rotor harms while the boy is the player; once the Savior has taken over it must
        // stop.
        Assert.True(rotor.Harm.Harming);
        GameHost.Act("Horizontal 1 20");
        GameHost.Act("Interact");
        GameHost.Act("wait 40");
        var savior = GameAssets.Players.getOne();
        Assert.False(rotor.Harm.Harming);

        RewiredStandIn.SetAxis("move_h", -1f);
        // Hold left and step at most 120 ticks, stopping on the tick that Players holds someone
        // other than the Savior, so the checks below see the state right at the swap.
        for (int i = 0; i < 120 && GameAssets.Players.getOne() == savior; i++) EngineStandIn.Step(1);
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.Same(boy, GameAssets.Players.getOne());
        // The Savior walked left, yet the boy comes out moving right faster than 5 and upward.
        Assert.True(boy.Velocity.x > 5f && boy.Velocity.y > 0f, $"velocity {boy.Velocity}");
        Assert.Equal(savior.Position.x, boy.Position.x, 1);
        Assert.Equal(PlayerSwapper.Character.Antar, PlayerSwapper.current);
        // Passing true includes inactive children, so the timer is found even if the Savior's
        // object has been turned off.
        Assert.True(savior.GetComponentInChildren<PlayerTimer>(true).paused);
        Assert.True(FMODStandIn.Last("event:/Music/Lighthouse").IsPlaying);

        // After 40 more waits the rotor harms again and the boy is back in normal movement.
        GameHost.Act("wait 40");
        Assert.True(rotor.Harm.Harming);
        Assert.IsType<NormalMovement2D>(boy.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Walking_out_of_a_swap_area_turns_the_Savior_back_into_the_boy_where_he_stands_still()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        // With OnEnterAndExit, entering the area at x 2 makes the Savior, and leaving it makes the
        // boy again.
        Build.Scene(() => Swapper(new Vector3(2f, 0f), PlayerSwapper.SwapTrigger.OnEnterAndExit))();
        RewiredStandIn.SetAxis("move_h", 1f);
        for (int i = 0; i < 60 && GameAssets.Players.getOne() == boy; i++) EngineStandIn.Step(1);
        var savior = GameAssets.Players.getOne();
        Assert.StartsWith("Savior", savior.name);
        // Keep walking right until the Savior leaves the area's 1-wide box (x 1.5 to 2.5) and the
        // boy returns.
        for (int i = 0; i < 60 && GameAssets.Players.getOne() == savior; i++) EngineStandIn.Step(1);
        RewiredStandIn.SetAxis("move_h", 0f);

        Assert.Same(boy, GameAssets.Players.getOne());
        Assert.Equal(Vector3.zero, boy.Velocity);
        // The boy comes back at rest and exactly one unit above where the Savior stood.
        Assert.Equal(savior.Position + Vector3.up, boy.Position);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J23_the_last_transformation_puts_the_deer_where_the_boy_was_and_after_the_final_dialogue_gives_it_control_and_starts_the_wave()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        // Registers the Final conversation so the DialogueSystemTrigger has something to start.
        DialogueSystemStandIn.AddConversation("Final");
        var flashbang = Build.Asset<ObjectGameEvent>("Flashbang");
        int flashes = 0;
        // Counts flashbang raises; the transformation is expected to raise it once.
        flashbang.AddListener(Object.FindObjectOfType<SceneLoader>(), (c, o) => { flashes++; return false; });
        SaviorTransformer transformer = null;
        EnemyWave wave = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Transformer", new Vector3(3f, 0f));
            var camera = Build.Child(go, "CM DeerFight");
            Build.Add<Cinemachine.CinemachineVirtualCamera>(camera);
            var router = Build.Add<PlayerControlRouter>(go, r =>
            {
                r.EnablePlayerControl = GameAssets.EnablePlayerControl;
                r.DisablePlayerControl = GameAssets.DisablePlayerControl;
                r.ShowBlackBands = Build.Asset<VoidGameEvent>("ShowBlackBands");
                r.HideBlackBands = Build.Asset<VoidGameEvent>("HideBlackBands");
            });
            // Chain of calls: the altar's OnEnter calls StartTransformation; the end of Final
            // calls DialogueEnded, whose OnEnd calls ContinueTransformation.
            var system = Build.Add<DialogueSystemTrigger>(go, t => t.conversation = "Final");
            var dialogue = Build.Add<DialogueTrigger>(go, t =>
            {
                t.trigger = system;
                t.players = GameAssets.Players;
            });
            Build.Add<DialogueSystemEvents>(go, e => EngineStandIn.AddPersistentListener(e.conversationEvents.onConversationEnd, dialogue, nameof(DialogueTrigger.DialogueEnded)));
            var stag = EngineStandIn.Prefab("Stag");
            Build.Add<SpriteRenderer>(stag);
            wave = Build.Add<EnemyWave>(go, w =>
            {
                w.EnemyDead = Build.Asset<GameObjectGameEvent>("EnemyDead");
                w.EnemyQueue = new List<EnemyWave.EnemySpawn>
                {
                    new EnemyWave.EnemySpawn
                    {
                        // The only spawn group needs no deaths, yet the stag is expected only some
                        // time after the dialogue ends, not at once.
                        DeathsNeeded = 0,
                        Enemies = new List<EnemyWave.EnemyPosition> { new EnemyWave.EnemyPosition { Prefab = stag, Position = Build.Child(go, "StagSpot", new Vector3(4f, 0f)).transform } },
                    },
                };
            });
            transformer = Build.Add<SaviorTransformer>(go, t =>
            {
                t.Players = GameAssets.Players;
                t.offset = new Vector3(0f, 0.5f);
                t.CameraDeerFight = Build.Add<VirtualCameraHandler>(camera);
                t.PlayerControl = router;
                t.dialogueTriggerFinal = dialogue;
                t.flashbang = flashbang;
                t.LastWave = wave;
                t.DeerPrefab = GameAssets.DeerPrefab;
            });
            EngineStandIn.AddPersistentListener(dialogue.OnEnd, transformer, nameof(SaviorTransformer.ContinueTransformation));
            // The altar the boy walks up to, used once.
            var altar = Build.Child<TriggerDetector>(go, "Altar", d =>
            {
                // Triggers on entry and then disables itself, so the transformation can start only
                // once.
                d.TriggerOnEnter = true;
                d.DisableOnTrigguer = true;
            });
            Build.Add<BoxCollider2D>(altar.gameObject, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(1f, 2f);
                b.offset = new Vector2(0f, 1f);
            });
            EngineStandIn.AddPersistentListener(altar.OnEnter, transformer, nameof(SaviorTransformer.StartTransformation));
        })();

        RewiredStandIn.SetAxis("move_h", 1f);
        // Walk right, stepping at most 90 ticks, until the altar turns the boy off; his last
        // position is where the deer must appear.
        for (int i = 0; i < 90 && boy.gameObject.activeSelf; i++) EngineStandIn.Step(1);
        Vector3 at = boy.Position;
        var deer = GameAssets.Players.getOne();
        Assert.StartsWith("Deer", deer.name);
        Assert.False(boy.gameObject.activeSelf);
        Assert.Equal(at.x, deer.Position.x, 2);
        Assert.Equal(1, flashes);
        // The deer has no control yet, so it stays at that x for the next 20 waits.
        GameHost.Act("wait 20");
        Assert.Equal(at.x, deer.Position.x, 2);

        GameHost.Act("wait 170");
        Assert.Equal("Final", DialogueManager.lastConversationStarted);
        Assert.True(DialogueManager.isConversationActive);
        // Stopping the conversation fires its end event, which runs the rest of the chain and
        // gives the deer control.
        DialogueManager.StopConversation();
        GameHost.Act("wait 10");
        Assert.True(deer.GetComponentInChildren<RewiredInputHandler>().enabled);
        GameHost.Act("wait 20");
        // move_h is still held at 1, so once it has control the deer walks more than a unit right.
        Assert.True(deer.Position.x > at.x + 1f, $"x {at.x} -> {deer.Position.x}");
        Assert.Null(wave.transform.Find("Stag(Clone)"));
        GameHost.Act("wait 80");
        RewiredStandIn.SetAxis("move_h", 0f);
        // Unity names instances "(Clone)"; the stag is found only after the further 80 waits, as a
        // child of the wave.
        Assert.NotNull(wave.transform.Find("Stag(Clone)"));
        TestData.AssertNoErrors();
    }
}
