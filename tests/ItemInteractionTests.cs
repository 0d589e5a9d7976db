/*
 * Builds small rooms next to the start scene's player and plays them frame by frame through
 * GameHost.Act and the RewiredStandIn axes and buttons, then checks positions, states, UnityEvent
 * counts and FMODStandIn sound instances. The helpers Prompt and Tween supply pieces shared by the
 * timed levers, the struggle, the gates and the vanitas pop-up, and the scene builders hand their
 * components back so the tests can subscribe counters before driving the game. Every test first
 * calls PlayerMovementTests.EnterStartScene, then builds its room, then attaches listeners, then
 * acts, and ends with TestData.AssertNoErrors.
 */
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using PixelCrushers.DialogueSystem;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// J29's timed lever puzzle (handles driving tweens), the struggle (quick time event), the
/// teleporters, and the vanitas: its pop-up and its stand. Rooms are built next to the player of the
/// start scene (at (0,0) on ground whose top is y 0).
/// </summary>
public class ItemInteractionTests
{
    /// <summary>
    /// Gives the runtime class name of the player's current state, so tests compare against names
    /// such as "HandleHang2D", "PlayAnimation2D" or "NormalMovement2D".
    /// </summary>
    static string State(CharacterActor player) => player.CharacterStateController.CurrentState.GetType().Name;

    /// <summary>
    /// Waits one frame at a time until the condition holds or the frame budget is spent, then
    /// checks the condition once more. With frames 0 it only checks once, and it never waits more
    /// than the given number of frames.
    /// </summary>
    static bool Within(int frames, System.Func<bool> condition)
    {
        for (int i = 0; i < frames && !condition(); i++) GameHost.Act("wait 1");
        return condition();
    }

    /// <summary>A prompt as the interactables' prefabs hold it, listening for one action.</summary>
    static ActionPrompt Prompt(GameObject parent, string action)
    {
        // The prompt gets its own child object, so its canvas group, text and icon do not collide
        // with components on the parent.
        var go = Build.Child(parent, "Prompt");
        return Build.Add<ActionPrompt>(go, p =>
        {
            // Only one action is listed, so a test can read what the interactable later writes
            // here through Actions[0].
            p.Actions = new List<string> { action };
            p.canvasGroup = Build.Add<CanvasGroup>(go);
            p.text = Build.Child<TextMeshProUGUI>(go, "Text");
            p.ActionIcon = Build.Child<Image>(go, "Icon");
        });
    }

    /// <summary>A paused tween moving `moved` to the local position `end` in `seconds`, driven by a TweenControl.</summary>
    static TweenControl Tween(GameObject moved, Vector3 end, float seconds)
    {
        // The DOTweenAnimation sits on the moved object itself and targets its transform, so the
        // tween's end value is in that object's local space.
        var tween = Build.Add<DOTweenAnimation>(moved, t =>
        {
            t.target = moved.transform;
            t.animationType = DOTweenAnimation.AnimationType.LocalMove;
            t.endValueV3 = end;
            t.duration = seconds;
            // autoPlay off keeps the tween still until the TweenControl plays it, and autoKill off
            // keeps it alive after it finishes so it can be run again in either direction.
            t.autoPlay = false;
            t.autoKill = false;
        });
        // The returned TweenControl is what the gates, the timer bar and the J29 toggle test
        // drive, never the raw tween.
        return Build.Add<TweenControl>(moved, c => c.tween = tween);
    }

    // ------------------------------------------------------------------ timed levers

    static readonly EventReference TimerSound = FMODStandIn.Event("event:/Puzzle/Timer");

    /// <summary>
    /// Two handles (at x 1.5 and -1.5, rails from y 3.6 down to 2.3, returning to the top) each lifting
    /// its gate bars 3 units while held (FreezeOnEnd), watched by the puzzle: a 3 s countdown with its
    /// timer bar and sound when a lever is let go.
    /// </summary>
    static TimedGrabControls LeverPuzzle()
    {
        // Assigned inside the Build.Scene delegate, which runs only when the delegate returned by
        // Build.Scene is invoked at the end.
        TimedGrabControls puzzle = null;
        Build.Scene(() =>
        {
            var controls = new List<GrabControl>();
            // Index 0 of the controls list is the handle at x 1.5 and index 1 the one at -1.5,
            // which is the order Gate(puzzle, index) relies on.
            foreach (float x in new[] { 1.5f, -1.5f })
            {
                var go = Build.Root("Handle", new Vector3(x, 3.6f));
                Build.Add<Rigidbody2D>(go, b => b.freezeRotation = true);
                // The slider joint's anchor is pinned by hand to (x, 2.3), so the handle, placed
                // at y 3.6, runs on a rail 1.3 units long below its start.
                Build.Add<SliderJoint2D>(go, j =>
                {
                    j.autoConfigureConnectedAnchor = false;
                    j.connectedAnchor = new Vector2(x, 2.3f);
                });
                // A trigger collider lets the player reach the handle and hang from it without
                // being stopped by it.
                Build.Add<CircleCollider2D>(go, c =>
                {
                    c.isTrigger = true;
                    c.radius = 0.3f;
                });
                var handle = Build.Add<Handle2D>(go, h =>
                {
                    h.returnToTop = true;
                    // Both curves are straight lines from (0,0) to (1,1), so looseness and return
                    // speed scale in proportion to the curve input.
                    h.sliderLoosenessScale = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                    h.returnSpeedScale = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                });
                // Each gate sits six times its handle's x away: the handle at 1.5 drives the gate
                // at x 9, the one at -1.5 the gate at x -9, both well clear of the handles.
                var bars = Build.Child(Build.Root("Gate", new Vector3(x * 6f, 0f)), "Bars");
                controls.Add(Build.Add<GrabControl>(go, g =>
                {
                    // FreezeOnEnd is the type the summary describes as holding the bars lifted
                    // while the lever stays down.
                    g.type = GrabControl.Type.FreezeOnEnd;
                    g.grabbable = handle;
                    // The bars rise 3 units in 0.3 s, which is why the tests read 3 for a raised
                    // gate and 0 for a lowered one.
                    g.Controlled = new List<TweenControl> { Tween(bars, new Vector3(0f, 3f), 0.3f) };
                }));
            }
            var root = Build.Root("Puzzle");
            var timer = Build.Child(root, "Timer");
            var bar = Build.Child(root, "Bar");
            puzzle = Build.Add<TimedGrabControls>(root, p =>
            {
                p.Controllers = controls;
                // The timer bar slides 1 unit along x over 1 s and is driven like the gates,
                // through a TweenControl.
                p.visualTimers = new List<TweenControl> { Tween(bar, new Vector3(1f, 0f), 1f) };
                // The Timer's UIElement is an Image, and the tests read its fillAmount to see the
                // countdown drain.
                p.Timer = Build.Add<Timer>(timer, t => t.UIElement = Build.Add<Image>(timer));
                p.timerSound = TimerSound;
            });
        })();
        return puzzle;
    }

