using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Rewired;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// J28, the bosses: each fight started as its scene starts it (a trigger's UnityEvent, a lever, a
/// checkpoint load), driven by the player's slashes and rings, to its end events.
/// </summary>
public class BossTests
{
    /// <summary>The Savior walks to x and turns to face `face` (-1 left, 1 right).</summary>
    internal static void Stand(CharacterActor savior, float x, float face)
    {
        for (int i = 0; i < 120 && Mathf.Abs(savior.Position.x - x) > 0.25f; i++)
        {
            RewiredStandIn.SetAxis("move_h", Mathf.Sign(x - savior.Position.x));
            EngineStandIn.Step(1);
        }
        // A tap toward the face turns him: his graphics (and slashes) turn once he moves that way.
        var graphics = savior.transform.Find("Graphics");
        RewiredStandIn.SetAxis("move_h", face);
        for (int i = 0; i < 12 && (i == 0 || Mathf.Sign(graphics.lossyScale.x) != face); i++) EngineStandIn.Step(1);
        RewiredStandIn.SetAxis("move_h", 0f);
    }

    /// <summary>Adds the value to the list if it differs from the last one.</summary>
    internal static bool Changed<T>(List<T> list, T value)
    {
        if (list.Count > 0 && Equals(list[^1], value)) return false;
        list.Add(value);
        return true;
    }

    /// <summary>The Savior's ring stops (as a TimerChange Disable does), so a long fight is not lost to time.</summary>
    internal static void StillRing() => GameAssets.TimerChange.Raise(null, DV.Events.EventScope.Global, new TimerChange { action = TimerChange.Action.Disable }, null);

    [Fact]
    public void J28_the_marmot_rolls_tires_takes_hits_only_while_tired_and_dies_after_its_second_stage()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        MarmotBoss boss = null;
        Build.Scene(() => boss = Bosses.MarmotArena(2))();
        var died = new List<float>();
        boss.onDeath.AddListener(() => died.Add(Time.time));
        bool Playing(string state) => boss.animator.GetCurrentAnimatorStateInfo(0).IsName(state);

        // Walking in starts the fight: a roar, then rolls; the Savior slashes at the centre all along.
        GameHost.Act("Horizontal -1 12");
        Assert.True(Playing("Shout"));
        var hits = new List<string>();
        float killed = 0f;
        for (int i = 0; i < 3000 && died.Count == 0; i += 10)
        {
            if (savior.CharacterStateController.CurrentState is NormalMovement2D) Stand(savior, -3.6f, -1f);
            GameHost.Act("Attack 2");
            GameHost.Act("wait 8");
            string s = $"{boss.currentStageIndex}:{boss.currentStage.hitsToDoneSoFar}";
            if (!Changed(hits, s)) continue;
            if (s == "1:2") killed = Time.time;
            // Hits count only once it lies tired at the centre.
            if (hits.Count > 1) Assert.Equal(-5f, boss.transform.position.x, 0.7f);
        }
        Assert.Equal(new List<string> { "0:0", "0:1", "1:0", "1:1", "1:2" }, hits);
        Assert.True(Playing("Die"));
        Assert.Single(died);
        Assert.Equal(4f, died[0] - killed, 0.3f);
        // The killing slash came from the right: it was pushed five units left.
        Assert.Equal(-10f, boss.transform.position.x, 0.3f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_nada_fires_its_volleys_from_the_centre_sinks_sad_and_dies_after_three_hits_each_knocking_it_back()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        NadaBossBehaviour boss = null;
        PrefabPoolReference bolts = null;
        Build.Scene(() => boss = Bosses.NadaArena(out bolts))();
        var events = new List<string>();
        boss.ShootingDone.AddListener(() => events.Add("shooting done"));
        boss.OnDead.AddListener(() => events.Add("dead"));
        var dead = EnemyTests.DeadEnemies();

        // Walking in starts it: three seconds later it comes down to the centre and fires a down
        // shot and two rounds of three diagonal pairs, out of reach of slashes.
        GameHost.Act("Horizontal -1 12");
        int shots = 0;
        for (int i = 0; i < 480 && events.Count == 0; i++)
        {
            EngineStandIn.Step(1);
            shots = Mathf.Max(shots, Bosses.Flying(bolts));
            Assert.False(boss.harmDetector.active);
        }
        Assert.Equal(new[] { "shooting done" }, events);
        Assert.Equal(13, shots);
        Assert.Equal(3.5f, boss.transform.position.y, 0.05f);

        // Back up, then sad: it sinks to the floor, where slashes reach it; each knocks it away.
        EnemyAITests.StepUntil(() => boss.harmDetector.active, 300, "it lies sad on the floor");
        Assert.Equal(0.9f, boss.transform.position.y, 0.05f);
        var healths = new List<float> { boss.health };
        var pushed = new List<float>();
        for (int i = 0; i < 60 && events.Count < 2; i++)
        {
            float x = boss.transform.position.x;
            Stand(savior, x + 1.4f, -1f);
            GameHost.Act("Attack 2");
            GameHost.Act("wait 30");
            if (Changed(healths, boss.health)) pushed.Add(boss.transform.position.x - x);
        }
        Assert.Equal(new List<float> { 3f, 2f, 1f, 0f }, healths);
        Assert.All(pushed, d => Assert.True(d < -0.5f, $"pushed {d}"));
        Assert.Equal(new[] { "shooting done", "dead" }, events);
        Assert.Equal(new List<GameObject> { boss.gameObject }, dead);
        Assert.True(boss.animator.GetCurrentAnimatorStateInfo(0).IsName("Die"));
        Assert.False(boss.harmDetector.active);
        TestData.AssertNoErrors();
    }

