using System;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Rewired;
using UnityEngine;
using Xunit;

public class EnemyAITests
{
    internal static void StepUntil(Func<bool> done, int frames, string what)
    {
        for (int i = 0; i < frames && !done(); i++) EngineStandIn.Step(1);
        Assert.True(done(), what);
    }

    internal static CharacterAIBehaviour Brain(GameObject enemy) => enemy.GetComponent<CharacterBrain>().getCurrentAIBehaviour();

    internal static CharacterState State(GameObject enemy) => enemy.GetComponent<CharacterStateController>().CurrentState;

    /// <summary>The player jumps while holding a direction for a few frames, until he lands.</summary>
    static void JumpToward(CharacterActor player, float direction)
    {
        RewiredStandIn.SetAxis("move_h", direction);
        GameHost.Act("Jump 12");
        RewiredStandIn.SetAxis("move_h", 0f);
        StepUntil(() => player.IsGrounded, 60, "the player lands");
        GameHost.Act("wait 5");
    }

    [Fact]
    public void J25_the_walker_patrols_between_walls_follows_the_player_it_sees_attacks_him_and_returns_when_he_leaves()
    {
        var player = PlayerMovementTests.EnterStartScene();
        // The walker on the ground between the step's face (x 7) and the end wall (x 12): its patrol
        // turns at both.
        var walker = UnityEngine.Object.Instantiate(GameAssets.Walker, new Vector3(9.5f, 0f), Quaternion.identity);
        var actor = walker.GetComponent<CharacterActor>();
        float min = 9.5f, max = 9.5f;
        for (int i = 0; i < 300; i++)
        {
            EngineStandIn.Step(1);
            min = Mathf.Min(min, actor.Position.x);
            max = Mathf.Max(max, actor.Position.x);
        }
        Assert.InRange(max, 11f, 11.6f);
        Assert.InRange(min, 7.4f, 8f);
        Assert.IsType<AIPatrolBehaviour>(Brain(walker));

        // The player comes within sight on the same ground: the walker follows him up to the step.
        GameHost.Act("Horizontal 1 40");
        StepUntil(() => Brain(walker) is AIFollowBehaviour, 60, "the walker sees the player");
        GameHost.Act("wait 60");
        Assert.InRange(actor.Position.x, 7.4f, 7.6f);
        Assert.True(actor.Forward.x < 0f);

        // Up on the step he is on other ground: the walker goes back to its patrol.
        JumpToward(player, 1f);
        Assert.Equal("Step", player.GroundObject.name);
        StepUntil(() => Brain(walker) is AIPatrolBehaviour, 30, "the walker returns to its patrol");

        // Down beside it: followed, reached and struck.
        GameHost.Act("Horizontal 1 40");
        StepUntil(() => State(walker) is BasicAttack2D, 120, "the walker attacks");
        Assert.IsType<AIAttackBehaviour>(Brain(walker));
        StepUntil(() => player.CharacterStateController.CurrentState is Harmed2D, 60, "the machete hits the player");
        TestData.AssertNoErrors();
    }

    /// <summary>A variant of the walker: its patrol held to a band of that width around where it wakes.</summary>
    static GameObject BandWalker(float width)
    {
        var prefab = GameAssets.BuildWalker("BandWalker");
        var patrol = prefab.GetComponent<AIPatrolBehaviour>();
        patrol.limitPatrol = true;
        patrol.patrolDistance = width;
        return prefab;
    }