    /// <summary>
    /// Reads the local height of a controller's mainControl, so 3 means its gate is fully raised
    /// and 0 means fully lowered.
    /// </summary>
    static float Gate(TimedGrabControls puzzle, int index) => puzzle.Controllers[index].mainControl.transform.localPosition.y;

    /// <summary>From the ground under a handle, jumps into it and hangs until it is down its rail.</summary>
    static void PullDown(CharacterActor player)
    {
        // Jump is held until the hang state is reached, within 30 frames; the assertion message
        // gives the state reached instead, if any.
        RewiredStandIn.Press("jump");
        Assert.True(Within(30, () => State(player) == "HandleHang2D"), State(player));
        RewiredStandIn.Release("jump");
        // Fifty frames give the hanging player time to pull the handle to the bottom of its rail
        // before the caller checks the gate.
        GameHost.Act("wait 50");
    }

    [Fact]
    public void J29_pulling_both_levers_before_the_countdown_ends_opens_both_gates_for_good()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var puzzle = LeverPuzzle();
        // Counters for the puzzle's three events; they are added before any lever moves so no
        // firing is missed.
        int some = 0, all = 0, none = 0;
        puzzle.SomeWating.AddListener(() => some++);
        puzzle.AllDone.AddListener(() => all++);
        puzzle.NoneWating.AddListener(() => none++);

        InteractableTests.WalkTo(player, 1.5f);
        PullDown(player);
        // After the first pull, gate 0 is up and SomeWating has fired once, but the countdown is
        // still hidden because that lever is still held.
        Assert.Equal(3f, Gate(puzzle, 0), 3);
        Assert.Equal(1, some);
        Assert.False(puzzle.Timer.gameObject.activeSelf);

        // Jumping off lets go of lever 0, which starts the countdown and its timer sound.
        GameHost.Act("Jump");
        Assert.True(puzzle.Timer.gameObject.activeSelf, "the countdown shows");
        Assert.True(FMODStandIn.Last(TimerSound.Path).IsPlaying);
        InteractableTests.WalkTo(player, -1.5f);
        // By the time the player has walked to the other lever, the fill has already dropped below
        // 1, which shows the countdown running.
        Assert.True(puzzle.Timer.UIElement.fillAmount < 1f);
        PullDown(player);
        // With both levers down, AllDone fires once and the countdown hides again.
        Assert.Equal(1, all);
        Assert.Equal(3f, Gate(puzzle, 1), 3);
        Assert.False(puzzle.Timer.gameObject.activeSelf);

        // Letting go after AllDone and waiting 240 frames must leave both gates raised, and
        // SomeWating and NoneWating must not fire again, so the puzzle stays solved.
        GameHost.Act("Jump");
        GameHost.Act("wait 240");
        Assert.Equal(3f, Gate(puzzle, 0), 3);
        Assert.Equal(3f, Gate(puzzle, 1), 3);
        Assert.Equal((1, 0), (some, none));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J29_a_lever_let_go_goes_back_when_its_countdown_runs_out_unless_grabbed_again()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var puzzle = LeverPuzzle();
        int none = 0;
        puzzle.NoneWating.AddListener(() => none++);

        InteractableTests.WalkTo(player, 1.5f);
        PullDown(player);
        GameHost.Act("Jump");
        // One hundred frames into the countdown, the lever is grabbed again before it runs out.
        GameHost.Act("wait 100");
        // Grabbed again before the end: the countdown stops, the gate stays up.
        InteractableTests.WalkTo(player, 1.5f);
        PullDown(player);
        // Grabbing again hides the timer and stops its sound at once.
        Assert.False(puzzle.Timer.gameObject.activeSelf);
        Assert.False(FMODStandIn.Last(TimerSound.Path).IsPlaying);
        // Two hundred more frames with the lever held must neither lower the gate nor fire
        // NoneWating.
        GameHost.Act("wait 200");
        Assert.Equal(3f, Gate(puzzle, 0), 3);
        Assert.Equal(0, none);

