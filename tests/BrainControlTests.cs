/*
 * Integration tests for devices that hand the player's input to another object and give it back: a
 * platform, a creature, a vehicle, a wagon on a rail and a robot. Each test enters the start
 * scene, builds its devices inside a `Build.Scene` callback that is invoked at once, and walks the
 * player into a trigger area. It then presses interact through `GameHost.Act`, lets a number of
 * frames run, and checks positions, character states, animations and device flags. The helpers
 * build areas, prompts, levers and kinematic bodies that several tests share, and every test ends
 * with `TestData.AssertNoErrors`.
 */
using System.Collections.Generic;
using DV.Events;
using DV.SpriteToolkit;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using PowerTools;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class BrainControlTests
{
    /// <summary>
    /// Enter and exit requests shared by all tests; only the exit requests set ExitOnFinished, and
    /// the lever and sit pairs differ otherwise only in animation name.
    /// </summary>
    static readonly PlayAnimation2D.AnimationRequest LeverEnter = new PlayAnimation2D.AnimationRequest { Name = "LeverEnter" };
    static readonly PlayAnimation2D.AnimationRequest LeverExit = new PlayAnimation2D.AnimationRequest { Name = "LeverExit", ExitOnFinished = true };
    static readonly PlayAnimation2D.AnimationRequest SitEnter = new PlayAnimation2D.AnimationRequest { Name = "SitEnter" };
    static readonly PlayAnimation2D.AnimationRequest SitExit = new PlayAnimation2D.AnimationRequest { Name = "SitExit", ExitOnFinished = true };

    /// <summary>The interaction area of a device, a root at `at` (or a child of `parent`).</summary>
    static GameObject Area(string name, Vector3 at, GameObject parent = null)
    {
        // A root when no parent is given, otherwise a child, which lets the rail put its seat area
        // on the moving wagon.
        var go = parent == null ? Build.Root(name, at) : Build.Child(parent, name, at);
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            // A trigger 1.5 wide and 2 tall, offset up by 1 so it spans from the object's origin
            // to 2 above it.
            b.size = new Vector2(1.5f, 2f);
            b.offset = new Vector2(0f, 1f);
        });
        return go;
    }

    static ActionPrompt Prompt(GameObject parent, string name, string action)
    {
        var go = Build.Child(parent, name);
        // The canvas group sits on the prompt object itself; the lane changer test reads its alpha
        // to tell whether the prompt is showing.
        var group = Build.Add<CanvasGroup>(go);
        return Build.Add<ActionPrompt>(go, p =>
        {
            p.keepSize = false;
            p.Prompt = "[0]";
            // One action per prompt: "interact" for the seat, "up" and "down" for the lane
            // changer.
            p.Actions = new List<string> { action };
            p.canvasGroup = group;
            p.text = Build.Child<TextMeshProUGUI>(go, "Text");
        });
    }

    /// <summary>A lever at `at` handing the player's brain to `controlled` (an ICharacterBrainControlled).</summary>
    static SimpleBrainInteractable Lever(Vector3 at, Component controlled)
    {
        var go = Area("Lever", at);
        return Build.Add<SimpleBrainInteractable>(go, l =>
        {
            // Any component can be passed; the tests pass a BrainControlledPlatform and a
            // FriendlyRobotMachine.
            l.controlledComponent = controlled;
            l.enterRequest = LeverEnter;
            l.exitRequest = LeverExit;
            // The stick sits 0.5 above the area's origin, and the platform test reads its local z
            // rotation to see the lever turn.
            l.leverAnchorTransform = Build.Child(go, "Stick", new Vector3(0f, 0.5f)).transform;
        });
    }

    static T Kinematic<T>(string name, Vector3 at, Vector2 size) where T : Component
    {
        // Builds a kinematic body with a box collider on the Ground layer, the same setup the rail
        // gives its wagon, and adds the requested controller last.
        var go = Build.Root(name, at);
        go.layer = LayerMask.NameToLayer("Ground");
        Build.Add<Rigidbody2D>(go, r => r.bodyType = RigidbodyType2D.Kinematic);
        Build.Add<BoxCollider2D>(go, b => b.size = size);
        return Build.Add<T>(go);
    }

    /// <summary>
    /// Only the first Animator among the actor's children is checked, and only on layer 0.
    /// </summary>
    static bool Playing(CharacterActor actor, string state) => actor.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

    /// <summary>Presses interact as a player does, then lets the frames run.</summary>
    static void Interact(int frames)
    {
        // The frame count decides how much of the enter or exit animation has run before the
        // caller asserts.
        GameHost.Act("Interact");
        GameHost.Act("wait " + frames);
    }

    [Fact]
    public void J24_at_a_lever_the_platform_moves_by_the_players_input_up_to_its_limit_and_interacting_again_gives_control_back()
    {
        var player = PlayerMovementTests.EnterStartScene();
        BrainControlledPlatform platform = null;
        SimpleBrainInteractable lever = null;
        Build.Scene(() =>
        {
            // The platform starts at x -4 with its RightLimit at x -1, so rightward travel should
            // end at exactly -1.
            platform = Kinematic<BrainControlledPlatform>("Platform", new Vector3(-4f, 3.5f), new Vector2(2f, 0.5f));
            platform.RightLimit = Build.Root("RightLimit", new Vector3(-1f, 3.5f)).transform;
            // The lever stands at x 1, and the 10 frames of right input on the next lines walk the
            // player into its area.
            lever = Lever(new Vector3(1f, 0f), platform);
        })();
        GameHost.Act("Horizontal 1 10");
        Interact(60);
        // After 60 frames the player is still in the PlayAnimation2D state, meaning the hand-over
        // has not ended the animation.
        Assert.IsType<PlayAnimation2D>(player.CharacterStateController.CurrentState);
        Assert.True(Playing(player, "LeverEnter"));
        // The lever follows the hand, to its right end.
        Assert.Equal(lever.anchorRightAngle, lever.leverAnchorTransform.localEulerAngles.z, 1);

        // While the platform is steered the player must stay put, so x is compared unchanged after
        // the input.
        float x = player.Position.x;
        GameHost.Act("Horizontal 1 30");
        // Thirty frames of right input carry the platform from -4 to somewhere between -3.1 and
        // -2.6.
        Assert.InRange(platform.transform.position.x, -3.1f, -2.6f);
        Assert.Equal(x, player.Position.x);
        GameHost.Act("Vertical 1 30");
        // No upper limit is set, so vertical input lifts the platform from 3.5 into the 4.2 to 4.8
        // band.
        Assert.InRange(platform.transform.position.y, 4.2f, 4.8f);
        GameHost.Act("Horizontal 1 90");
        // Ninety more frames of right input would pass x -1, but the platform must rest exactly on
        // RightLimit.
        Assert.Equal(-1f, platform.transform.position.x, 3);

        // Given back while steering left: it eases to a stop instead of following.
        RewiredStandIn.SetAxis("move_h", -1f);
        // Twenty frames of left steering first, so the platform is moving when control is given
        // back.
        GameHost.Act("wait 20");
        float steered = platform.transform.position.x;
        Interact(20);
        float left = platform.transform.position.x;
        // During the 20 frames of the exit interaction the platform still travels left, between
        // 0.3 and 1.2 units, while slowing.
        Assert.InRange(left, steered - 1.2f, steered - 0.3f);
        GameHost.Act("wait 30");
        RewiredStandIn.SetAxis("move_h", 0f);
        // With the stick still held left for another 30 frames, the platform must not move: input
        // no longer reaches it.
        Assert.Equal(left, platform.transform.position.x, 1);
        // The stick returns to a rotation of zero once control is released.
        Assert.Equal(0f, lever.leverAnchorTransform.localEulerAngles.z);

        GameHost.Act("wait 20");
        // By now the exit animation has finished and the player is back in normal movement.
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
        x = player.Position.x;
        GameHost.Act("Horizontal 1 30");
        // The player walks again (more than 1.5 units in 30 frames) while the platform stays where
        // it stopped.
        Assert.True(player.Position.x > x + 1.5f, $"x {x} -> {player.Position.x}");
        Assert.Equal(left, platform.transform.position.x, 1);
        TestData.AssertNoErrors();
    }

    /// <summary>A creature standing at `at` whose AI brain takes a connected player's actions, jump excepted.</summary>
    static AIExternalBrainBehaviour Creature(Vector3 at)
    {
        // Builds a minimal 1 by 1 character: its own movement state, an animator under "Graphics",
        // and an AI brain that starts on the idle behaviour. The external behaviour returned here
        // takes over only once the seat connects it. It waits 0.5 s to connect and to disconnect,
        // skips the "jump" action, and returns the brain to the idle behaviour on disconnect.
        var go = Build.Root("Creature", at);
        Build.Add<CharacterBody>(go, b =>
        {
            b.is2D = true;
            b.bodySize = new Vector2(1f, 1f);
        });
        Build.Add<CharacterActor>(go);
        Build.Add<MaterialController>(go);
        Build.Add<Animator>(Build.Child(go, "Graphics"));
        var normal = Build.Add<NormalMovement2D>(go, n => n.movementParameters = Build.Asset<NormalMovementParameters>("CreatureMovement"));
        // The state controller is given the normal movement state so the creature starts able to
        // walk.
        Build.Add<CharacterStateController>(go, c => c.currentState = normal);
        var idle = Build.Add<AIIdleBehaviour>(go);
        var external = Build.Add<AIExternalBrainBehaviour>(go, e =>
        {
            e.connectionDelay = 0.5f;
            e.disconnectionDelay = 0.5f;
            e.ActionsToSkip = new List<string> { "jump" };
            e.disconnectToBehaviour = idle;
        });
        // The brain's AI behaviour is idle, not the external one; the seat test checks the switch
        // to the external behaviour and back.
        Build.Add<CharacterBrain>(go, b =>
        {
            b.isAI = true;
            b.aiBehaviour = idle;
        });
        return external;
    }

    [Fact]
    public void Sitting_in_the_seat_hands_the_players_actions_but_jump_to_the_creature_and_getting_up_hands_it_back_to_its_own_behaviour()
    {
        var player = PlayerMovementTests.EnterStartScene();
        AIExternalBrainBehaviour creature = null;
        BrainControlInteractable seat = null;
        Build.Scene(() =>
        {
            creature = Creature(new Vector3(-4f, 0f));
            var go = Area("Seat", new Vector3(1f, 0f));
            seat = Build.Add<BrainControlInteractable>(go, s =>
            {
                s.externalBrain = creature;
                // The seat adds its own 0.5 s delay before control passes to the creature.
                s.delayToControl = 0.5f;
                s.enterRequest = SitEnter;
                s.exitRequest = SitExit;
                s.prompt = Prompt(go, "Prompt", "interact");
            });
        })();
        var body = creature.CharacterActor;
        GameHost.Act("Horizontal 1 10");
        Interact(30);
        // After 30 frames the creature is still Connecting; the next 30 frames bring it to
        // Connected.
        Assert.Equal(AIExternalBrainBehaviour.State.Connecting, creature.currentState);
        GameHost.Act("wait 30");
        Assert.Equal(AIExternalBrainBehaviour.State.Connected, creature.currentState);
        // Once connected, the creature's brain reports the external behaviour as its current AI
        // behaviour.
        Assert.Same(creature, body.CharacterBrain.getCurrentAIBehaviour());

        float x = player.Position.x;
        RewiredStandIn.SetAxis("move_h", -1f);
        // Jump is held while steering left. The creature must end up past x -5.5 from its start at
        // -4, but stay at y 0 because "jump" is skipped. The player must not move.
        GameHost.Act("Jump 20");
        GameHost.Act("wait 10");
        Assert.True(body.Position.x < -5.5f, $"creature x {body.Position.x}");
        Assert.Equal(0f, body.Position.y);
        Assert.Equal(x, player.Position.x);

        RewiredStandIn.SetAxis("move_h", 0f);
        // The player gets up; 35 frames later the creature is Disconnected and its brain is back
        // on AIIdleBehaviour.
        Interact(35);
        Assert.Equal(AIExternalBrainBehaviour.State.Disconnected, creature.currentState);
        Assert.IsType<AIIdleBehaviour>(body.CharacterBrain.getCurrentAIBehaviour());
        float stopped = body.Position.x;
        GameHost.Act("wait 60");
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
        // After the sit-exit animation the seat accepts interaction again.
        Assert.True(seat.interactableNow);
        GameHost.Act("Horizontal -1 30");
        // The player's walk left no longer moves the creature, which stays where it stopped.
        Assert.Equal(stopped, body.Position.x, 2);
        Assert.True(player.Position.x < x - 1.5f, $"x {x} -> {player.Position.x}");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Leaving_a_moving_vehicle_stops_it_where_it_is()
    {
        var player = PlayerMovementTests.EnterStartScene();
        InputControlledPlatform vehicle = null;
        Build.Scene(() =>
        {
            // The same kinematic platform helper, this time with an InputControlledPlatform, and a
            // seat with no prompt.
            vehicle = Kinematic<InputControlledPlatform>("Vehicle", new Vector3(-4f, 3.5f), new Vector2(2f, 0.5f));
            Build.Add<VehicleInteractable>(Area("VehicleSeat", new Vector3(1f, 0f)), v =>
            {
                v.vehicle = vehicle;
                v.delayToControl = 0.5f;
                v.enterRequest = SitEnter;
                v.exitRequest = SitExit;
            });
        })();
        GameHost.Act("Horizontal 1 10");
        Interact(40);
        // After 40 frames the vehicle is driven by the player's own brain.
        Assert.Same(player.CharacterBrain, vehicle.Brain);

        RewiredStandIn.SetAxis("move_h", -1f);
        GameHost.Act("wait 30");
        Assert.True(vehicle.transform.position.x < -4.8f, $"vehicle x {vehicle.transform.position.x}");
        // Leaving after a single frame, while the vehicle is still moving left.
        Interact(1);
        float left = vehicle.transform.position.x;
        GameHost.Act("wait 30");
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.Null(vehicle.Brain);
        // Unlike the brain-controlled platform, which eases to a stop, the vehicle must hold its
        // position to three decimals even with the stick still held left.
        Assert.Equal(left, vehicle.transform.position.x, 3);
        TestData.AssertNoErrors();
    }

    static InteractionHighlight Highlight(GameObject parent)
    {
        var go = Build.Child(parent, "Highlight");
        var sprite = Build.Add<SpriteRenderer>(go);
        // The highlight animates a default "Glow" clip and is also given an "Interacted" clip;
        // only the wagon's seat gets a highlight.
        var animator = Build.Add<SimpleSpriteAnimator>(go, a => a.defaultAnim = new AnimationClip { name = "Glow" });
        return Build.Add<InteractionHighlight>(go, h =>
        {
            h.sprite = sprite;
            h.simpleSpriteAnimator = animator;
            h.interactedClip = new AnimationClip { name = "Interacted" };
        });
    }

    /// <summary>
    /// A wagon on its rail starting at `at` (its top 0.25 above): the seat on it, its lanes 1.5 apart, its
    /// speed points (the second shows the lane changer's prompts, the third switches it and sends the
    /// wagon up a lane), its end where the wagon is moved to and the rail drops away.
    /// </summary>
    static (AutoRailPlatform, LaneChanger) Rail(Vector3 at)
    {
        // Builds the wagon as a kinematic Ground-layer child of the rail root, with a trigger hull
        // 0.4 below it that serves as the harm detector. The seat area sits on the wagon's top,
        // with its lever wired to the rail. The lane changer stands 6 units to the right and shows
        // two tinted lanes and two prompts. The speed points are children of the root, so their
        // world positions shift with `at`.
        var root = Build.Root("Rail", at);
        var wagon = Build.Child(root, "Wagon");
        wagon.layer = LayerMask.NameToLayer("Ground");
        Build.Add<Rigidbody2D>(wagon, r => r.bodyType = RigidbodyType2D.Kinematic);
        Build.Add<BoxCollider2D>(wagon, b => b.size = new Vector2(2f, 0.5f));
        var hull = Build.Child(wagon, "Hull", new Vector3(0f, -0.4f));
        Build.Add<BoxCollider2D>(hull, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(2f, 0.3f);
        });
        var seat = Area("Seat", new Vector3(0f, 0.25f), wagon);
        var lever = Build.Add<SimpleBrainInteractable>(seat, l =>
        {
            l.enterRequest = SitEnter;
            l.exitRequest = SitExit;
            l.highLight = Highlight(seat);
            // The wagon's seat cannot be left by interacting; the ride test checks that the player
            // stays in the animation state mid-ride.
            l.canExitInteraction = false;
        });
        var lanes = Build.Child(root, "LaneChanger", new Vector3(6f, 0f));
        SpriteRendererTinter Tinter(string name) => Build.Child<SpriteRendererTinter>(lanes, name, t =>
        {
            Build.Add<SpriteRenderer>(t.gameObject);
            // Each lane starts from two colours, and the ride test expects the top lane to show
            // green (the second) once the changer is activated.
            t.colors = new List<Color> { Color.gray, Color.green };
        });
        var changer = Build.Add<LaneChanger>(lanes, l =>
        {
            l.TopTinter = Tinter("TopLane");
            l.BottomTinter = Tinter("BottomLane");
            l.TopPrompt = Prompt(lanes, "TopPrompt", "up");
            l.BottomPrompt = Prompt(lanes, "BottomPrompt", "down");
        });
        // UpLimit is 1.5 above the root, the lane the third speed point sends the wagon to; the
        // crash test moves it to make a single-lane rail.
        var up = Build.Child(root, "UpLimit", new Vector3(0f, 1.5f)).transform;
        AutoRailPlatform.SpeedPoint Point(float x, float speed, Transform lane = null) => new AutoRailPlatform.SpeedPoint
        {
            point = Build.Child(root, "Speed" + x, new Vector3(x, 0f)).transform,
            parameters = new AutoRailPlatform.SpeedParameters { horizontalSpeed = speed },
            YDestination = lane,
            OnStepCrossed = new UnityEvent(),
        };
        var rail = Build.Add<AutoRailPlatform>(wagon, r =>
        {
            r.UpLimit = up;
            r.DownLimit = Build.Child(root, "DownLimit").transform;
            r.HarmDetector = Build.Add<HarmDetector>(hull);
            r.interactable = lever;
            r.Wagon = wagon.transform;
            // At local x 14 the destination lies at world x 12 for the root at -2 used by both
            // tests, the value the ride test expects at the end.
            r.WagonDestination = Build.Child(root, "WagonDestination", new Vector3(14f, 0f)).transform;
            r.Rail = Build.Child(root, "Track").transform;
            // The track is moved 2 down at the end, which the ride test reads back as the Track's
            // local y of -2.
            r.RailDestination = Build.Child(root, "TrackDestination", new Vector3(0f, -2f)).transform;
            r.EngineParticles = Build.Child<ParticleSystem>(wagon, "Engine");
            // Speeds 3, 4, 2 and 0 at local x 0, 4, 9 and 12; only the third point carries a lane
            // destination.
            r.SpeedPoints = new List<AutoRailPlatform.SpeedPoint> { Point(0f, 3f), Point(4f, 4f), Point(9f, 2f, up), Point(12f, 0f) };
        });
        // The lever and the rail refer to each other, so the lever's target can only be set after
        // the rail exists.
        lever.controlledComponent = rail;
        // Persistent listeners: crossing the second point shows the changer's prompts, and
        // crossing the third activates it.
        EngineStandIn.AddPersistentListener(rail.SpeedPoints[1].OnStepCrossed, changer, nameof(LaneChanger.ShowPrompts));
        EngineStandIn.AddPersistentListener(rail.SpeedPoints[2].OnStepCrossed, changer, nameof(LaneChanger.Activate));
        return (rail, changer);
    }

    [Fact]
    public void On_the_wagon_the_rail_carries_the_player_through_the_lane_changer_to_its_end_where_the_seat_can_be_left()
    {
        var player = PlayerMovementTests.EnterStartScene();
        AutoRailPlatform rail = null;
        LaneChanger changer = null;
        // The root is at (-2, 1.25), so the wagon's top, and the seat, are at y 1.5.
        Build.Scene(() => (rail, changer) = Rail(new Vector3(-2f, 1.25f)))();
        // Up onto the wagon.
        RewiredStandIn.Press("jump");
        GameHost.Act("wait 10");
        GameHost.Act("Horizontal -1 12");
        RewiredStandIn.Release("jump");
        GameHost.Act("wait 30");
        Assert.Equal(rail.gameObject, player.GroundObject);

        Interact(60);
        // Right after sitting down the wagon has not yet left x -2.
        Assert.Equal(-2f, rail.transform.position.x, 1);
        // The stick is ignored for the first moments of the ride.
        GameHost.Act("Vertical 1 60");
        // The up input over these 60 frames leaves the wagon's height unchanged while it runs
        // right past x 0, carrying the player with it.
        Assert.Equal(1.25f, rail.transform.position.y, 2);
        Assert.True(rail.transform.position.x > 0f, $"wagon x {rail.transform.position.x}");
        Assert.Equal(rail.transform.position.x, player.Position.x, 0);
        GameHost.Act("wait 50");
        // Past the second speed point the top prompt is visible, but the changer is not yet
        // activated.
        Assert.True(changer.TopPrompt.canvasGroup.alpha > 0.5f, $"alpha {changer.TopPrompt.canvasGroup.alpha}");
        Assert.False(changer.activated);
        // Interacting mid-ride does not release the player, because the seat cannot be exited.
        Interact(60);
        Assert.IsType<PlayAnimation2D>(player.CharacterStateController.CurrentState);

        GameHost.Act("wait 120");
        // After the third point the changer is activated and the top lane shows green. The wagon
        // has been moved to x 12, the track has dropped, and the seat can be used again.
        Assert.True(changer.activated);
        Assert.Equal(Color.green, changer.TopTinter.GetComponent<SpriteRenderer>().color);
        Assert.Equal(12f, rail.transform.position.x, 2);
        Assert.Equal(-2f, rail.transform.parent.Find("Track").localPosition.y, 2);
        Assert.True(rail.interactable.interactableNow);

        Interact(60);
        // The final interaction returns the player to normal movement.
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_wagon_crashed_on_its_top_lane_is_destroyed_once_however_often_it_is_hit_after()
    {
        PlayerMovementTests.EnterStartScene();
        AutoRailPlatform rail = null;
        Build.Scene(() => (rail, _) = Rail(new Vector3(-2f, 1.25f)))();
        // A rail of one lane: the wagon runs at its top.
        rail.UpLimit.position = rail.transform.position;
        int destroyed = 0;
        // Counts how often the wagon's destroyed event fires.
        rail.WagonDestoyed.AddListener(() => destroyed++);
        RewiredStandIn.Press("jump");
        GameHost.Act("wait 10");
        GameHost.Act("Horizontal -1 12");
        RewiredStandIn.Release("jump");
        GameHost.Act("wait 30");
        Interact(60);

        // Sparks hit its hull: it crashes; a later hit does not destroy it again.
        Harm2D sparks = null;
        // A harm area 4 by 2 is built at the hull's position, so it overlaps the hull's trigger
        // once it exists.
        Build.Scene(() => sparks = Bosses.Harm(Build.Root("Sparks", rail.HarmDetector.transform.position), "Sparks", Vector3.zero, new Vector2(4f, 2f), Harm2D.HarmType.Hit, true))();
        GameHost.Act("wait 10");
        Assert.Equal(1, destroyed);
        // Switching the harm on again must not raise the destroyed event a second time.
        sparks.setHarming(true);
        GameHost.Act("wait 10");
        Assert.Equal(1, destroyed);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// The friendly robot at `at`: its body slides between three positions (listed right to left), its arm
    /// punches out as far as the attack was held, its hard hit stretched with it.
    /// </summary>
    static FriendlyRobotMachine Robot(Vector3 at)
    {
        var go = Build.Root("Robot", at);
        var body = Build.Child(go, "Body");
        var arm = Build.Child(body, "Arm", new Vector3(1f, 1f));
        var hit = Build.Child(arm, "HardHit");
        var hitArea = Build.Add<BoxCollider2D>(hit, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1.5f, 1f);
        });
        Build.Add<SpriteRenderer>(arm);
        return Build.Add<FriendlyRobotMachine>(go, r =>
        {
            r.Positions = new List<Transform>
            {
                Build.Child(go, "Right").transform,
                Build.Child(go, "Middle", new Vector3(-3f, 0f)).transform,
                Build.Child(go, "Left", new Vector3(-6f, 0f)).transform,
            };
            r.RobotBody = body.transform;
            r.Arm = arm;
            r.ArmShake = Build.Add<ShakeTransform>(arm);
            // The robot's hit is of the DeadlyHit type.
            r.HardHit = Build.Add<Harm2D>(hit, h => h.harmType = Harm2D.HarmType.DeadlyHit);
            r.HardHitCollider = hitArea;
            r.toolkitReferences = new List<SpriteToolkitReference> { Build.Add<SpriteToolkitReference>(arm) };
            r.HarmingProfile = Build.Asset<SpriteToolkitProfile>("RobotHarming");
            r.particles = Build.Child<ParticleSystem>(arm, "Sparks");
            r.attackSpeed = 10f;
            r.returnSpeed = 2f;
            r.moving = FMODStandIn.Event("event:/Robot/Move");
            r.charging = FMODStandIn.Event("event:/Robot/Charge");
            r.attack = FMODStandIn.Event("event:/Robot/Punch");
        });
    }

    [Fact]
    public void The_robot_steps_between_its_places_and_punches_as_far_as_the_attack_was_held_also_when_control_is_given_back_mid_charge()
    {
        PlayerMovementTests.EnterStartScene();
        FriendlyRobotMachine robot = null;
        Build.Scene(() =>
        {
            robot = Robot(new Vector3(-5f, 0f));
            Lever(new Vector3(1f, 0f), robot);
        })();
        var arm = robot.Arm.transform;
        GameHost.Act("Horizontal 1 10");
        Interact(70);
        // The robot starts at its right-most position, so right input leaves the body at -5.
        GameHost.Act("Horizontal 1 2");
        Assert.Equal(-5f, robot.RobotBody.position.x);
        // A 2-frame left pulse moves the body one position, from -5 to the middle position at -8.
        GameHost.Act("Horizontal -1 2");
        GameHost.Act("wait 70");
        Assert.Equal(-8f, robot.RobotBody.position.x, 2);

        RewiredStandIn.Press("attack");
        GameHost.Act("wait 60");
        Assert.True(FMODStandIn.Last("event:/Robot/Charge").IsPlaying);
        // While charging, the harming profile's colour contribution lies between 0.4 and 0.7, and
        // the hit is not yet harmful.
        Assert.InRange(robot.HarmingProfile.colorReplacement.Contribution, 0.4f, 0.7f);
        Assert.False(robot.HardHit.Harming);
        RewiredStandIn.Release("attack");
        GameHost.Act("wait 10");
        // Releasing attack starts the punch: the hit harms, its collider is on, and the charge
        // sound has stopped.
        Assert.True(robot.HardHit.Harming && robot.HardHitCollider.enabled);
        Assert.False(FMODStandIn.Last("event:/Robot/Charge").IsPlaying);
        // Held 1 s of the 3 s range: a reach of 1.67 from where the charge had pulled the arm back.
        Assert.InRange(arm.localPosition.x, -0.45f, -0.2f);
        // The hard hit is stretched along x to between 2 and 2.12 during the punch.
        Assert.InRange(robot.HardHit.transform.localScale.x, 2f, 2.12f);
        GameHost.Act("wait 60");
        Assert.False(robot.HardHit.Harming);
        // Sixty frames later the punch is over and the arm is back at its built local x of 1.
        Assert.Equal(1f, arm.localPosition.x, 2);

        RewiredStandIn.Press("attack");
        GameHost.Act("wait 30");
        // Control is given back 30 frames into a new charge while attack is still held.
        Interact(3);
        Assert.True(robot.HardHit.Harming, "the charge ends as the robot loses its driver");
        RewiredStandIn.Release("attack");
        TestData.AssertNoErrors();
    }
}
