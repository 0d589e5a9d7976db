using System.Collections.Generic;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Rewired;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's states for objects of a room (jobs J16-J19): dragging a crate, floating in an updraft,
/// blown away by a gale, the wind, swimming, dashing. Each room is built beside the start scene's player.
/// </summary>
public class MovementStateTests
{
    static CharacterState State(CharacterActor player) => player.CharacterStateController.CurrentState;

    /// <summary>Steps frames until the player's state is of type T (at most `frames`).</summary>
    static void StepUntil<T>(CharacterActor player, int frames)
    {
        for (int i = 0; i < frames && State(player).GetType() != typeof(T); i++) EngineStandIn.Step(1);
        Assert.IsType<T>(State(player));
    }

    // ------------------------------------------------------------------ J16 push and pull

    /// <summary>
    /// A crate standing on the ground at x with a grab trigger on each face (the Draggable on its left
    /// face tells that the crate is on the player's right), each with the grab prompt, and a wheel
    /// turned by the crate's body, with dust on both sides and their sound.
    /// </summary>
    static (Rigidbody2D body, Draggable right, DraggableWheel wheel) Crate(float x)
    {
        Rigidbody2D body = null;
        Draggable left = null, right = null;
        DraggableWheel wheel = null;
        Build.Scene(() =>
        {
            var crate = Build.Root("Crate", new Vector3(x, 0f));
            body = Build.Add<Rigidbody2D>(crate, r => r.freezeRotation = true);
            Build.Add<BoxCollider2D>(crate, b =>
            {
                b.size = new Vector2(1.5f, 1.5f);
                b.offset = new Vector2(0f, 0.75f);
            });
            var movement = Build.Add<FMODMovementPlayer>(crate);
            left = Face(crate, "Grab Left", -1f, Draggable.Side.Right, body, movement);
            right = Face(crate, "Grab Right", 1f, Draggable.Side.Left, body, movement);
            left.other = right;
            right.other = left;
            wheel = Build.Child<DraggableWheel>(crate, "Wheel", w =>
            {
                w.rgbd2D = body;
                w.radius = 0.5f;
                w.leftDown = Build.Child<ParticleSystem>(crate, "Dust Left");
                w.rightUp = Build.Child<ParticleSystem>(crate, "Dust Right");
                w.particlesSound = FMODStandIn.Event("event:/Props/CrateWheel");
            });
        })();
        return (body, right, wheel);
    }