        GameHost.Act("Jump");
        // One hundred fifty frames after the second release the gate is still up, and the timer
        // sound's "Timer Speed" parameter must have reached 5 by then.
        GameHost.Act("wait 150");
        Assert.Equal(3f, Gate(puzzle, 0), 3);
        Assert.Equal(5f, FMODStandIn.Last(TimerSound.Path).Parameters["Timer Speed"], 3);
        // Sixty frames later the countdown has run out: NoneWating fires once, and the timer and
        // its sound stop.
        GameHost.Act("wait 60");
        Assert.Equal(1, none);
        Assert.False(puzzle.Timer.gameObject.activeSelf);
        Assert.False(FMODStandIn.Last(TimerSound.Path).IsPlaying);
        // Thirty more frames let the 0.3 s bar tween run back, so the gate reads 0.
        GameHost.Act("wait 30");
        Assert.Equal(0f, Gate(puzzle, 0), 3);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J29_a_gate_toggled_at_rest_runs_to_its_other_end_each_time()
    {
        PlayerMovementTests.EnterStartScene();
        TweenControl gate = null;
        // The gate is created at (9,0) with end value (9,3), local to itself, so it starts at
        // height 0 and toggling should move it to 3 and back.
        Build.Scene(() => gate = Tween(Build.Root("Gate", new Vector3(9f, 0f)), new Vector3(9f, 3f), 0.3f))();
        // One frame lets the new objects start before Toggle is called.
        GameHost.Act("wait 1");

        // A toggle from Start runs to End, and the next toggle from End runs back to Start, with
        // currentState following each time.
        gate.Toggle();
        GameHost.Act("wait 30");
        Assert.Equal(3f, gate.transform.localPosition.y, 3);
        Assert.Equal(TweenControl.State.End, gate.currentState);
        gate.Toggle();
        GameHost.Act("wait 30");
        Assert.Equal(0f, gate.transform.localPosition.y, 3);
        Assert.Equal(TweenControl.State.Start, gate.currentState);
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ the struggle

    /// <summary>
    /// The struggle's area at x, used with attack: the player and the boulder beside him are pushed
    /// back unless pullpush is tapped fast; a goal trigger at x 1.5 ends it.
    /// </summary>
    static (QuickTimeEventInteractable, QuickTimeEvent, Transform) Struggle(float x, bool forced)
    {
        // The area's box is 1.5 wide and 2 tall, raised by 1, so it spans x-0.75 to x+0.75 and
        // stands on the ground from y 0 to 2.
        var go = Build.Root("Struggle", new Vector3(x, 0f));
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1.5f, 2f);
            b.offset = new Vector2(0f, 1f);
        });
        // The boulder starts one unit past the area's centre at height 0.5; the tests compare its
        // x shifts against the player's.
        var boulder = Build.Root("Boulder", new Vector3(x + 1f, 0.5f));
        var qte = Build.Add<QuickTimeEvent>(Build.Root("QuickTimeEvent"), q =>
        {
            q.Players = GameAssets.Players;
            q.controlledTransforms = new List<Transform> { boulder.transform };
            q.ForwardAnimation = new PlayAnimation2D.AnimationRequest { Name = "PushForward" };
            q.BackwardAnimation = new PlayAnimation2D.AnimationRequest { Name = "PushBack" };
        });
        var interactable = Build.Add<QuickTimeEventInteractable>(go, i =>
        {
            i.prompt = Prompt(go, "interact");
            i.ForcedInteraction = forced;
        });
        // Two persistent listeners on OnInteract, added in this order, so GetReady is called
        // before StartQuickTimeEvent.
        EngineStandIn.AddPersistentListener(interactable.OnInteract, qte, nameof(QuickTimeEvent.GetReady));
        EngineStandIn.AddPersistentListener(interactable.OnInteract, qte, nameof(QuickTimeEvent.StartQuickTimeEvent));

        // The goal is fixed at x 1.5 whatever x the area has, spanning x 1 to 2, and entering it
        // calls StopQuickTimeEvent.
        var goal = Build.Root("Goal", new Vector3(1.5f, 0f));
        Build.Add<BoxCollider2D>(goal, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1f, 2f);
            b.offset = new Vector2(0f, 1f);
        });
        var detector = Build.Add<TriggerDetector>(goal, d => d.TriggerOnEnter = true);
        EngineStandIn.AddPersistentListener(detector.OnEnter, qte, nameof(QuickTimeEvent.StopQuickTimeEvent));
        // The boulder's transform is returned so the tests can follow its x next to the player's.
        return (interactable, qte, boulder.transform);
    }

    /// <summary>
    /// Reads layer 0 of the player's state controller Animator, so it compares against clip names
    /// like "PushForward" and "PushBack".
    /// </summary>
    static bool Playing(CharacterActor player, string clip)
        => player.CharacterStateController.Animator.GetCurrentAnimatorStateInfo(0).IsName(clip);

    [Fact]
    public void J29_tapping_fast_in_the_struggle_pushes_the_boulder_to_the_goal_and_slowing_down_loses_ground()
    {
        var player = PlayerMovementTests.EnterStartScene();
        QuickTimeEventInteractable area = null;
        Transform boulder = null;
        // The area at -2 spans x -2.75 to -1.25, which lies between the player at 0 and the point
        // -4.
        Build.Scene(() => (area, _, boulder) = Struggle(-2f, forced: false))();
        int missed = 0;
        area.OnNotInteracted.AddListener(() => missed++);

        // Walking through the area to -4 without interacting fires OnNotInteracted once.
        InteractableTests.WalkTo(player, -4f);
        GameHost.Act("wait 10");
        Assert.Equal(1, missed);
        // Although Prompt was built listening for "interact", the prompt is expected to list
        // "attack" after that walk.
        Assert.Equal("attack", area.prompt.Actions[0]);
        InteractableTests.WalkTo(player, -2f);
        GameHost.Act("wait 10");
        // Once the player is inside again, the prompt is parented to the player's transform.
        Assert.Same(player.transform, area.prompt.transform.parent);
        GameHost.Act("Attack");
        // After the Attack the area stops being interactable and the player is in PlayAnimation2D
        // on the PushForward clip.
        Assert.False(area.interactableNow);
        Assert.Equal("PlayAnimation2D", State(player));
        Assert.True(Playing(player, "PushForward"));
        // Down held while a clip plays reaches the animator as it does in NormalMovement2D, either facing.
        RewiredStandIn.SetAxis("move_v", -1f);
        // Three engine steps let the held axis reach the Animator's "VerticalAxis" float before it
        // is read.
        EngineStandIn.Step(3);
        Assert.Equal(-1f, MediaStandIn.GetFloat(player.CharacterStateController.Animator, "VerticalAxis"));
        RewiredStandIn.SetAxis("move_v", 0f);
        float start = player.Position.x, boulderStart = boulder.position.x;

        // With no taps for 30 frames, player and boulder both fall back about 0.75 (checked to one
        // decimal place).
        GameHost.Act("wait 30");
        Assert.Equal(start - 0.75f, player.Position.x, 1);
        Assert.Equal(boulderStart - 0.75f, boulder.position.x, 1);
        // Twenty quick Pullpush taps must bring the player back above start - 0.5 while the
        // forward clip keeps playing.
        for (int i = 0; i < 20; i++) GameHost.Act("Pullpush");
        Assert.True(player.Position.x > start - 0.5f, $"pushing forward from {start}: {player.Position.x}");
        Assert.True(Playing(player, "PushForward"));
        // The lead of the last taps is used up, then the struggle pushes back.
        float peak = player.Position.x;
        GameHost.Act("wait 30");
        Assert.True(Playing(player, "PushBack"));
        Assert.True(player.Position.x < peak, $"pushed back from {peak}: {player.Position.x}");

        // Up to 200 more taps, stopping as soon as the state leaves PlayAnimation2D, which happens
        // when the goal trigger stops the struggle.
        for (int i = 0; i < 200 && State(player) == "PlayAnimation2D"; i++) GameHost.Act("Pullpush");
        Assert.Equal("NormalMovement2D", State(player));
        Assert.True(player.Position.x > 0.5f, $"the player reaches the goal: {player.Position.x}");
        // The boulder must have moved as far as the player overall, so it keeps pace with him.
        Assert.Equal(player.Position.x - start, boulder.position.x - boulderStart, 1);
        GameHost.Act("wait 30");
        // The count must still be 1, so finishing the struggle does not fire OnNotInteracted.
        Assert.Equal(1, missed);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J29_a_forced_struggle_hides_its_prompt_and_starts_when_the_player_walks_out()
    {
        var player = PlayerMovementTests.EnterStartScene();
        QuickTimeEventInteractable area = null;
        Transform boulder = null;
        Build.Scene(() => (area, _, boulder) = Struggle(-2f, forced: true))();
        // After one frame the forced area's prompt object must already be inactive.
        GameHost.Act("wait 1");
        Assert.False(area.prompt.gameObject.activeSelf);

        InteractableTests.WalkTo(player, -2f);
        // In the forced case, standing inside only makes the area interactable and leaves the
        // player in normal movement.
        Assert.True(area.interactableNow);
        Assert.Equal("NormalMovement2D", State(player));
        InteractableTests.WalkTo(player, -4f);
        // Leaving the area starts the struggle within two frames and the area is no longer
        // interactable.
        GameHost.Act("wait 2");
        Assert.False(area.interactableNow);
        Assert.Equal("PlayAnimation2D", State(player));
        // The struggle has begun: with no taps the boulder is pushed back.
        GameHost.Act("wait 10");
        // The boulder starts at x -1; with no taps, 10 frames must push it below -1.2.
        Assert.True(boulder.position.x < -1.2f, $"boulder x {boulder.position.x}");
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ teleporters

    [Fact]
    public void J29_walking_into_a_teleporter_comes_out_past_its_destination_keeping_the_offset()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Teleporter east = null, west = null;
        VirtualCameraHandler westCamera = null;
        Build.Scene(() =>
        {
            // The west camera listens to the players set; the test expects it to be the brain's
            // active camera after the player arrives west.
            var camera = Build.Root("CM West", new Vector3(-9f, 1f, -10f));
            Build.Add<CinemachineVirtualCamera>(camera);
            westCamera = Build.Add<VirtualCameraHandler>(camera, h => h.ActorSets.Add(GameAssets.Players));
            // Each teleporter is 2 wide, so the east one covers x 3 to 5 and the west one x -10 to
            // -8.
            east = Build.Add<Teleporter>(Build.Root("TeleporterEast", new Vector3(4f, 2f)), t => t.width = 2f);
            west = Build.Add<Teleporter>(Build.Root("TeleporterWest", new Vector3(-9f, 2f)), t =>
            {
                t.width = 2f;
                // KeepVelocity is turned off only on the west teleporter; the east one keeps its
                // default.
                t.KeepVelocity = false;
                t.teleportedHereCamera = westCamera;
                t.Destination = east;
            });
            // The two destinations point at each other, so they can only be linked once both
            // exist.
            east.Destination = west;
        })();
        int arrivals = 0;
        west.OnTeleportedHere.AddListener(() => arrivals++);
        // Built at y 2, the east teleporter is expected to sit at y 0 once the scene is up.
        Assert.Equal(new Vector3(4f, 0f), east.transform.position);

        RewiredStandIn.SetAxis("move_h", 1f);
        // Running right from x 0 reaches the east box; x turning negative within 120 frames means
        // the player was carried west.
        Assert.True(Within(120, () => player.Position.x < 0f), $"x {player.Position.x}");
        RewiredStandIn.SetAxis("move_h", 0f);
        // Entered at the box's left edge (x 3 minus half the body), out 3 units right of it.
        Assert.InRange(player.Position.x, -9f + 3f - 1.4f, -9f + 3f - 1.4f + 0.2f);
        Assert.True(player.Velocity.x > 0f, "the run goes on");
        // The arrival counter is on the west teleporter, so this trip counts once.
        Assert.Equal(1, arrivals);
        Assert.Equal("CM West", CinemachineCore.Instance.GetActiveBrain(0).ActiveVirtualCamera?.VirtualCameraGameObject.name);
        GameHost.Act("wait 10");

        RewiredStandIn.SetAxis("move_h", -1f);
        // Running left from about -7.4 reaches the west box at -8, which sends the player back
        // east.
        Assert.True(Within(120, () => player.Position.x > 0f), $"x {player.Position.x}");
        RewiredStandIn.SetAxis("move_h", 0f);
        // Expected range 4 - 3 + 1.4 - 0.2 = 2.2 up to 2.4, the mirror of the westward trip.
        Assert.InRange(player.Position.x, 4f - 3f + 1.4f - 0.2f, 4f - 3f + 1.4f);
        // This trip lands at the east teleporter, so the west arrival count stays at 1.
        Assert.Equal(1, arrivals);
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ the vanitas

    /// <summary>The HUD's vanitas pop-up: the relic's image, its description and the prompt to close it.</summary>
    static VanitasPopupUI Popup()
    {
        var go = Build.Root("VanitasPopup");
        // A Canvas on the root lets the image and text children render as UI.
        Build.Add<Canvas>(go);
        var description = Build.Child(go, "Description");
        return Build.Add<VanitasPopupUI>(go, p =>
        {
            // The image, the text and the canvas group are all on the description child, so fading
            // DescriptionGroup hides the relic and its text together.
            p.vanitasImage = Build.Child<Image>(description, "Image");
            p.descriptionText = Build.Child<TextMeshProUGUI>(description, "Text");
            p.DescriptionGroup = Build.Add<CanvasGroup>(description);
            // The close prompt listens for "UICancel", the action the test sends through "Cancel".
            p.prompt = Prompt(go, "UICancel");
            // The pop-up listens to the save manager's added-vanitas event, which is how
            // GiveVanitas reaches it.
            p.vanitasAddedGameEvent = GameAssets.SaveGameManager.AddedVanitasItemEvent;
            p.playersSet = GameAssets.Players;
        });
    }

    static readonly EventReference Moving = FMODStandIn.Event("event:/Vanitas/Moving");

    /// <summary>
    /// A stand on the altar at x, showing the relic (with its shake) and carrying it up to a lit
    /// destination; its chain event moves it.
    /// </summary>
    static VanitasStand Stand(float x, VanitasItem item)
    {
        // The altar is a root at height 1 with the stand as its child; the test later expects the
        // stand to end up unparented at the destination.
        var altar = Build.Root("Altar", new Vector3(x, 1f));
        var go = Build.Child(altar, "Stand");
        var relic = Build.Child(go, "Relic");
        var destination = Build.Root("Destination", new Vector3(x, 4f));
        // The destination light starts at intensity 0; the test expects 0.7 once the stand
        // arrives.
        Build.Child<Light2D>(destination, "Light", l => l.intensity = 0f);
        var chain = Build.Add<SimpleEvent>(go);
        var stand = Build.Add<VanitasStand>(go, s =>
        {
            s.item = item;
            // The relic starts gray; the test expects white after the stand reaches its
            // destination.
            s.VanitasRenderer = Build.Add<SpriteRenderer>(relic, r => r.color = Color.gray);
            s.destination = destination.transform;
            s.shake = Build.Add<ShakeTransform>(relic, k =>
            {
                // The shake starts disabled and is expected to be enabled after arrival.
                k.enabled = false;
                k.local = true;
                k.enterIntesity = k.exitIntesity = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            });
            s.movingsound = Moving;
            // vanitaIndex 2 is expected to show up as the "Index" parameter of the moving sound.
            s.vanitaIndex = 2f;
            s.chainEvent = chain;
        });
        // The SimpleEvent on the stand calls MoveToDestination, so calling ChainEvent sets the
        // stand moving.
        EngineStandIn.AddPersistentListener(chain.Event, stand, nameof(VanitasStand.MoveToDestination));
        return stand;
    }

    [Fact]
    public void J29_a_vanitas_given_shows_its_popup_until_cancelled_and_its_stand_carries_it_up()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Build.Scene(() => Popup())();
        // Popup() is invoked inside the scene builder, so the component is looked up afterwards
        // instead of returned.
        var popup = Object.FindObjectOfType<VanitasPopupUI>();
        var input = player.GetComponentInChildren<RewiredInputHandler>();
        // Two frames let the pop-up start before the vanitas is given.
        GameHost.Act("wait 2");

        // As the vanitas conversation of the scene gives it.
        Lua.Run("GiveVanitas()");
        GameHost.Act("wait 8");
        // Eight frames after the gift the pop-up is fully shown with the relic's uiSprite and its
        // description text, and the player's input handler is disabled.
        Assert.Equal(1f, popup.DescriptionGroup.alpha);
        Assert.Same(GameAssets.Vanitas.uiSprite, popup.vanitasImage.sprite);
        Assert.Equal("Vanitas/Start/Description", popup.descriptionText.text);
        Assert.False(input.enabled);
        // A Cancel this early, followed by 20 frames of right input, must neither close the pop-up
        // nor move the player from x 0.
        GameHost.Act("Cancel");
        GameHost.Act("Horizontal 1 20");
        Assert.Equal(1f, popup.DescriptionGroup.alpha);
        Assert.Equal(0f, player.Position.x, 3);
        // After 40 more frames a Cancel closes the pop-up and input is back on.
        GameHost.Act("wait 40");
        GameHost.Act("Cancel");
        Assert.Equal(0f, popup.DescriptionGroup.alpha);
        Assert.True(input.enabled);

        // An asset the player never received, with no dependent items, for the second stand.
        var other = Build.Asset<VanitasItem>("vanitas.other", v => v.dependantItems = new List<CollectableItem>());
        VanitasStand held = null, missing = null;
        Build.Scene(() =>
        {
            held = Stand(3f, GameAssets.Vanitas);
            missing = Stand(5f, other);
            // The trigger at 1.5 lies on the way to the stands and calls ChainEvent on both when
            // entered.
            var trigger = Build.Root("Ending", new Vector3(1.5f, 0f));
            Build.Add<BoxCollider2D>(trigger, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(0.5f, 2f);
                b.offset = new Vector2(0f, 1f);
            });
            var detector = Build.Add<TriggerDetector>(trigger, d => d.TriggerOnEnter = true);
            EngineStandIn.AddPersistentListener(detector.OnEnter, held, nameof(VanitasStand.ChainEvent));
            EngineStandIn.AddPersistentListener(detector.OnEnter, missing, nameof(VanitasStand.ChainEvent));
        })();
        int reached = 0;
        held.DestinationReached.AddListener(() => reached++);
        GameHost.Act("wait 2");
        // The stand whose item the player holds shows its worldSprite, while the stand for the
        // missing item hides its renderer.
        Assert.True(held.VanitasRenderer.gameObject.activeSelf);
        Assert.Same(GameAssets.Vanitas.worldSprite, held.VanitasRenderer.sprite);
        Assert.False(missing.VanitasRenderer.gameObject.activeSelf);

        // Thirty frames of right input walk the player into the trigger, so the held stand is
        // partway between y 1 and 4 with its sound playing.
        GameHost.Act("Horizontal 1 30");
        Assert.True(FMODStandIn.Last(Moving.Path).IsPlaying);
        Assert.Equal(2f, FMODStandIn.Last(Moving.Path).Parameters["Index"]);
        Assert.InRange(held.transform.position.y, 1.01f, 3.99f);
        // After 120 more frames the stand has arrived: DestinationReached fired once, it sits at
        // (3,4), and it has been unparented from its altar.
        GameHost.Act("wait 120");
        Assert.Equal(1, reached);
        Assert.Equal(new Vector3(3f, 4f), held.transform.position);
        Assert.Null(held.transform.parent);
        Assert.True(held.shake.enabled);
        Assert.Equal(Color.white, held.VanitasRenderer.color);
        Assert.Equal(1.4f, held.VanitasRenderer.transform.localScale.x, 3);
        Assert.False(FMODStandIn.Last(Moving.Path).IsPlaying);
        Assert.Equal(0.7f, held.destination.GetComponentInChildren<Light2D>().intensity, 3);
        // The stand for the missing item stays on its altar, and only one moving sound was ever
        // created, the held stand's.
        Assert.Equal(new Vector3(5f, 1f), missing.transform.position);
        Assert.Single(FMODStandIn.Instances, i => i.Path == Moving.Path);
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ the keyhole's door

    static readonly EventReference LampOn = FMODStandIn.Event("event:/Door/LampOn"), LampOff = FMODStandIn.Event("event:/Door/LampOff");

    /// <summary>
    /// A trigger area of the given width and 2 units tall, raised by 1 so it stands on the ground
    /// at y 0.
    /// </summary>
    static GameObject Area(string name, float x, float width)
    {
        var go = Build.Root(name, new Vector3(x, 0f));
        Build.Add<BoxCollider2D>(go, b => { b.isTrigger = true; b.size = new Vector2(width, 2f); b.offset = new Vector2(0f, 1f); });
        return go;
    }

    /// <summary>A lamp of the door (left lit by the scene).</summary>
    static LightBulb Lamp(GameObject door, float y) => Build.Child<LightBulb>(door, "Lamp", l =>
    {
        // The lamp's colour is read from backSprite, which starts with the SpriteRenderer's
        // default colour.
        l.backSprite = Build.Add<SpriteRenderer>(l.gameObject);
        (l.onColor, l.offColor, l.turnOn, l.turnOff) = (Color.yellow, Color.black, LampOn, LampOff);
    });

    /// <summary>A sprite's toolkit (tiled 1x4, scrolling x at speedX) and the controller its events call.</summary>
    static (DV.SpriteToolkit.SpriteToolkit, SpriteToolkitController) Scrolling(GameObject parent, float speedX)
    {
        // The tiling is 1x4 and only the x offset speed is set, so the y speed scale starts at 0
        // until a controller changes it.
        var toolkit = Build.Child<DV.SpriteToolkit.SpriteToolkit>(parent, "Sprite", t => t.setOffsetAndTilingValues(new DV.SpriteToolkit.OffsetAndTiling
        {
            Tiling = new Vector2(1f, 4f),
            OffsetSpeed = new DV.SpriteToolkit.OffsetSpeed { x = new DV.SpriteToolkit.AxisSpeed { Scale = speedX } },
        }));
        return (toolkit, Build.Add<SpriteToolkitController>(toolkit.gameObject, c => c.toolkit = toolkit));
    }

    /// <summary>
    /// One step of a door light sequence: the lamp, the delay before it switches, and whether it
    /// turns on.
    /// </summary>
    static DoorAnimation.LightWait Switch(LightBulb lamp, float delay, bool on) => new DoorAnimation.LightWait { light = lamp, delay = delay, turnOn = on };

    /// <summary>
    /// Returns how many LampOn and LampOff sound instances exist, in that order.
    /// </summary>
    static (int, int) Sounds() => (System.Linq.Enumerable.Count(FMODStandIn.Instances, i => i.Path == LampOn.Path), System.Linq.Enumerable.Count(FMODStandIn.Instances, i => i.Path == LampOff.Path));

    /// <summary>
    /// A lock for the game's key, filtered to events from its own object and listening to both the
    /// used and the added item events.
    /// </summary>
    static WorldItemEvents Lock(GameObject go) => Build.Add<WorldItemEvents>(go, e =>
    {
        e.item = GameAssets.Key;
        e.sourceFilter = go;
        e.itemUsedEvent = GameAssets.SaveGameManager.UsedWorldItemEvent;
        e.itemAddedEvent = GameAssets.SaveGameManager.AddedWorldItemEvent;
    });

    [Fact]
    public void J29_the_key_picked_up_opens_the_keyhole_door_whose_lamps_and_chain_follow_it_open_and_shut()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Door door = null;
        WorldItemEvents keyhole = null, elsewhere = null;
        LightBulb lower = null, upper = null;
        DV.SpriteToolkit.SpriteToolkit chain = null, glow = null;
        Build.Scene(() =>
        {
            var sprite = Build.Child<SpriteRenderer>(Area("Key", 1.5f, 1f), "Sprite");
            Build.Add<ItemInteractable>(sprite.transform.parent.gameObject, i =>
            {
                (i.item, i.itemRenderer) = (GameAssets.Key, sprite);
                // loops -1 repeats the bob forever once played, and autoPlay off keeps it still
                // until the interactable plays it.
                i.itemTween = Build.Add<DOTweenAnimation>(sprite.gameObject, t =>
                {
                    (t.target, t.animationType, t.endValueV3) = (sprite.transform, DOTweenAnimation.AnimationType.LocalMove, new Vector3(0f, 0.2f));
                    (t.loops, t.autoPlay) = (-1, false);
                });
                i.InteractAnimation = new PlayAnimation2D.AnimationRequest { Name = "PickUp", ExitOnFinished = true };
            });

            // The door at x -4: lamps lit in turn while it opens, dark in turn while it closes; its chain scrolls while it moves.
            var doorGo = Build.Root("Door", new Vector3(-4f, 0f));
            var body = Build.Child(doorGo, "Body");
            // The body is on the Ground layer, so it blocks the player when closed.
            body.layer = LayerMask.NameToLayer("Ground");
            Build.Add<BoxCollider2D>(body, b => (b.size, b.offset) = (new Vector2(0.5f, 4f), new Vector2(0f, 2f)));
            // The body is kinematic, so the Door moves it directly; its height is 0 when closed
            // and 4 when open.
            door = Build.Add<Door>(doorGo, d => d.doorBody = Build.Add<Rigidbody2D>(body, r => r.bodyType = RigidbodyType2D.Kinematic));
            var proxy = Build.Add<DoorProxy>(doorGo, p => p.doors.Add(door));
            (lower, upper) = (Lamp(doorGo, 1f), Lamp(doorGo, 3f));
            Build.Add<DoorAnimation>(doorGo, a =>
            {
                a.door = door;
                // Opening lights the lower lamp at once and the upper after 0.5; closing turns
                // them off in reverse order with the same gap.
                a.lightAnimationOpen = new List<DoorAnimation.LightWait> { Switch(lower, 0f, true), Switch(upper, 0.5f, true) };
                a.lightAnimationClose = new List<DoorAnimation.LightWait> { Switch(upper, 0f, false), Switch(lower, 0.5f, false) };
            });
            (chain, var chainControl) = Scrolling(doorGo, 0.1f);
            // The chain scrolls upward with y speed 0.5 while the door opens, stops when it is
            // open, runs at -0.5 while it closes and stops when it is shut.
            EngineStandIn.AddPersistentListener(door.onOppeningStart, chainControl, "SetOffsetSpeedScaleY", 0.5f);
            EngineStandIn.AddPersistentListener(door.onOpen, chainControl, "SetOffsetSpeedScaleY", 0f);
            EngineStandIn.AddPersistentListener(door.onClosingStart, chainControl, "SetOffsetSpeedScaleY", -0.5f);
            EngineStandIn.AddPersistentListener(door.onClosed, chainControl, "SetOffsetSpeedScaleY", 0f);

            // The keyhole at x -2 takes the key instead of its dialogue; its glow shimmers while the key is carried.
            var hole = Area("Keyhole", -2f, 1.5f);
            // Inspection is instant and script controlled, so the dialogue can be skipped when the
            // key is used.
            var inspect = Build.Add<InspectInteractable>(hole, i => (i.instantInteraction, i.type) = (true, InspectInteractable.Type.ScriptControlled));
            var conversation = Build.Add<DialogueSystemTrigger>(hole);
            var trigger = Build.Add<DialogueTrigger>(hole, t => (t.trigger, t.players) = (conversation, GameAssets.Players));
            keyhole = Lock(hole);
            keyhole.disableOnUse = Build.Add<InteractableDialogue>(hole, d =>
                (d.Inspect, d.dialogueTrigger, d.skipDialogueWithItem, d.ItemEvents) = (inspect, trigger, true, keyhole));
            EngineStandIn.AddPersistentListener(keyhole.OnUsed, proxy, nameof(DoorProxy.Open));
            (glow, var glowControl) = Scrolling(hole, 0f);
            // Any added key starts the glow scrolling along x, even if it has not reached the
            // keyhole.
            EngineStandIn.AddPersistentListener(keyhole.OnAdded, glowControl, "SetOffsetSpeedScaleX", 0.5f);
            // A second lock for the same key far away, counting adds and keeping its use left, to
            // show that using the key in one lock does not use up the other.
            elsewhere = Lock(Build.Root("OtherLock", new Vector3(9f, 0f)));

            // Past the door, the way closes it behind the player.
            var detector = Build.Add<TriggerDetector>(Area("Behind", -5.5f, 0.5f), d =>
                (d.TriggerOnEnter, d.FilterByLayer, d.Layer) = (true, true, GameAssets.PlayerLayer));
            EngineStandIn.AddPersistentListener(detector.OnEnter, proxy, nameof(DoorProxy.Close));
        })();
        int addedElsewhere = 0;
        elsewhere.OnAdded.AddListener(() => addedElsewhere++);
        GameHost.Act("wait 2");
        // The lamps the scene left lit go dark with the closed door, silently.
        Assert.Equal((Color.black, Color.black), (lower.backSprite.color, upper.backSprite.color));
        Assert.Equal((0, 0), Sounds());

        // Picking up the key at 1.5 fires the far lock's OnAdded too, since both listen to the
        // same added-item event.
        InteractableTests.WalkTo(player, 1.5f);
        GameHost.Act("Interact");
        GameHost.Act("wait 60");
        Assert.Equal(1, addedElsewhere);
        var shimmer = glow.getOffsetAndTiling();
        // The glow scrolls x at 0.5 with y at 0 and its 1x4 tiling kept, and after those frames
        // its x offset is between 0.2 and 0.3.
        Assert.Equal((0.5f, 0f, new Vector2(1f, 4f)), (shimmer.OffsetSpeed.x.Scale, shimmer.OffsetSpeed.y.Scale, shimmer.Tiling));
        Assert.InRange(shimmer.Offset.x, 0.2f, 0.3f);

        InteractableTests.WalkTo(player, -2f);
        GameHost.Act("Interact");
        // Using the key empties the save's world items, takes the keyhole to 0 uses while the
        // other lock keeps 1, and turns off its inspection.
        Assert.Empty(SaveGameManager.Instance.CurrentSave.worldItems);
        Assert.Equal((0, 1), (keyhole.useTimesLeft, elsewhere.useTimesLeft));
        Assert.False(keyhole.GetComponent<InspectInteractable>().interactableNow);
        // The door is opening: the lower lamp is lit, the upper is still dark, and the chain
        // scrolls y at 0.5 while x keeps its 0.1.
        Assert.Equal(Door.State.Oppening, door.currentState);
        Assert.Equal((Color.yellow, Color.black), (lower.backSprite.color, upper.backSprite.color));
        var moving = chain.getOffsetAndTiling();
        Assert.Equal((0.1f, 0.5f, new Vector2(1f, 4f)), (moving.OffsetSpeed.x.Scale, moving.OffsetSpeed.y.Scale, moving.Tiling));
        GameHost.Act("wait 30");
        Assert.Equal(Color.yellow, upper.backSprite.color);
        // By 30 frames the upper lamp's 0.5 delay has passed, so there are two LampOn sounds and
        // no LampOff.
        Assert.Equal((2, 0), Sounds());
        GameHost.Act("wait 70");
        Assert.Equal(Door.State.Open, door.currentState);
        // Once open, the body has risen to 4, the chain has stopped, and its y offset is between
        // 0.7 and 0.8.
        Assert.Equal(4f, door.doorBody.transform.position.y, 3);
        var open = chain.getOffsetAndTiling();
        Assert.Equal((0.1f, 0f), (open.OffsetSpeed.x.Scale, open.OffsetSpeed.y.Scale));
        Assert.InRange(open.Offset.y, 0.7f, 0.8f);

        // Walking to -5.6 passes the open door and enters the Behind area, which starts closing
        // it.
        InteractableTests.WalkTo(player, -5.6f);
        Assert.Equal(Door.State.Closing, door.currentState);
        // Closing turns the upper lamp off first, so only the lower stays lit and the chain runs
        // at -0.5.
        Assert.Equal((Color.yellow, Color.black), (lower.backSprite.color, upper.backSprite.color));
        Assert.Equal(-0.5f, chain.getOffsetAndTiling().OffsetSpeed.y.Scale);
        GameHost.Act("wait 100");
        Assert.Equal(Door.State.Closed, door.currentState);
        Assert.Equal(0f, door.doorBody.transform.position.y, 3);
        // When shut, both lamps are dark with two on and two off sounds, the chain is still, and
        // the player ended up past the door.
        Assert.Equal((Color.black, (2, 2), 0f), (lower.backSprite.color, Sounds(), chain.getOffsetAndTiling().OffsetSpeed.y.Scale));
        Assert.True(player.Position.x < -5f, $"through the door to x {player.Position.x}");
        TestData.AssertNoErrors();
    }
}