    static T Private<T>(Object target, string field) => Bosses.Get<T>(target, field);

    [Fact]
    public void J28_the_submarine_wakes_chases_and_shoots_the_savior_is_stunned_by_each_slash_and_dies_at_no_health()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        SubmarineBoss boss = null;
        PrefabPoolReference torpedoes = null;
        Build.Scene(() => boss = Bosses.SubmarineArena(out torpedoes))();
        int dead = 0;
        boss.OnDead.AddListener(() => dead++);
        SubmarineBoss.State State() => Private<SubmarineBoss.State>(boss, "currentState");

        // Walking in wakes it; at the end of its waking clip it starts the chase, and the Savior,
        // level with it, gets a torpedo flying his way.
        GameHost.Act("Horizontal -1 12");
        Assert.True(boss.animator.GetCurrentAnimatorStateInfo(0).IsName("WakeUp"));
        Assert.Equal(SubmarineBoss.State.Sleeping, State());
        EnemyAITests.StepUntil(() => Bosses.Flying(torpedoes) == 1, 90, "a torpedo is fired");
        Assert.True(boss.animator.GetCurrentAnimatorStateInfo(0).IsName("ShootForward"));
        var torpedo = Object.FindObjectOfType<Projectile>().transform;
        float from = torpedo.position.x;
        GameHost.Act("wait 10");
        Assert.True(torpedo.position.x > from + 1f);
        EnemyAITests.StepUntil(() => State() == SubmarineBoss.State.Chaising && boss.transform.position.x > -9.5f, 120, "it chases");

        // Slashed, it is stunned (motionless, electrified) for two seconds each time, then chases again.
        var healths = new List<int> { boss.Health };
        for (int i = 0; i < 60 && dead == 0; i++)
        {
            Stand(savior, Mathf.Max(boss.transform.position.x + 1.6f, -3.6f), -1f);
            GameHost.Act("Attack 2");
            GameHost.Act("wait 12");
            if (Changed(healths, boss.Health) && boss.Health > 0)
            {
                Assert.Equal(SubmarineBoss.State.RecievingHit, State());
                Assert.True(boss.harmedElectricity.isPlaying);
            }
        }
        Assert.Equal(new List<int> { 4, 3, 2, 1, 0 }, healths);
        Assert.Equal(1, dead);
        Assert.Equal(SubmarineBoss.State.Dead, State());
        Assert.True(boss.animator.GetCurrentAnimatorStateInfo(0).IsName("Die"));
        Assert.False(boss.bodyHarm.Harming);
        Assert.False(FMODStandIn.Last("event:/Bosses/Submarine/Electricity").IsPlaying);