    /// <summary>
    /// A grab trigger reaching 1.5 out from a face of the crate, the grab point at the face's middle;
    /// its interactable shows the grab prompt while the player is in it.
    /// </summary>
    static Draggable Face(GameObject crate, string name, float sign, Draggable.Side side, Rigidbody2D body, FMODMovementPlayer movement)
    {
        var face = Build.Child(crate, name, new Vector3(sign * 0.75f, 0.75f));
        Build.Add<BoxCollider2D>(face, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1.5f, 1.5f);
            b.offset = new Vector2(sign * 0.75f, 0f);
        });
        var promptObject = Build.Child(face, "Prompt", new Vector3(0f, 1.5f));
        var group = Build.Add<CanvasGroup>(promptObject, g => g.alpha = 0f);
        var prompt = Build.Add<ActionPrompt>(promptObject, p =>
        {
            p.Prompt = "[0]";
            p.Actions = new List<string> { "pullpush" };
            p.canvasGroup = group;
            p.text = Build.Child<TextMeshProUGUI>(promptObject, "Text");
        });
        Build.Add<DraggableInteractable>(face, i => i.prompt = prompt);
        return Build.Add<Draggable>(face, d =>
        {
            d.side = side;
            d.rigidbody2D = body;
            d.grabPosition = face.transform;
            d.movementPlayer = movement;
            d.prompt = prompt;
        });
    }

    [Fact]
    public void J16_grabbing_a_crate_and_walking_drags_it_along_and_turns_its_wheel()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var (crate, _, wheel) = Crate(3f);
        var prompt = GameObject.Find("Crate/Grab Left/Prompt").GetComponent<CanvasGroup>();
        // Walked up to the crate's left face: its grab prompt fades in.
        GameHost.Act("Horizontal 1 20");
        GameHost.Act("wait 30");
        Assert.Equal(1f, prompt.alpha);

        RewiredStandIn.Press("pullpush");
        GameHost.Act("wait 2");
        Assert.IsType<PushPull2D>(State(player));
        // Placed its half width and distanceToBox (1) off the grab point, the left face at x 2.25.
        Assert.Equal(0.85f, player.Position.x, 2);
        float offset = crate.position.x - player.Position.x;

        GameHost.Act("Horizontal -1 40");
        Assert.True(player.Position.x < -1.5f, $"x {player.Position.x}");
        Assert.InRange(crate.position.x - player.Position.x, offset - 0.2f, offset + 0.2f);
        // Rolled 2.6 to the left on a 0.5 radius: about 300° counterclockwise.
        float rolled = wheel.transform.eulerAngles.z;
        Assert.InRange(rolled, 270f, 330f);

        // Pushed right faster than the wheel's limit (3): its dust and their sound last the push.
        RewiredStandIn.SetAxis("move_h", 1f);
        GameHost.Act("wait 30");
        Assert.True(wheel.leftDown.isPlaying);
        Assert.True(FMODStandIn.Last("event:/Props/CrateWheel").IsPlaying);
        GameHost.Act("wait 10");
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.True(crate.position.x > 2f, $"crate {crate.position.x}");
        Assert.InRange(crate.position.x - player.Position.x, offset - 0.2f, offset + 0.2f);
        // Hidden while the crate is held.
        Assert.Equal(0f, prompt.alpha);

        RewiredStandIn.Release("pullpush");
        GameHost.Act("wait 2");
        Assert.IsType<NormalMovement2D>(State(player));
        // Let go, the crate slides on with its friction back and stops, and so do the dust and its sound.
        GameHost.Act("wait 60");
        Assert.Equal(0f, crate.velocity.x);
        Assert.False(FMODStandIn.Last("event:/Props/CrateWheel").IsPlaying);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J16_letting_go_of_a_crate_gives_back_the_run_speed_of_a_movement_asset_shared_with_walking()
    {
        var player = PlayerMovementTests.EnterStartScene();
        // The drag state on the walking state's asset (run 10, walk 6).
        player.GetComponent<PushPull2D>().movementParameters = GameAssets.MovementParameters;
        Crate(-1.5f);
        GameHost.Act("wait 2");
        RewiredStandIn.Press("pullpush");
        GameHost.Act("wait 2");
        Assert.IsType<PushPull2D>(State(player));

        RewiredStandIn.Release("pullpush");
        GameHost.Act("wait 2");
        Assert.IsType<NormalMovement2D>(State(player));
        Assert.Equal(10f, GameAssets.MovementParameters.planarMovementParameters.boostSpeedLimit);
        Assert.Equal(6f, GameAssets.MovementParameters.planarMovementParameters.baseSpeedLimit);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J16_facing_away_grabs_for_a_pull_the_crate_sets_the_drag_speed_and_a_stuck_crate_is_let_go()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var (crate, right, _) = Crate(-1.5f);
        var animator = player.GetComponentInChildren<Animator>();

        // Standing in the right face's trigger, facing right, away from the crate.
        GameHost.Act("wait 2");
        RewiredStandIn.Press("pullpush");
        GameHost.Act("wait 2");
        Assert.IsType<PushPull2D>(State(player));
        Assert.Equal(0.65f, player.Position.x, 2);
        Assert.Equal(1, MediaStandIn.TriggerCount(animator, "StartPulling"));
        Assert.False(animator.GetBool("IsGrabbingRight"));
        Assert.True(player.Forward.x < 0f, "turned to the crate");

        // A crate at half speed is pulled at half the drag speed (4).
        right.setMultiplier(0.5f);
        RewiredStandIn.SetAxis("move_h", 1f);
        GameHost.Act("wait 30");
        float x = crate.position.x;
        GameHost.Act("wait 30");
        Assert.Equal(1f, crate.position.x - x, 1);

        right.setMultiplier(0f);
        GameHost.Act("wait 2");
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.IsType<NormalMovement2D>(State(player));
        Assert.False(right.beingDragged);
        RewiredStandIn.Release("pullpush");
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ J17 wind

    /// <summary>An updraft 3 wide and 8 high rising from the ground at x (the area makes its own trigger box).</summary>
    static FloatArea Updraft(float x)
    {
        FloatArea area = null;
        Build.Scene(() => area = Build.Add<FloatArea>(Build.Root("Updraft", new Vector3(x, 0f)), a =>
        {
            a.width = 3f;
            a.height = 8f;
            a.BottomHeight = 2f;
            a.TopHeight = 3f;
            // Strongest at the base, fading out at the top.
            a.BottomIntensity = AnimationCurve.Linear(0f, 1f, 1f, 0.5f);
            a.TopIntensity = AnimationCurve.Linear(0f, 0f, 1f, 0.5f);
            a.startWindLoop = FMODStandIn.Event("event:/Ambient/Updraft");
        }))();
        return area;
    }

    /// <summary>Walks into the updraft at x 2 and jumps, holding jump; returns when the jump's fall turned into floating.</summary>
    static void JumpIntoUpdraft(CharacterActor player)
    {
        GameHost.Act("Horizontal 1 20");
        RewiredStandIn.Press("jump");
        StepUntil<Float2D>(player, 60);
    }

    [Fact]
    public void J17_holding_jump_in_an_updraft_floats_the_player_up()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Updraft(2f);
        JumpIntoUpdraft(player);
        Assert.InRange(player.Position.y, 1.5f, 2.5f);

        float top = 0f, fastest = 0f;
        for (int i = 0; i < 100; i++)
        {
            EngineStandIn.Step(1);
            top = Mathf.Max(top, player.Position.y);
            fastest = Mathf.Max(fastest, player.Velocity.magnitude);
        }
        Assert.IsType<Float2D>(State(player));
        Assert.True(top > 7f, $"top {top}");
        Assert.InRange(fastest, 4.9f, 5.01f);

        RewiredStandIn.Release("jump");
        GameHost.Act("wait 2");
        Assert.IsType<NormalMovement2D>(State(player));
        GameHost.Act("wait 60");
        Assert.True(player.IsGrounded);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J17_an_updraft_turned_off_drops_the_player_and_turned_on_catches_it_again()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var area = Updraft(2f);
        JumpIntoUpdraft(player);
        GameHost.Act("wait 60");

        area.SetActiveTo(false);
        GameHost.Act("wait 2");
        Assert.IsType<NormalMovement2D>(State(player));
        GameHost.Act("wait 30");
        Assert.True(player.Velocity.y < -2f, $"falls at {player.Velocity.y}");
        Assert.IsType<NormalMovement2D>(State(player));

        // Falling with jump held, caught again.
        area.SetActiveTo(true);
        GameHost.Act("wait 2");
        Assert.IsType<Float2D>(State(player));
        RewiredStandIn.Release("jump");
        TestData.AssertNoErrors();
    }

    /// <summary>A gale over the ground from x -11 to -5, blowing right from a fan at x -12.</summary>
    static FlyAwayZone Gale()
    {
        FlyAwayZone zone = null;
        Build.Scene(() =>
        {
            var fan = Build.Root("Fan", new Vector3(-12f, 1f));
            var gale = Build.Root("Gale", new Vector3(-8f, 2f));
            Build.Add<BoxCollider2D>(gale, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(6f, 4f);
            });
            zone = Build.Add<FlyAwayZone>(gale, z =>
            {
                z.origin = fan.transform;
                z.flyIntensity = -60f;
            });
        })();
        return zone;
    }

    /// <summary>A shelter from the gale over its right end, from x -7 to -4.</summary>
    static FlyAwayProtection Shelter()
    {
        FlyAwayProtection shelter = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Shelter", new Vector3(-5.5f, 1f));
            Build.Add<BoxCollider2D>(go, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(3f, 2f);
            });
            shelter = Build.Add<FlyAwayProtection>(go);
        })();
        return shelter;
    }

    [Fact]
    public void J17_walking_into_a_gale_blows_the_player_back_out_of_it()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var zone = Gale();
        int flights = 0;
        zone.onFlyAway.AddListener(() => flights++);

        RewiredStandIn.SetAxis("move_h", -1f);
        StepUntil<FlyingAway2D>(player, 60);
        float deepest = player.Position.x;
        float fastest = 0f;
        for (int i = 0; i < 20; i++)
        {
            EngineStandIn.Step(1);
            deepest = Mathf.Min(deepest, player.Position.x);
            fastest = Mathf.Max(fastest, player.Velocity.x);
        }
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.Equal(1, flights);
        // Walking left into it, pushed right: the input counts for nothing.
        Assert.True(fastest > 2f, $"pushed at {fastest}");
        Assert.True(deepest > -5.5f, $"got to {deepest}");

        // Blown out of the gale, stopped, back on its feet a quarter of a second later.
        GameHost.Act("wait 40");
        Assert.IsType<NormalMovement2D>(State(player));
        Assert.True(player.Position.x - 0.4f > -5f, $"x {player.Position.x}");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J17_an_active_shelter_keeps_the_gale_off()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Gale();
        var shelter = Shelter();

        // Under the shelter the gale's right end is walked through.
        GameHost.Act("Horizontal -1 70");
        Assert.IsType<NormalMovement2D>(State(player));
        Assert.InRange(player.Position.x, -7f, -5.5f);

        shelter.SetActiveTo(false);
        GameHost.Act("wait 2");
        Assert.IsType<FlyingAway2D>(State(player));

        // Sheltered again while blown: the push stops and the state ends.
        GameHost.Act("wait 5");
        shelter.SetActiveTo(true);
        GameHost.Act("wait 40");
        Assert.IsType<NormalMovement2D>(State(player));
        Assert.Equal(0f, player.Velocity.x);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J17_the_wind_pushes_loose_bodies_and_sways_grass_until_a_calm_overrides_it()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Rigidbody2D leaf = null;
        Transform blade = null;
        SpringControlWindOverride cover = null;
        Build.Scene(() =>
        {
            Build.Add<Wind>(Build.Root("Wind"));
            var calm = Build.Add<Wind>(Build.Root("Calm"), w =>
            {
                w.isGlobal = false;
                w.active = false;
            });
            var l = Build.Root("Leaf", new Vector3(-3f, 3f));
            leaf = Build.Add<Rigidbody2D>(l, r => r.gravityScale = 0f);
            Build.Add<BoxCollider2D>(l, b => b.size = new Vector2(0.2f, 0.2f));
            Build.Add<WindRigidbodyIncluencer>(l);

            // A tuft of grass at x 2 (its sound on the tuft), bent by wind and by whoever walks through.
            var grass = Build.Root("Grass", new Vector3(2f, 0f));
            cover = Build.Add<SpringControlWindOverride>(grass, o => o.windOverride = calm);
            var tuft = Build.Child(grass, "Tuft");
            Build.Add<FMODSimpleSoundEffect>(tuft);
            var spring = Build.Child(tuft, "Spring");
            var trigger = Build.Add<BoxCollider2D>(spring, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(1f, 1f);
                b.offset = new Vector2(0f, 0.5f);
            });
            blade = Build.Child(spring, "Blade").transform;
            Build.Add<SpringControl>(spring, s =>
            {
                s.controlledTransform = blade;
                s.collider = trigger;
                s.spring = new SpringControl.Spring { dampening = 6f, tension = 2f };
                s.springRandomness = 0f;
            });
        })();

        GameHost.Act("wait 60");
        Assert.True(leaf.velocity.x > 1f, $"leaf {leaf.velocity}");
        Assert.InRange(blade.localEulerAngles.z, 20f, 90f);

        cover.Override();
        GameHost.Act("wait 150");
        Assert.Equal(0f, blade.localEulerAngles.z);
        Assert.True(leaf.velocity.x > 2f, "the override is the grass's only");

        // Walked into the tuft and standing in it past its middle: bent the way the player went, clockwise.
        GameHost.Act("Horizontal 1 25");
        GameHost.Act("wait 20");
        Assert.InRange(player.Position.x, 2.2f, 3f);
        Assert.InRange(blade.localEulerAngles.z, 320f, 350f);
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ J18 water

    /// <summary>A pool (a trigger tagged "Water") 2.5 deep over the ground from x -13.5 to -8.</summary>
    static void Pool()
    {
        Build.Scene(() =>
        {
            var pool = Build.Root("Pool", new Vector3(-10.75f, 1.25f));
            pool.tag = "Water";
            Build.Add<BoxCollider2D>(pool, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(5.5f, 2.5f);
            });
        })();
    }

    /// <summary>Climbs onto the high one-way edge (y 3, x -7.5..-4.5) and walks off it to the left into the pool.</summary>
    static PlayerTimer DiveIntoPool(CharacterActor player)
    {
        Pool();
        GameHost.Act("Horizontal -1 60");
        GameHost.Act("Jump 20");
        GameHost.Act("wait 30");
        GameHost.Act("Jump 20");
        GameHost.Act("wait 30");
        Assert.Equal("OneWayEdge High", player.GroundObject.name);
        RewiredStandIn.SetAxis("move_h", -1f);
        StepUntil<WaterMovement2D>(player, 60);
        return player.GetComponentInChildren<PlayerTimer>();
    }

    [Fact]
    public void J18_falling_into_water_swims_slowly_with_the_oxygen_timer_running()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var timer = DiveIntoPool(player);
        Assert.True(player.Velocity.y < -3f, $"falls in at {player.Velocity.y}");
        Assert.Equal(0f, player.Velocity.x);

        // The fall eases down to a sink; then the timer starts from 10 s.
        GameHost.Act("wait 30");
        Assert.Equal(-2f, player.Velocity.y, 0);
        Assert.False(timer.paused);
        Assert.InRange(timer.TimeLeft, 9f, 9.8f);
        Assert.Equal(-3f, player.Velocity.x, 1);

        GameHost.Act("wait 60");
        RewiredStandIn.SetAxis("move_h", 1f);
        GameHost.Act("wait 60");
        Assert.IsType<WaterMovement2D>(State(player));
        Assert.Equal(3f, player.Velocity.x, 1);
        Assert.InRange(timer.TimeLeft, 7f, 8f);

        // Out of the pool at its right end.
        StepUntil<NormalMovement2D>(player, 120);
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.True(player.Position.x > -8.5f, $"x {player.Position.x}");
        Assert.True(timer.paused);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J18_staying_under_water_until_the_timer_runs_out_kills_the_player()
    {
        var player = PlayerMovementTests.EnterStartScene();
        int deaths = 0;
        GameAssets.PlayerDead.AddListener(player.gameObject, (c, d) => { deaths++; return false; });
        var timer = DiveIntoPool(player);
        RewiredStandIn.SetAxis("move_h", 0f);

        GameHost.Act("wait 580");
        Assert.IsType<WaterMovement2D>(State(player));
        Assert.Equal(0, deaths);
        GameHost.Act("wait 60");
        Assert.Equal(0f, timer.TimeLeft);
        Assert.IsType<Harmed2D>(State(player));
        Assert.Equal(1, deaths);
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ J19 dash

    [Fact]
    public void J19_the_dash_action_dashes_forward_and_returns_to_normal_movement()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var animator = player.GetComponentInChildren<Animator>();
        GameHost.Act("Dash");
        Assert.IsType<Dash2D>(State(player));
        Assert.Equal(16f, player.Velocity.x);
        Assert.True(animator.GetBool("Dash"));

        StepUntil<NormalMovement2D>(player, 20);
        // 0.2 s at 16, stopped by the step at x 4.
        Assert.InRange(player.Position.x, 3.2f, 3.61f);
        Assert.False(animator.GetBool("Dash"));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J19_one_dash_in_the_air_until_the_player_lands()
    {
        var player = PlayerMovementTests.EnterStartScene();
        GameHost.Act("Horizontal -1 30");
        GameHost.Act("Horizontal 1 1");
        GameHost.Act("Jump 10");
        float y = player.Position.y;
        GameHost.Act("Dash");
        Assert.IsType<Dash2D>(State(player));
        GameHost.Act("wait 5");
        // A flat dash: no gravity while it lasts.
        Assert.Equal(y, player.Position.y, 3);

        StepUntil<NormalMovement2D>(player, 20);
        Assert.False(player.IsGrounded);
        GameHost.Act("Dash");
        Assert.IsType<NormalMovement2D>(State(player));

        GameHost.Act("wait 60");
        Assert.True(player.IsGrounded);
        GameHost.Act("Dash");
        Assert.IsType<Dash2D>(State(player));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J19_a_dash_pressed_in_the_saviors_attack_cuts_it_into_a_dash()
    {
        var savior = EnemyTests.EnterAsSavior();

        GameHost.Act("Attack");
        Assert.IsType<Attack2D>(State(savior));
        GameHost.Act("Dash");
        StepUntil<Dash2D>(savior, 5);
        Assert.Equal(-16f, savior.Velocity.x);
        StepUntil<NormalMovement2D>(savior, 20);
        TestData.AssertNoErrors();
    }
}