    [Fact]
    public void J25_patrol_turns_at_the_edge_it_walks_toward_and_at_the_limits_of_its_band()
    {
        PlayerMovementTests.EnterStartScene();
        // One on the step (x 4..7, top y 1), one on open ground held to a band 4 wide.
        var onStep = UnityEngine.Object.Instantiate(GameAssets.Walker, new Vector3(5.5f, 1f), Quaternion.identity).GetComponent<CharacterActor>();
        var inBand = UnityEngine.Object.Instantiate(BandWalker(4f), new Vector3(-8f, 0f), Quaternion.identity).GetComponent<CharacterActor>();
        float stepMin = 5.5f, stepMax = 5.5f, bandMin = -8f, bandMax = -8f;
        for (int i = 0; i < 360; i++)
        {
            EngineStandIn.Step(1);
            stepMin = Mathf.Min(stepMin, onStep.Position.x);
            stepMax = Mathf.Max(stepMax, onStep.Position.x);
            bandMin = Mathf.Min(bandMin, inBand.Position.x);
            bandMax = Mathf.Max(bandMax, inBand.Position.x);
            Assert.Equal(1f, onStep.Position.y, 2);
        }
        Assert.InRange(stepMax, 6.5f, 7.2f);
        Assert.InRange(stepMin, 3.8f, 4.5f);
        Assert.InRange(bandMax, -6f, -5.5f);
        Assert.InRange(bandMin, -10.5f, -10f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J25_a_transition_waits_its_delay_checks_at_its_rate_consumes_the_events_it_counts_and_can_lead_back()
    {
        PlayerMovementTests.EnterStartScene();
        var whistle = Build.Asset<DV.Events.VoidGameEvent>("Whistle");
        // A guard that rests until whistled: its whistle transition waits 1 s and checks twice a
        // second; a muted transition beside it would always pass. Its patrol leads back after 0.5 s.
        var prefab = GameAssets.BuildWalker("Guard");
        var listener = Build.Add<AIVoidEventListener>(prefab, l => l.gameEvent = whistle);
        var rest = Build.Add<AIIdleBehaviour>(prefab);
        var patrol = prefab.GetComponent<AIPatrolBehaviour>();
        var muted = GameAssets.Transition(null, null, prefab.GetComponent<AIFollowBehaviour>());
        muted.muted = true;
        var whistled = GameAssets.Transition(listener, Build.Asset<AIVoidEventCondition>("Whistled"), patrol, 1f);
        whistled.updateFPS = 2f;
        rest.Transitions = new System.Collections.Generic.List<AIBehaviourTransition> { muted, whistled };
        var back = GameAssets.Transition(null, null, null, 0.5f);
        back.destinationIsPrevBehaviour = true;
        patrol.Transitions = new System.Collections.Generic.List<AIBehaviourTransition> { back };
        prefab.GetComponent<CharacterBrain>().aiBehaviour = rest;
        var guard = UnityEngine.Object.Instantiate(prefab, new Vector3(-8f, 0f), Quaternion.identity);

        float rested = Time.time;
        GameHost.Act("wait 5");
        whistle.Raise(null);
        whistle.Raise(null);
        StepUntil(() => Brain(guard) is AIPatrolBehaviour, 120, "the whistle is heard");
        Assert.InRange(Time.time - rested, 1f, 1.6f);
        float patrolled = Time.time;
        StepUntil(() => Brain(guard) is AIIdleBehaviour, 60, "the patrol leads back to the rest");
        Assert.InRange(Time.time - patrolled, 0.5f, 0.6f);

        // Both raises were taken by that one pass; a new one is heard at the next check.
        GameHost.Act("wait 120");
        Assert.IsType<AIIdleBehaviour>(Brain(guard));
        whistle.Raise(null);
        float whistledAgain = Time.time;
        StepUntil(() => Brain(guard) is AIPatrolBehaviour, 60, "the second whistle is heard");
        Assert.InRange(Time.time - whistledAgain, 0f, 0.55f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J25_conditions_pass_by_the_actors_ground_state_a_states_being_current_sight_and_time()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var walker = UnityEngine.Object.Instantiate(GameAssets.Walker, new Vector3(-8f, 0f), Quaternion.identity);
        GameHost.Act("wait 10");
        var actor = walker.GetComponent<CharacterActor>();
        AIActorCondition Ground(AICondition.Condition c, CharacterActorState s) => Build.Asset<AIActorCondition>("Ground", a =>
        {
            a.groundStateCondition = c;
            a.groundState = s;
        });
        Assert.True(Ground(AICondition.Condition.Is, CharacterActorState.StableGrounded).Pass(actor, null, 0f));
        Assert.False(Ground(AICondition.Condition.IsNot, CharacterActorState.StableGrounded).Pass(actor, null, 0f));
        Assert.False(Ground(AICondition.Condition.Is, CharacterActorState.NotGrounded).Pass(actor, null, 0f));
        Assert.True(Ground(AICondition.Condition.Any, CharacterActorState.NotGrounded).Pass(actor, null, 0f));

        var enter = Build.Asset<AIStateCondition>("Enter", c => c.action = AIStateCondition.Action.Enter);
        Assert.True(enter.Pass(walker.GetComponent<BasicEnemyMovement2D>(), null, 0f));
        Assert.False(enter.Pass(walker.GetComponent<BasicAttack2D>(), null, 0f));
        Assert.True(GameAssets.StateExited.Pass(walker.GetComponent<BasicAttack2D>(), null, 0f));

        var sight = walker.transform.Find("Sight").GetComponent<AIActorDetector>();
        Assert.False(GameAssets.Detected.Pass(sight, null, 0f));
        Assert.True(GameAssets.NotDetected.Pass(sight, null, 0f));
        GameHost.Act("Horizontal -1 30");
        Assert.True(GameAssets.Detected.Pass(sight, null, 0f));
        Assert.Same(player, sight.lastDetected);

        var second = Build.Asset<AITimeCondition>("Second", c => c.timeInState = 1f);
        Assert.False(second.Pass(null, null, 0.99f));
        Assert.True(second.Pass(null, null, 1f));
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// Antar, the fearful one: it walks away from the player within its far distance, runs and jumps
    /// where a jump signal tells it, teleports where a teleport trigger sends it, and past its cry
    /// position it stops and cries once the player comes near.
    /// </summary>
    static GameObject Antar(Transform cryPosition, bool defaultCurves = false)
    {
        var prefab = GameAssets.EnemyBody("Antar", new Vector2(0.8f, 1.4f), 2f, out var graphics);
        var movement = Build.Add<BasicEnemyMovement2D>(prefab, m => m.movementParameters = GameAssets.EnemyMovement);
        var teleport = Build.Add<AntarTeleport2D>(prefab, t =>
        {
            Field(t, "splashParticlesOrigin", Build.Child<ParticleSystem>(prefab, "SplashOrigin"));
            Field(t, "splashParticlesDestination", Build.Child<ParticleSystem>(prefab, "SplashDestination"));
            Field(t, "moveUpTime", 0.5f);
            Field(t, "moveDownTime", 0.3f);
            Field(t, "displacement", 3f);
            if (defaultCurves) return;
            // It rises out of sight and sinks down onto its destination.
            Field(t, "movementUpCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Field(t, "movementDownCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        });
        var cry = Build.Add<AntarCry2D>(prefab, c => c.cryDelay = 0.5f);
        GameAssets.HitAndDeathStates(prefab, graphics, movement);
        movement.TryExitTo = new System.Collections.Generic.List<CharacterState> { prefab.GetComponent<Lightbug.CharacterControllerPro.Demo.RecieveHit2D>(), prefab.GetComponent<Dead2D>(), teleport, cry };
        Build.Add<CharacterStateController>(prefab, c => c.currentState = movement);
        var fear = Build.Add<AIFearPlayer>(prefab, f =>
        {
            f.Players = GameAssets.Players;
            f.teleportState = teleport;
            f.cryState = cry;
            f.health = prefab.GetComponent<EnemyHealth>();
            f.FarDistance = 8f;
            f.CryPosition = cryPosition;
        });
        Build.Add<CharacterBrain>(prefab, b =>
        {
            b.isAI = true;
            b.aiBehaviour = fear;
        });
        return prefab;
    }

    static void Field(UnityEngine.Object target, string name, object value)
        => target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

    static Transform Point(Vector3 at) => Build.Root("Point", at).transform;

    static GameObject Trigger(string name, Vector3 at, float width)
    {
        var go = Build.Root(name, at);
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(width, 1f);
        });
        return go;
    }

    [Fact]
    public void J25_antar_flees_the_player_jumps_at_the_signal_teleports_at_the_trigger_and_cries_past_its_place()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Transform cryAt = null;
        int jumped = 0, teleported = 0;
        Build.Scene(() =>
        {
            cryAt = Point(new Vector3(100f, 0f));
            // Before the step (x 4..7): run on to x 9 and jump as it leaves the signal.
            var signal = Build.Add<JumpControllerSignal>(Trigger("JumpSignal", new Vector3(2.3f, 0.5f), 0.3f), j => j.destination = Point(new Vector3(9f, 0f)));
            signal.OnTrigger.AddListener(() => jumped++);
            var teleport = Build.Add<TeleportToTrigger>(Trigger("TeleportTrigger", new Vector3(10f, 0.5f), 0.6f), t => t.destination = Point(new Vector3(-10f, 0f)));
            teleport.OnTrigger.AddListener(() => teleported++);
        })();
        var antar = UnityEngine.Object.Instantiate(Antar(cryAt), new Vector3(1f, 0f), Quaternion.identity);
        var actor = antar.GetComponent<CharacterActor>();

        // Within its far distance it walks away, over the step at the signal, to x 9, and faces him.
        float highest = 0f;
        for (int i = 0; i < 150; i++)
        {
            EngineStandIn.Step(1);
            highest = Mathf.Max(highest, actor.Position.y);
        }
        Assert.True(highest > 1.5f, $"jumped to y {highest}");
        Assert.Equal(2, jumped);
        Assert.InRange(actor.Position.x, 8.9f, 9.6f);
        Assert.True(actor.Forward.x < 0f);

        // The player comes near: it flees into the trigger and reappears at x -10.
        GameHost.Act("Horizontal 1 25");
        StepUntil(() => State(antar) is AntarTeleport2D, 60, "it teleports");
        StepUntil(() => State(antar) is BasicEnemyMovement2D, 120, "it arrives");
        Assert.Equal(1, teleported);
        Assert.Equal(-10f, actor.Position.x, 1);

        // Past its cry position (now behind it), it stops and cries.
        cryAt.position = new Vector3(-100f, 0f);
        StepUntil(() => State(antar) is AntarCry2D, 30, "it cries");
        GameHost.Act("wait 40");
        Assert.Equal(1, MediaStandIn.TriggerCount(antar.GetComponentInChildren<Animator>(), "Cry"));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J25_antar_hit_before_it_cries_does_not_cry_afterwards()
    {
        var savior = EnemyTests.EnterAsSavior();
        BossTests.Stand(savior, 1f, 1f);
        var antar = UnityEngine.Object.Instantiate(Antar(Point(new Vector3(100f, 0f))), savior.Position + Vector3.right * 1.2f, Quaternion.identity);
        antar.GetComponent<AIFearPlayer>().StartCry();
        StepUntil(() => State(antar) is AntarCry2D, 5, "it starts crying");

        // The Savior slashes it within the cry's delay.
        GameHost.Act("Attack 2");
        StepUntil(() => State(antar) is Lightbug.CharacterControllerPro.Demo.RecieveHit2D, 10, "it is hit");
        GameHost.Act("wait 60");
        Assert.Equal(0, MediaStandIn.TriggerCount(antar.GetComponentInChildren<Animator>(), "Cry"));
        TestData.AssertNoErrors();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J25_antar_rises_from_where_it_stands_and_sinks_onto_its_destination(bool defaultCurves)
    {
        PlayerMovementTests.EnterStartScene();
        var antar = UnityEngine.Object.Instantiate(Antar(Point(new Vector3(100f, 0f)), defaultCurves), new Vector3(1f, 0f), Quaternion.identity);
        var actor = antar.GetComponent<CharacterActor>();
        GameHost.Act("wait 10");
        float ground = actor.Position.y;

        antar.GetComponent<AIFearPlayer>().TeleportTo(Point(new Vector3(-10f, 0f)));
        StepUntil(() => State(antar) is AntarTeleport2D, 5, "it teleports");
        Assert.True(actor.Position.y < ground + 0.5f, $"y {actor.Position.y} on leaving");
        StepUntil(() => State(antar) is BasicEnemyMovement2D, 120, "it arrives");
        Assert.Equal(ground, actor.Position.y, 1);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J25_a_fixed_action_trigger_walks_the_player_until_a_clear_trigger_gives_him_back_his_controls()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var brain = player.CharacterBrain;
        int engaged = 0;
        Build.Scene(() =>
        {
            var walk = Build.Add<FixedAIAction>(Trigger("WalkRight", new Vector3(-1.5f, 1f), 0.5f), f => f.actions.movement.value = Vector2.right);
            walk.OnEngaged.AddListener(() => engaged++);
            Build.Add<FixedAIAction>(Trigger("Release", new Vector3(3f, 1f), 0.5f), f => f.behaviour = FixedAIAction.Behaviour.ClearBehaviour);
        })();

        // A step left into the first trigger: from there he walks right by himself.
        GameHost.Act("Horizontal -1 12");
        GameHost.Act("wait 20");
        Assert.True(brain.IsAI);
        Assert.True(player.Position.x > -1f, $"x {player.Position.x}");
        StepUntil(() => !brain.IsAI, 120, "the release trigger gives control back");
        Assert.InRange(player.Position.x, 2f, 3.5f);

        // His own input moves him again; the spent trigger no longer takes him.
        GameHost.Act("Horizontal -1 60");
        Assert.True(player.Position.x < -2f, $"x {player.Position.x}");
        Assert.False(brain.IsAI);
        Assert.Equal(1, engaged);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// A leaper: the walker's body and states with a brain that goes home, jump-attacks the player
    /// it sees, then leaps at him while it sees him (its stomp harming while in the air) and goes
    /// home when it no longer does; a hit on it (its RecieveHit2D's harm event) cancels a leap.
    /// </summary>
    static GameObject Leaper(Transform home)
    {
        var prefab = GameAssets.BuildWalker("Leaper");
        var sight = prefab.transform.Find("Sight").GetComponent<AIActorDetector>();
        var stomp = Build.Child(prefab, "Stomp");
        Build.Add<BoxCollider2D>(stomp, b =>
        {
            b.isTrigger = true;
            b.offset = new Vector2(0f, 0.2f);
            b.size = new Vector2(1f, 0.4f);
        });
        var hit = Build.Asset<Harm2DGameEvent>("LeaperHit");
        Field(prefab.GetComponent<Lightbug.CharacterControllerPro.Demo.RecieveHit2D>(), "harmEvent", hit);
        var goHome = Build.Add<AIGoToBehaviour>(prefab, g => g.destination = home);
        var leap = Build.Add<AIJumpBehaviour>(prefab, j =>
        {
            j.actorDetector = sight;
            j.enableInTheAir = new System.Collections.Generic.List<Component> { Build.Add<Harm2D>(stomp, h => h.Harming = false) };
            j.harmEvent = hit;
            j.gotToOnFinished = goHome;
        });
        var jumpAttack = Build.Add<AIJumpAttackBehaviour>(prefab, a =>
        {
            a.actorDetectorEnter = sight;
            a.actorDetectorExit = sight;
            a.JumpProbability = 1f;
        });
        goHome.Transitions = new System.Collections.Generic.List<AIBehaviourTransition> { GameAssets.Transition(sight, GameAssets.Detected, jumpAttack) };
        // Once its jump attack time is over, it leaps as soon as the swing it is in has ended.
        jumpAttack.Transitions = new System.Collections.Generic.List<AIBehaviourTransition>
        {
            GameAssets.Transition(prefab.GetComponent<BasicAttack2D>(), GameAssets.StateExited, leap, jumpAttack.JumpAttackTime),
        };
        prefab.GetComponent<CharacterBrain>().aiBehaviour = goHome;
        return prefab;
    }

    [Fact]
    public void J25_the_leaper_goes_home_jump_attacks_the_player_it_sees_then_leaps_at_him_and_stomps_him()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Transform home = null;
        Build.Scene(() => home = Point(new Vector3(11f, 0f)))();
        var leaper = UnityEngine.Object.Instantiate(Leaper(home), new Vector3(10f, 0f), Quaternion.identity);
        var actor = leaper.GetComponent<CharacterActor>();
        var stomp = leaper.transform.Find("Stomp").GetComponent<Harm2D>();

        // It walks home and stops within the go-to tolerance (0.2) of it.
        GameHost.Act("wait 90");
        Assert.IsType<AIGoToBehaviour>(Brain(leaper));
        Assert.InRange(actor.Position.x, 10.8f, 11f);
        Assert.Equal(0f, actor.Velocity.x);

        // The player crosses the step and comes down in its sight: it jumps (held one physics step),
        // the attack pressed next cuts the jump short, and it swings.
        GameHost.Act("Horizontal 1 40");
        JumpToward(player, 1f);
        RewiredStandIn.SetAxis("move_h", 1f);
        StepUntil(() => player.Position.x > 7f && player.IsGrounded, 60, "the player comes down off the step");
        RewiredStandIn.SetAxis("move_h", 0f);
        StepUntil(() => Brain(leaper) is AIJumpAttackBehaviour, 30, "the leaper sees him");
        float seen = Time.time, from = actor.Position.x;
        StepUntil(() => State(leaper) is BasicAttack2D, 5, "the leaper attacks");
        Assert.False(actor.IsGrounded);
        Assert.InRange(actor.Position.y, 0.1f, 0.3f);

        // Its jump attack time over and the swing ended, it leaps at him (the jump's apex height, 2):
        // its stomp harms while it is in the air, strikes him as it comes down, and stops once it
        // has landed (on the step) for more than a second.
        StepUntil(() => Brain(leaper) is AIJumpBehaviour, 150, "the leaper leaps");
        Assert.InRange(Time.time - seen, 2f, 2.1f);
        Assert.True(actor.Position.x < from - 0.2f, $"it came on at x {actor.Position.x}");
        float highest = 0f;
        bool harmingInAir = false, struck = false;
        StepUntil(() =>
        {
            highest = Mathf.Max(highest, actor.Position.y);
            harmingInAir |= stomp.Harming && !actor.IsGrounded;
            struck |= player.CharacterStateController.CurrentState is Harmed2D;
            return highest > 1f && !stomp.Harming;
        }, 120, "the leaper lands");
        Assert.InRange(highest, 2f, 2.15f);
        Assert.True(harmingInAir);
        Assert.True(struck);
        Assert.Equal("Step", actor.GroundObject.name);
        TestData.AssertNoErrors();
    }
}