        // The wreck takes no more hits and no longer moves.
        float x = boss.transform.position.x;
        GameHost.Act("Attack 2");
        GameHost.Act("wait 60");
        Assert.Equal(0, boss.Health);
        Assert.Equal(1, dead);
        Assert.Equal(x, boss.transform.position.x, 0.01f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_a_rung_bell_opens_the_big_bells_eye_the_savior_passes_its_tentacles_cuts_its_rope_and_it_falls_and_is_gone()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        BigBell boss = null;
        EnemyBell small = null;
        BreakableMultihit cleat = null;
        Build.Scene(() => boss = Bosses.BigBellArena(out small, out cleat))();
        var rings = new List<string>();
        small.startRingEvent.AddListener(small.gameObject, (c, go) => { rings.Add("start"); return false; });
        small.stopRingEvent.AddListener(small.gameObject, (c, go) => { rings.Add("stop"); return false; });
        bool Eye() => boss.EyeLidAnim.GetCurrentAnimatorStateInfo(0).IsName("On");
        bool Playing(string sound) => FMODStandIn.Last("event:/Bosses/BigBell/" + sound)?.IsPlaying == true;
        GameHost.Act("wait 10");
        Assert.True(Playing("Idle"));
        Assert.True(boss.playerDetector.TriggerOnEnter);

        // A slash rings the small bell; the big one, within its reach, hears it: its eye opens, its
        // tentacles hold still.
        Stand(savior, -2.5f, -1f);
        GameHost.Act("Attack 2");
        GameHost.Act("wait 10");
        Assert.True(small.ringing);
        Assert.Equal(new List<EnemyBell> { small }, EnemyBell.ringingBells);
        Assert.Equal(new[] { "start" }, rings);
        Assert.True(small.transform.eulerAngles.z > 10f, "the bell swings");
        Assert.True(Eye());
        Assert.False(boss.playerDetector.TriggerOnEnter);
        Assert.False(Playing("Idle"));
        Assert.True(Playing("GetHit"));

        // The Savior walks under it unharmed, to the cleat its rope is tied to; the small bell stops.
        Stand(savior, -11.2f, -1f);
        GameHost.Act("wait 30");
        Assert.False(small.ringing);
        Assert.Equal(new[] { "start", "stop" }, rings);
        Assert.Empty(EnemyBell.ringingBells);

        // Two slashes break the cleat: the bell swings down into the abyss, falls and is gone 3 s
        // later, and stays gone.
        GameHost.Act("Attack 2");
        GameHost.Act("wait 20");
        Assert.False(cleat.IsBroken);
        GameHost.Act("Attack 2");
        GameHost.Act("wait 20");
        Assert.True(cleat.IsBroken);
        EnemyAITests.StepUntil(() => boss.bellBody.simulated, 120, "the abyss takes the bell");
        Assert.Equal(RigidbodyType2D.Dynamic, boss.bellBody.bodyType);
        Assert.False(boss.harmDetector.active);
        Assert.NotNull(FMODStandIn.Last("event:/Bosses/BigBell/Death"));
        GameHost.Act("wait 170");
        Assert.True(boss.gameObject.activeSelf);
        GameHost.Act("wait 20");
        Assert.False(boss.gameObject.activeSelf);
        GameHost.Act("wait 120");
        Assert.False(boss.gameObject.activeSelf);
        Assert.False(Playing("Idle"));
        Assert.IsType<NormalMovement2D>(savior.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_two_face_drops_in_hops_jumps_left_shoots_right_and_jumps_back_until_its_landings_break_the_bridge_under_it()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        TwoFaceJumper boss = null;
        BreakableMultihit bridge = null;
        PrefabPoolReference bolts = null;
        Build.Scene(() => boss = Bosses.TwoFaceArena(out bridge, out bolts))();
        var landings = new List<string>();
        boss.OnHitGround.AddListener(() => landings.Add($"{boss.transform.position.x:0}"));
        var bridgeHits = new List<float>();
        bridge.OnEveryHit.AddListener(() => bridgeHits.Add(boss.transform.position.x));
        var shots = new List<string>();
        foreach (var shooter in boss.GetComponentsInChildren<ProjectileShooter>())
            shooter.OnShoot.AddListener(() => shots.Add(shooter.name));

        // Walking in starts its first stage: it drops onto the bridge, hops on the spot, jumps left
        // twice (past the left limit, harming that side), shoots right low then high, and jumps
        // right: back on the bridge, which gives way.
        GameHost.Act("Horizontal -1 12");
        EnemyAITests.StepUntil(() => boss.currentState == TwoFaceJumper.State.Dead, 1800, "Two-Face dies");
        Assert.Equal(new List<string> { "-6", "-6", "-10", "-14", "-10", "-6" }, landings);
        Assert.Equal(new List<float> { -6f, -6f }, bridgeHits);
        Assert.True(bridge.IsBroken);
        Assert.Equal(new List<string> { "ShooterDownRight", "ShooterUpRight" }, shots);
        // Only the landing past the left limit harmed that side.
        Assert.Equal(1, boss.HarmDownLeft.harmIndex);
        Assert.Equal(0, boss.HarmDownRight.harmIndex);
        Assert.Equal(1, MediaStandIn.TriggerCount(boss.animator, "Die"));
        // It fell in at the start, and falls through the bridge now.
        Assert.Equal(2, MediaStandIn.TriggerCount(boss.animator, "Falling"));
        Assert.False(boss.BodyHarm.Harming);

        // It sinks through the bridge and stays down.
        GameHost.Act("wait 120");
        Assert.Equal(-20f, boss.transform.position.y, 0.01f);
        Assert.Equal(TwoFaceJumper.State.Dead, boss.currentState);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_in_the_corridor_two_face_drops_in_and_jumps_past_the_savior_then_idles()
    {
        var savior = SwapTests.EnterAsSavior();
        TwoFaceJumperPasillo boss = null;
        Build.Scene(() => boss = Bosses.TwoFaceCorridor(5))();
        var landings = new List<float>();
        GameHost.Act("Horizontal -1 12");
        for (int i = 0; i < 300; i++)
        {
            EngineStandIn.Step(1);
            if (FMODStandIn.Instances.Count(x => x.Path == "event:/Bosses/TwoFace/Land") > landings.Count) landings.Add(boss.transform.position.x);
        }
        Assert.Equal(new List<float> { -12f, -9f, -6f, -3f, 0f, 3f }, landings);
        Assert.Equal(0f, boss.transform.position.y, 0.01f);
        Assert.Equal(TwoFaceJumperPasillo.State.Idle, boss.currentState);
        Assert.True(FMODStandIn.Last("event:/Bosses/TwoFace/Idle").IsPlaying);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_on_the_train_two_face_lands_on_the_wagon_takes_the_posts_events_and_the_braker_kills_it()
    {
        PlayerMovementTests.EnterStartScene();
        TwoFaceJumperTrain boss = null;
        List<SimpleEvent> posts = null;
        DOTweenAnimation ride = null;
        Build.Scene(() => boss = Bosses.TwoFaceTrain(out posts, out ride))();
        var events = new List<string>();
        boss.OnHitWagon.AddListener(() => events.Add("wagon"));
        boss.OnHitRecieved.AddListener(() => events.Add("hit"));
        for (int i = 0; i < posts.Count; i++)
        {
            int n = i;
            posts[i].Event.AddListener(() => events.Add("post " + n));
        }
        Assert.False(boss.gameObject.activeInHierarchy);

        // Walking in brings it in: it drops onto the wagon, which rolls left under the posts.
        RewiredStandIn.SetAxis("move_h", -1f);
        EnemyAITests.StepUntil(() => boss.gameObject.activeInHierarchy, 120, "it comes in");
        RewiredStandIn.SetAxis("move_h", 0f);
        GameHost.Act("wait 60");
        Assert.Equal(new[] { "wagon" }, events);
        Assert.Equal(0f, boss.transform.localPosition.y, 0.01f);
        Assert.Same(ride.transform, boss.transform.parent);
        for (int i = 0; i < 200 && events.Count(e => e == "hit") < 3; i++) EngineStandIn.Step(1);
        Assert.Equal(new[] { "wagon", "post 0", "hit", "post 1", "hit", "hit" }, events);
        Assert.Equal(2, MediaStandIn.TriggerCount(boss.anim, "Hit"));
        Assert.Equal(1, MediaStandIn.TriggerCount(boss.anim, "Die"));

        // Killed, it leaves the wagon where it was struck; the wagon rolls on without it.
        Assert.Null(boss.transform.parent);
        float x = boss.transform.position.x;
        GameHost.Act("wait 20");
        Assert.Equal(x, boss.transform.position.x, 0.01f);
        Assert.True(ride.transform.position.x < x - 1f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_two_faces_head_answers_a_hit_by_leaping_onto_where_the_slash_came_from_and_dies_at_its_third()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        var head = Object.Instantiate(Bosses.TwoFaceHead(), new Vector3(-6.5f, 0f), Quaternion.identity);
        var attack = head.GetComponent<TwoFaceHeadUpgradedAttack2D>();
        var actor = head.GetComponent<CharacterActor>();
        int slams = 0;
        attack.OnHitFloor.AddListener(() => slams++);
        var dead = EnemyTests.DeadEnemies();
        GameHost.Act("wait 30");

        // Slashed, it recoils; once its hit clip ends it leaps over the spot the slash came from
        // and slams down on it, striking the Savior there; then it walks on.
        Stand(savior, -5f, -1f);
        bool struck = false;
        GameHost.Act("Attack 2");
        EnemyAITests.StepUntil(() => EnemyAITests.State(head) is Lightbug.CharacterControllerPro.Demo.RecieveHit2D, 30, "the head is hit");
        Assert.Equal(2f, head.GetComponent<EnemyHealth>().health);
        EnemyAITests.StepUntil(() => EnemyAITests.State(head) is TwoFaceHeadUpgradedAttack2D, 60, "it attacks back");
        float from = savior.transform.position.x;
        Assert.True(head.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Jump"));
        float top = 0f;
        for (int i = 0; i < 150 && slams == 0; i++)
        {
            EngineStandIn.Step(1);
            top = Mathf.Max(top, actor.Position.y);
            struck |= savior.CharacterStateController.CurrentState is Harmed2D;
        }
        Assert.Equal(1, slams);
        Assert.Equal(from, actor.Position.x, 0.05f);
        Assert.Equal(0f, actor.Position.y, 0.05f);
        Assert.InRange(top, 6.5f, 7.5f);
        Assert.True(struck, "the slam strikes the Savior");
        EnemyAITests.StepUntil(() => EnemyAITests.State(head) is BasicEnemyMovement2D, 60, "it walks on");

        // Each hit makes it leap again; the third kills it.
        for (int i = 0; i < 20 && dead.Count == 0; i++)
        {
            if (savior.CharacterStateController.CurrentState is NormalMovement2D) Stand(savior, actor.Position.x + 1.3f, -1f);
            GameHost.Act("Attack 2");
            GameHost.Act("wait 40");
        }
        Assert.Equal(new List<GameObject> { head }, dead);
        Assert.IsType<Dead2D>(EnemyAITests.State(head));
        Assert.Equal(2, slams);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_vide_leaves_its_cover_leaps_at_the_savior_takes_cover_again_at_half_health_and_dies_after_coming_back()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        GameObject vide = null;
        VideProtected2D cover = null;
        Build.Scene(() => vide = Bosses.VideArena(out cover))();
        var actor = vide.GetComponent<CharacterActor>();
        var health = vide.GetComponent<EnemyHealth>();
        var events = new List<string>();
        cover.OnProtected.AddListener(() => events.Add($"cover at {health.health}"));
        cover.OnExitProtected.AddListener(() => events.Add("out"));
        var dead = EnemyTests.DeadEnemies();
        GameHost.Act("wait 30");
        Assert.IsType<VideProtected2D>(EnemyAITests.State(vide));
        Assert.True(actor.IsKinematic);
        Assert.Equal(new Vector3(-11f, 3f), actor.Position);

        // Walking in calls it out: it jumps down off its ledge, then follows and leaps at the Savior,
        // who slashes it whenever it is down near him.
        GameHost.Act("Horizontal -1 12");
        var states = new List<string>();
        var landings = new List<Vector3>();
        var covered = Vector3.zero;
        int coveredFor = 0;
        for (int i = 0; i < 240 && dead.Count == 0; i++)
        {
            bool near = Mathf.Abs(actor.Position.x - savior.Position.x) < 4f && actor.Position.y < 0.5f;
            if (near && savior.CharacterStateController.CurrentState is NormalMovement2D)
            {
                float side = Mathf.Sign(savior.Position.x - actor.Position.x);
                Stand(savior, actor.Position.x + side * 1.5f, -side);
                GameHost.Act("Attack 2");
            }
            GameHost.Act("wait 8");
            if (Changed(states, EnemyAITests.State(vide).GetType().Name) && states[^1] == "BasicEnemyMovement2D") landings.Add(actor.Position);
            // Three seconds into its cover.
            if (events.Count == 2 && ++coveredFor == 18) covered = actor.Position;
        }
        // Out twice (called out, then back from cover four seconds after taking it at half health).
        Assert.Equal(new[] { "out", "cover at 3", "out" }, events);
        Assert.Contains("VideBossJumpAttack2D", states);
        Assert.Equal(new Vector3(-8f, 0f), landings[0]);
        // Its cover at half health was the nearer ledge, the left one.
        Assert.Equal(-11f, covered.x, 0.01f);
        Assert.Equal(3f, covered.y, 0.2f);
        Assert.Equal(new List<GameObject> { vide }, dead);
        Assert.IsType<Dead2D>(EnemyAITests.State(vide));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_the_hostile_robot_strikes_and_smashes_follows_the_savior_into_the_lighthouse_ray_and_its_glass_breaks()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        GameObject robot = null;
        BigRobotGlass glass = null;
        LighthouseRay ray = null;
        Build.Scene(() => robot = Bosses.BigRobotArena(out glass, out ray))();
        var actor = robot.GetComponent<CharacterActor>();
        var charge = robot.GetComponent<BigRobotHostileAttack2D>();
        var smash = robot.GetComponent<BigRobotHostileSmash2D>();
        int smashes = 0, broken = 0;
        smash.SmashGround.AddListener(robot, (c, v) => { smashes++; return false; });
        glass.glassBroken.AddListener(() => broken++);
        var states = new List<string>();
        void Watch(int frames, Func<bool> until = null)
        {
            for (int i = 0; i < frames && (until == null || !until()); i++)
            {
                EngineStandIn.Step(1);
                Changed(states, EnemyAITests.State(robot).GetType().Name);
            }
        }

        // Walking in wakes it: within reach it charges its arms, then strikes, reaching the Savior.
        GameHost.Act("Horizontal -1 12");
        Watch(60);
        Assert.IsType<BigRobotHostileAttack2D>(EnemyAITests.State(robot));
        Assert.True(FMODStandIn.Last("event:/Bosses/BigRobot/Charging").IsPlaying);
        Watch(60, () => charge.HardHitLeft.Harming);
        Assert.True(charge.HardHitLeft.Harming && charge.HardHitRight.Harming);
        float armFrom = charge.LeftArm.transform.localPosition.x, armOut = armFrom;
        for (int i = 0; i < 20; i++)
        {
            Watch(1);
            armOut = Mathf.Min(armOut, charge.LeftArm.transform.localPosition.x);
        }
        // Held a second and a half of three, it reached two units (out of one to three).
        Assert.Equal(-2f, armOut - armFrom, 0.05f);
        Assert.True(savior.CharacterStateController.CurrentState is Harmed2D, "the strike hits the Savior");

        // Then it smashes the ground: two electricity balls run up and meet above it.
        Watch(240, () => smashes == 1);
        Assert.IsType<BigRobotHostileSmash2D>(EnemyAITests.State(robot));
        Assert.Equal(2, Object.FindObjectsOfType<ElectricityBall>().Length);
        Watch(180, () => EnemyAITests.State(robot) is BasicEnemyMovement2D);
        Assert.Empty(Object.FindObjectsOfType<ElectricityBall>());

        // The Savior steps back past the lighthouse ray; following him, the robot walks under it and
        // is held there while the ray cracks its glass, until it breaks.
        Stand(savior, -7f, 1f);
        Watch(240, () => EnemyAITests.State(robot) is BigRobotHostileHarmed2D);
        Assert.Equal(BigRobotGlass.State.RecievingHit, glass.currentState);
        float x = actor.Position.x;
        Watch(170);
        Assert.Equal(x, actor.Position.x, 0.01f);
        Assert.Equal(2, MediaStandIn.TriggerCount(glass.glassAnim, "Crack"));
        Assert.Equal(0, broken);
        Watch(30);
        Assert.Equal(1, broken);
        Assert.Equal(BigRobotGlass.State.Broken, glass.currentState);
        Assert.Equal(1, MediaStandIn.TriggerCount(glass.glassAnim, "Break"));
        Assert.Equal(new List<string> { "BigRobotHostileAttack2D", "BasicEnemyMovement2D", "BigRobotHostileSmash2D", "BasicEnemyMovement2D", "BigRobotHostileHarmed2D", "BasicEnemyMovement2D" }, states);

        // Beaten, it stands still; the ray goes on through where the glass was.
        Watch(120);
        Assert.Equal(x, actor.Position.x, 0.01f);
        Assert.True(ray.rayCollider.size.x > 8f);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// The Savior's part in Jim's fight: ring the bell (from x -2.9) while Jim is to be rung, slash
    /// him from his right while he is weak; returns the stages in the order reached.
    /// </summary>
    internal static List<int> FightJim(Jim jim, EnemyBell bell, Func<bool> done, Func<bool> ring, int frames)
    {
        var stages = new List<int> { jim.Stage };
        for (int i = 0; i < frames && !done(); i += 10)
        {
            var player = GameAssets.Players.getOne();
            if (player.name.StartsWith("Savior") && player.CharacterStateController.CurrentState is NormalMovement2D)
            {
                if (jim.harmDetector.active)
                {
                    Stand(player, jim.transform.position.x + 1.5f, -1f);
                    GameHost.Act("Attack 2");
                }
                else if (!bell.ringing && ring())
                {
                    Stand(player, -2.9f, -1f);
                    GameHost.Act("Attack 2");
                }
            }
            GameHost.Act("wait 8");
            Changed(stages, jim.Stage);
        }
        return stages;
    }

    [Fact]
    public void J28_jim_is_rung_from_side_to_side_into_his_aura_and_down_then_slashed_until_he_shouts_the_savior_away()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        var swapper = Object.FindObjectOfType<PlayerSwapper>();
        Jim jim = null;
        EnemyBell bell = null;
        Build.Scene(() => jim = Bosses.JimArena(swapper, out bell))();
        var events = new List<string>();
        var sides = new Dictionary<int, float>();
        jim.ElevatorStart.AddListener(() =>
        {
            events.Add("elevator");
            sides[jim.Stage] = jim.transform.position.x;
        });
        jim.FloorHitEvent.AddListener(() => events.Add("floor hit"));
        jim.MidReached.AddListener(() => events.Add("mid"));
        jim.WorldBreakEvents[0].Event.AddListener(() => events.Add("world break"));
        bool shots = false;
        Vector3? aura = null;

        // Walking in starts the fight: he prays the elevator on and shoots along the floor. Each ring
        // of the bell recoils him and sends him dashing to the other side to pray and shoot again;
        // the second one, once he stops shooting, has him leap into his aura above the middle.
        GameHost.Act("Horizontal -1 12");
        var stages = FightJim(jim, bell, () =>
        {
            shots |= Object.FindObjectsOfType<Projectile>().Length > 0;
            if (aura == null && jim.HarmBall.activeSelf && jim.Auras[0].rays.All(r => r.enabled)) aura = jim.transform.position;
            return events.Contains("mid");
        }, () => jim.Stage < 2 || jim.Auras[0].rays[0].enabled, 3000);
        Assert.Equal(new List<int> { 0, 1, 2, 3, 4, 5, 6 }, stages);
        Assert.True(shots, "he shoots");
        Assert.Equal(-1f, sides[0], 0.01f);
        Assert.Equal(-11f, sides[1], 0.01f);
        Assert.Equal(-1f, sides[2], 0.01f);
        Assert.Equal(new Vector3(-6f, 3f), aura);

        // Rung out of it, he falls to the floor weak: three slashes (one combo) and he shouts, the
        // Savior flying off as the boy; the world breaks.
        Assert.False(jim.HarmBall.activeSelf);
        Assert.False(jim.harmDetector.active);
        Assert.Equal(-11f, jim.transform.position.x, 0.05f);
        GameHost.Act("wait 30");
        Assert.Equal(new[] { "elevator", "elevator", "elevator", "floor hit", "world break", "mid" }, events);
        var boy = GameAssets.Players.getOne();
        Assert.NotSame(savior, boy);
        Assert.False(savior.gameObject.activeSelf);

        // Then he prays the elevator on again and shoots on.
        GameHost.Act("wait 120");
        Assert.Equal(4, events.Count(e => e == "elevator"));
        Assert.Equal(6, jim.Stage);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_jim_loaded_at_his_checkpoint_is_rung_into_his_second_aura_slashed_down_shouts_and_grabs_the_boy()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        var swapper = Object.FindObjectOfType<PlayerSwapper>();
        Jim jim = null;
        EnemyBell bell = null;
        Build.Scene(() =>
        {
            jim = Bosses.JimArena(swapper, out bell);
            // The checkpoint's load puts him at his middle stage.
            var load = Build.Add<SimpleEvent>(Build.Root("CheckpointLoad"), e => e.TriggerOnStart = true);
            EngineStandIn.AddPersistentListener(load.Event, jim, nameof(Jim.StartMidGameplay), 6);
        })();
        var penalties = new List<float>();
        jim.HarmedTimeChange.AddListener(jim.gameObject, (c, t) => { penalties.Add(t.time); return false; });
        var music = new List<string>();
        GameAssets.MusicEvent.AddListener(jim.gameObject, (c, m) => { music.Add(m.Event.Path); return false; });
        int finished = 0;
        jim.FinishedEvent.AddListener(() => finished++);
        Vector3? aura = null;

        // Walking in resumes the fight: no shout this time, only its time penalty; then elevator and
        // shots, rings, his second aura, the floor, and three slashes.
        GameHost.Act("Horizontal -1 12");
        Assert.Equal(new List<float> { 5f }, penalties);
        var stages = FightJim(jim, bell, () =>
        {
            if (aura == null && jim.Auras[1].rays.All(r => r.enabled)) aura = jim.transform.position;
            return jim.Stage == 11;
        }, () => jim.Stage < 7 || jim.Auras[1].rays[0].enabled, 3000);
        Assert.Equal(new List<int> { 6, 7, 8, 9, 10, 11 }, stages);
        Assert.Equal(new Vector3(-6f, 3f), aura);
        Assert.All(jim.Auras[1].rays, r => Assert.False(r.enabled));

        // The last slash pushes him to the edge; he shouts the Savior away as the boy, then grabs
        // him: the boy's figure is held in front of him while he walks back, and the fight ends.
        EnemyAITests.StepUntil(() => finished == 1, 900, "the fight ends");
        var boy = GameAssets.Players.getOne();
        Assert.NotSame(savior, boy);
        Assert.Contains("event:/Music/JimEnding", music);
        Assert.True(jim.GrabbedAntar.activeSelf);
        Assert.False(boy.transform.Find("Graphics").gameObject.activeSelf);
        Assert.Equal(-8f, jim.transform.position.x, 0.05f);
        Assert.Equal(-4f, jim.GrabbedAntar.transform.position.x, 0.05f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_the_great_jim_machine_assembles_its_blade_walls_chases_the_savior_close_behind_and_stops_at_the_end()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        GreatJimFollower machine = null;
        JimEngine engine = null;
        Build.Scene(() => machine = Bosses.GreatJimChase(out engine))();
        int stopped = 0;
        machine.ChaseStopped.AddListener(() => stopped++);
        var blades = engine.FrontWall.shooterList.Concat(engine.BackWall.shooterList).ToList();
        float[] Heights() => blades.Select(b => Mathf.Round(b.pokeBlade.localPosition.y * 10f) / 10f).ToArray();
        GameHost.Act("wait 2");
        Assert.All(Heights(), h => Assert.Equal(-2f, h));

        // Walking in sets it going, and the Savior runs on: it keeps after him, never more than five
        // units behind, to the end; its walls come up and poke, even and odd blades in turn.
        RewiredStandIn.SetAxis("move_h", -1f);
        float behind = 0f;
        var seen = new HashSet<string>();
        for (int i = 0; i < 240 && stopped == 0; i++)
        {
            EngineStandIn.Step(1);
            if (i > 10) behind = Mathf.Max(behind, machine.body.position.x - savior.Position.x);
            seen.Add(string.Join(" ", Heights().Take(2).Select(x => x > 0.5f ? "out" : "in")));
        }
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.Equal(1, stopped);
        Assert.InRange(behind, 4f, 5.01f);
        Assert.Contains("out in", seen);
        Assert.Contains("in out", seen);
        Assert.DoesNotContain("out out", seen);

        // Stopped, it brakes to rest, and its walls draw their blades in.
        GameHost.Act("wait 60");
        float x = machine.body.position.x;
        GameHost.Act("wait 30");
        Assert.Equal(x, machine.body.position.x, 0.001f);
        Assert.All(Heights(), h => Assert.Equal(0f, h));
        Assert.True(machine.spriteAnimator.GetCurrentAnimatorStateInfo(0).IsName("Harmed"));
        Assert.False(FMODStandIn.Last("event:/Bosses/Jim/Chase").IsPlaying);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_blade_wall_of_eight_closes_in_for_the_final_cry_each_blade_moved_out_once()
    {
        PlayerMovementTests.EnterStartScene();
        BladeShooterWall wall = null;
        Build.Scene(() => wall = Bosses.BladeWall(Build.Root("Arena", new Vector3(-20f, -5f)), "Blades", Vector3.zero, 8, 0f, Bosses.Bolts("FinalBolt"), Bosses.Blade("Final"), 2f))();
        wall.StartCoreographyFinalCryV2();
        GameHost.Act("wait 240");
        Assert.All(wall.shooterList, b => Assert.Equal(8.5f, b.pokeBlade.localPosition.y, 1));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_blade_wall_of_ten_pokes_groups_of_three_in_turn_the_last_group_short_and_goes_on()
    {
        PlayerMovementTests.EnterStartScene();
        BladeShooterWall wall = null;
        Build.Scene(() => wall = Bosses.BladeWall(Build.Root("Arena", new Vector3(-20f, -5f)), "Blades", Vector3.zero, 10, 0f, Bosses.Bolts("GroupBolt"), Bosses.Blade("Group"), 2f))();
        var seen = new List<string>();
        wall.StartBladeCoreography3(3);
        for (int i = 0; i < 150; i++)
        {
            EngineStandIn.Step(1);
            Changed(seen, string.Concat(wall.shooterList.Select(b => b.pokeBlade.localPosition.y > 0.5f ? "o" : "-")));
        }
        wall.StopBladeCoreography();
        // Groups 0-2 and 6-8, then 3-5 and the short 9, then round again.
        Assert.Contains("ooo---ooo-", seen);
        Assert.Contains("---ooo---o", seen);
        Assert.Equal(2, seen.Count(p => p == "ooo---ooo-"));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_the_great_jim_machine_chases_the_boy_at_his_speeds_and_its_catch_up_leaves_him_alive_as_he_runs_ahead()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        StillRing();
        GreatJimFollower machine = null;
        Build.Scene(() => machine = Bosses.GreatJimChase(out _))();
        int stopped = 0, deaths = 0;
        machine.ChaseStopped.AddListener(() => stopped++);
        GameAssets.PlayerDead.AddListener(machine.gameObject, (c, d) => { deaths++; return false; });

        // The boy outruns it: it comes after him at his far speed (antarSpeed 3 × 1.1), drawn up to
        // 4 units behind whenever he is 5 ahead, to the end of the chase.
        RewiredStandIn.SetAxis("move_h", -1f);
        var speeds = new List<float>();
        for (int i = 0; i < 300 && stopped == 0; i++)
        {
            float x = machine.body.position.x;
            EngineStandIn.Step(1);
            float step = x - machine.body.position.x;
            if (i > 60 && step < 0.2f) speeds.Add(step / Time.deltaTime);
        }
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.Equal(1, stopped);
        Assert.Equal(0, deaths);
        Assert.Same(boy, GameAssets.Players.getOne());
        Assert.Equal(3.3f, speeds.Average(), 0.1f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_the_great_jim_weakens_under_slashes_hides_in_his_bell_through_a_wave_and_dies_when_the_final_bell_rings()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        var walker = GameAssets.BuildWalker("BellWalker");
        walker.GetComponent<EnemyHealth>().health = 1f;
        GreatJimFighter jim = null;
        EnemyBell bell = null;
        Build.Scene(() => jim = Bosses.GreatJimArena(2, 2, walker, out bell))();
        var music = new List<string>();
        GameAssets.MusicEvent.AddListener(jim.gameObject, (c, m) => { music.Add(m.Event.Path.Substring("event:/Music/GreatJim/".Length)); return false; });
        int flashbacks = 0, deaths = 0;
        jim.flashback.AddListener(jim.gameObject, (c, o) => { flashbacks++; return false; });
        jim.onDeath.AddListener(() => deaths++);
        int Sounds(string effect) => FMODStandIn.Instances.Count(x => x.Path == "event:/Bosses/GreatJim/" + effect);
        var states = new List<string>();
        int shellLeft = 10;
        var spawned = new List<GameObject>();

        // Walking in starts him. The Savior slashes him whenever he stands open on the floor, fights
        // whatever his bell sends, and once his final cry starts rings the final bell.
        GameHost.Act("Horizontal -1 12");
        for (int i = 0; i < 3000 && deaths == 0; i += 10)
        {
            if (savior.CharacterStateController.CurrentState is NormalMovement2D)
            {
                var enemy = spawned.FirstOrDefault(e => e.activeInHierarchy && e.GetComponent<EnemyHealth>().health > 0f);
                float x = 0f, side = 1f;
                if (jim.PlayerSwapTrigger.activeSelf) x = -0.9f;
                else if (enemy != null) x = enemy.transform.position.x;
                else if (jim.harmDetector.active && jim.transform.position.y < 0.5f) x = jim.transform.position.x;
                if (x != 0f)
                {
                    if (x != -0.9f) side = x < -10f ? 1f : Mathf.Sign(savior.Position.x - x);
                    Stand(savior, x == -0.9f ? x : x + side * 1.4f, -side);
                    GameHost.Act("Attack 2");
                }
            }
            GameHost.Act("wait 8");
            spawned.AddRange(Object.FindObjectsOfType<EnemyHealth>().Select(h => h.gameObject).Where(g => g.name.StartsWith("BellWalker") && !spawned.Contains(g)));
            var state = Bosses.Get<GreatJimFighter.HarmState>(jim, "currentHarmState");
            if (Changed(states, $"{jim.currentStageIndex} {state}"))
            {
                // On weakening, his timer shows the weak hits still needed; the shell is whole again
                // after each stage.
                if (state == GreatJimFighter.HarmState.Weak) Assert.Equal(2f, jim.enemyTimer.maxTime);
                if (state == GreatJimFighter.HarmState.Normal && states.Count > 1) Assert.All(jim.jimShell.pieces, p => Assert.True(p.enabled));
            }
            shellLeft = Mathf.Min(shellLeft, jim.jimShell.pieces.Count(p => p.enabled));
        }
        Assert.Equal(new List<string> { "0 Normal", "0 Weak", "1 Normal", "1 Weak", "1 Dead" }, states);
        Assert.Equal(8, shellLeft);
        // Per stage: a small hit, the one that weakens, a weak hit, the one that ends it; hits while
        // he cries out only sound (small ones).
        Assert.Equal(new[] { 2, 2, 2 }, new[] { "gethit-big", "gethit-life", "gethit-hide" }.Select(Sounds));
        Assert.True(Sounds("gethit-small") > 2);
        Assert.Equal(2, spawned.Count);
        Assert.All(spawned, e => Assert.Equal(0f, e.GetComponent<EnemyHealth>().health));
        Assert.Equal(new List<string> { "Intro", "Bell1", "Hard2", "Hard4", "Ending" }, music);
        Assert.Equal(1, flashbacks);

        // He died at the centre, when the final bell rang.
        Assert.Equal(1, deaths);
        Assert.True(bell.ringing);
        Assert.Equal(-5f, jim.transform.position.x, 0.05f);
        Assert.True(jim.animator.GetCurrentAnimatorStateInfo(0).IsName("Die"));
        Assert.False(jim.harmDetector.active);
        Assert.False(jim.worldShake.activeSelf);
        Assert.True(jim.enemyTimer.paused);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J28_the_cat_head_at_its_lever_fires_cannons_at_each_stages_generators_and_when_the_last_falls_saves_and_gives_control_back()
    {
        var player = PlayerMovementTests.EnterStartScene();
        BrainControlledCatHead cat = null;
        SimpleBrainInteractable lever = null;
        Build.Scene(() => cat = Bosses.CatHeadArena(out lever))();
        var music = new List<string>();
        GameAssets.MusicEvent.AddListener(cat.gameObject, (c, m) => { music.Add(m.Event.Path); return false; });
        int stage() => Bosses.Get<int>(cat, "currentStage");
        GameHost.Act("wait 1");
        Assert.Equal(0, stage());
        Assert.False(cat.Timer.gameObject.activeSelf);

        // At the lever, interacting hands the player's brain over: the head's timer comes up, and
        // three seconds later its cannons are loaded and the timer runs.
        GameHost.Act("Horizontal -1 25");
        GameHost.Act("Interact");
        EnemyAITests.StepUntil(() => cat.Timer.gameObject.activeSelf, 120, "the head's timer comes up");
        float connected = Time.time;
        EnemyAITests.StepUntil(() => !cat.Timer.paused, 240, "the head's timer runs");
        Assert.Equal(3f, Time.time - connected, 0.1f);
        Assert.Equal(10f, cat.Timer.TimeLeft, 0.1f);
        Assert.Equal(new List<string> { "event:/Music/Cat1" }, music);
        EnemyAITests.StepUntil(() => cat.Cannons[0].readyToShoot && cat.Cannons[1].readyToShoot, 60, "the cannons are loaded");

        // Its cannons fire the selected one's spike at the generators: the left (selected first) at
        // the first stage's; the second stage (8 s) needs both, the right one picked with the stick;
        // the third is the right one again.
        void Select(float side) => GameHost.Act($"Horizontal {side} 3");
        void Fire(int cannon)
        {
            EnemyAITests.StepUntil(() => cat.Cannons[cannon].readyToShoot, 240, "the cannon is loaded");
            Assert.True(cat.Cannons[cannon].bulb.backSprite.color == cat.Cannons[cannon].bulb.onColor);
            GameHost.Act("Attack 2");
            GameHost.Act("wait 20");
        }
        Fire(0);
        EnemyAITests.StepUntil(() => stage() == 1, 90, "the second stage");
        Assert.Equal(8f, cat.Timer.TimeLeft, 0.1f);
        Select(1);
        Fire(1);
        Select(-1);
        Fire(0);
        EnemyAITests.StepUntil(() => stage() == 2, 90, "the third stage");
        Select(1);
        Fire(1);
        EnemyAITests.StepUntil(() => cat.doneCat, 90, "the head is beaten");
        Assert.False(cat.deadCat);
        Assert.Equal(new List<string> { "event:/Music/Cat1", "event:/Music/Cat2", "event:/Music/Cat3" }, music);
        Assert.NotNull(FMODStandIn.Last("event:/Bosses/Cat/Win"));
        Assert.True(cat.Timer.paused);
        Assert.Same(GameAssets.CheckpointSpawn, SaveGameManager.Instance.CurrentSave.currentSpawnPoint);

        // It winds down for three seconds, then gives the player back and the elevator goes.
        Assert.IsType<PlayAnimation2D>(player.CharacterStateController.CurrentState);
        EnemyAITests.StepUntil(() => cat.Elevator.state == UnityEngine.Playables.PlayState.Playing, 300, "the elevator goes");
        Assert.Equal(180f, cat.rotors[0].origin.eulerAngles.z, 1f);
        Assert.True(lever.disabledInteactable);
        GameHost.Act("wait 60");
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }
}
