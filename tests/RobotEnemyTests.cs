// J26 for the robots: the small robot that follows with its spikes charged, the tall robots' steam and
// bulb attacks, the machete bell's jump attack, the column robot hazard and the friendly big robot's
// sleep. Their prefabs are built here from the values the code reads (placeholders where the real data
// is missing), on the shared enemy builders of start/EnemyPrefabs.cs.
using System.Collections.Generic;
using System.Linq;
using DV.Events;
using DV.SpriteToolkit;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using PowerTools;
using UnityEngine;
using Xunit;
using static EnemyAITests;

public class RobotEnemyTests
{
    /// <summary>
    /// Sets a member by its name through Bosses.Field. The robot builders use it where they don't
    /// assign a field directly.
    /// </summary>
    static void Field(Object target, string name, object value) => Bosses.Field(target, name, value);

    /// <summary>
    /// A robot enemy: body, movement, hit and death states, the attack state `attack` (entered from
    /// the movement when its action starts), and a brain that waits until it sees the player, follows him and, within
    /// reach after following `wait` seconds, presses attack (held `hold` seconds), then follows again
    /// after `rest`.
    /// </summary>
    static GameObject Robot<T>(string name, Vector2 size, float health, float reach, float wait, float hold, float rest, System.Action<T, GameObject, GameObject> setUp) where T : CharacterState
    {
        // EnemyBody returns the body and hands back its graphics child through graphics. The
        // attack's setUp below is given both.
        var robot = GameAssets.EnemyBody(name, size, health, out var graphics);
        var movement = Build.Add<BasicEnemyMovement2D>(robot, m => m.movementParameters = GameAssets.EnemyMovement);
        // setUp runs while T is added, so the attack state is given its harm boxes, sounds and
        // timings before the controller or brain exists.
        var attack = Build.Add<T>(robot, a => setUp(a, robot, graphics));
        // The hit and death states have to exist before the next line, which looks them up with
        // GetComponent so the movement can leave to them.
        GameAssets.HitAndDeathStates(robot, graphics, movement);
        movement.TryExitTo = new List<CharacterState> { robot.GetComponent<RecieveHit2D>(), robot.GetComponent<Dead2D>() };
        // A started "attack" action moves the robot from walking to the attack state. The
        // AIActionBehaviour below is what starts that action.
        movement.ActionTransitions = new List<BasicEnemyIdle2D.ActionTransition>
        {
            new BasicEnemyIdle2D.ActionTransition { action = "attack", state = attack, actionType = BasicEnemyIdle2D.ActionType.Started },
        };
        Build.Add<CharacterStateController>(robot, c => c.currentState = movement);

        // The sight box is 16 wide and the reach box is reach times 2 wide, both centred 1 above
        // the body. With a reach of 1.5, for example, the reach box is 3 wide, 1.5 to each side.
        var sight = GameAssets.Detector(robot, "Sight", new Vector2(0f, 1f), new Vector2(16f, 3f));
        var near = GameAssets.Detector(robot, "Reach", new Vector2(0f, 1f), new Vector2(reach * 2f, 3f));
        var follow = Build.Add<AIFollowBehaviour>(robot, f =>
        {
            f.actorDetectorEnter = sight;
            f.actorDetectorExit = sight;
            f.Tracking = AIFollowBehaviour.TrackStatus.Grounded;
            f.minDistance = 0.8f;
            f.minDirectionTime = 0.3f;
        });
        var press = Build.Add<AIActionBehaviour>(robot, a =>
        {
            a.actorDetector = near;
            a.holdActionFor = hold;
            a.characterActions.attack.value = true;
        });
        // The brain's loop runs idle to follow once sight detects the player. It moves from follow
        // to press after the player has been in reach for wait seconds. It returns from press to
        // follow after rest seconds, a transition with no detector.
        var idle = Build.Add<AIIdleBehaviour>(robot, i => i.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(sight, GameAssets.Detected, follow) });
        follow.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(near, GameAssets.Detected, press, wait) };
        press.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(null, Build.Asset<AITimeCondition>("Rest", c => c.timeInState = rest), follow) };
        Build.Add<CharacterBrain>(robot, b =>
        {
            b.isAI = true;
            b.aiBehaviour = idle;
        });
        return robot;
    }

    /// <summary>The Savior walks up to the enemy and slashes until it dies (at most `tries` times).</summary>
    static void SlashUntilDead(CharacterActor savior, GameObject enemy, List<GameObject> dead, int tries)
    {
        // First waits up to 60 steps for him to recover from any hit, since a harmed Savior can't
        // attack.
        StepUntil(() => !Harmed(savior), 60, "the savior stands");
        for (int i = 0; i < tries && !dead.Contains(enemy); i++)
        {
            float x = enemy.transform.position.x;
            // The enemy may move, so its x is read again after each step. He walks until he is
            // within 1.6 units or 30 steps have passed.
            for (int step = 0; step < 30 && Mathf.Abs(x - savior.Position.x) > 1.6f; step++)
            {
                GameHost.Act($"Horizontal {(x > savior.Position.x ? 1 : -1)} 2");
                x = enemy.transform.position.x;
            }
            // A step toward it turns him to it (he faces the way he last moved).
            GameHost.Act($"Horizontal {(x > savior.Position.x ? 1 : -1)} 2");
            // Each attack gets 20 waits for the hit to land and any death to be recorded before
            // the next try.
            GameHost.Act("Attack 3");
            GameHost.Act("wait 20");
        }
        // Fails the test if all the tries ran out with the enemy still alive.
        Assert.Contains(enemy, dead);
    }

    /// <summary>The Savior, with the converter that made him (it would swap any actor) taken away.</summary>
    static CharacterActor Savior()
    {
        var savior = EnemyTests.EnterAsSavior();
        // Object.Destroy only takes effect at the end of the frame, so one wait runs before any
        // enemy is built.
        Object.Destroy(GameObject.Find("Converter"));
        GameHost.Act("wait 1");
        return savior;
    }

    /// <summary>
    /// This reads false again once he has left Harmed2D, which is why StepUntil can wait on either
    /// value.
    /// </summary>
    static bool Harmed(CharacterActor player) => player.CharacterStateController.CurrentState is Harmed2D;

    // ------------------------------------------------------------------------------------ small robot

    static GameObject SmallRobot(VoidGameEvent charged) => Robot<SmallRobotFollowAttack2D>("SmallRobot", new Vector2(0.9f, 0.9f), 2f, 1.5f, 1.5f, 0.1f, 0.6f, (a, robot, graphics) =>
    {
        a.movementParameters = GameAssets.EnemyMovement;
        // These spikes are the harm box the test watches: off while charging, on once the robot is
        // charged.
        a.harmBody = Bosses.Harm(graphics, "Spikes", new Vector3(0f, 0.45f), new Vector2(1.5f, 1.3f));
        // The test counts this event. It is raised once when the spikes charge and again when they
        // discharge.
        a.anticipationDone = charged;
        a.toolkitReference = Build.Add<SpriteToolkitReference>(graphics);
        a.HarmingToolkit = Build.Add<SpriteToolkit>(graphics);
        a.particles = Bosses.Particles(robot, "Sparks");
        a.loading = FMODStandIn.Event("event:/Enemies/SmallRobot/Loading");
        // With 0.5 seconds of activation, the test expects the spikes to harm between 0.45 and 0.6
        // s after the attack starts.
        a.activationTime = 0.5f;
    });

    [Fact]
    public void J26_the_small_robot_charges_its_spikes_near_the_savior_follows_him_harming_discharges_and_dies_back_to_its_pool()
    {
        var savior = Savior();
        var dead = EnemyTests.DeadEnemies();
        var charged = Build.Asset<VoidGameEvent>("SpikesCharged");
        // The pool's prefab is the built robot, and the spawner at x -5 takes its instance from
        // this pool.
        var pool = Build.Asset<PrefabPoolReference>("SmallRobotPool", p => p.prefab = SmallRobot(charged));
        PoolInstantiator spawner = null;
        Build.Scene(() => spawner = EnemyTests.Spawner(pool, new Vector3(-5f, 0f)))();
        var robot = Object.FindObjectOfType<SmallRobotFollowAttack2D>();
        var spikes = robot.harmBody;
        var colour = robot.HarmingToolkit;
        int raised = 0;
        // Counts every raise of the charged event for this robot; the test expects 1 after
        // charging and 2 after discharging.
        charged.AddListener(robot.gameObject, (c, v) => { raised++; return false; });

        // Near him it presses attack: stopped, the colour eases in, and only after half a second
        // the spikes harm.
        StepUntil(() => State(robot.gameObject) == robot, 240, "the robot charges");
        // Times from the moment the robot enters its attack state, not from when it spawned.
        float started = Time.time;
        Assert.False(spikes.Harming);
        Assert.True(FMODStandIn.Last("event:/Enemies/SmallRobot/Loading").IsPlaying);
        StepUntil(() => spikes.Harming, 60, "the spikes are charged");
        Assert.InRange(Time.time - started, 0.45f, 0.6f);
        Assert.Equal(1, raised);
        Assert.Equal(1f, colour.colorReplacement.Contribution, 1);
        Assert.False(FMODStandIn.Last("event:/Enemies/SmallRobot/Loading").IsPlaying);

        // Charged, it follows him and the spikes harm him; the next press discharges them and it
        // walks on with the basic movement.
        StepUntil(() => Harmed(savior), 120, "the spikes harm the savior");
        StepUntil(() => !spikes.Harming, 180, "the spikes are discharged");
        Assert.Equal(2, raised);
        Assert.Equal(0f, colour.colorReplacement.Contribution, 1);
        // Once discharged, it should be back in BasicEnemyMovement2D within 10 steps.
        StepUntil(() => State(robot.gameObject) is BasicEnemyMovement2D, 10, "it walks on");

        // Slashed, it dies and goes back to its pool: the spawner's next one is the same.
        SlashUntilDead(savior, robot.gameObject, dead, 20);
        Assert.Single(dead);
        Assert.False(spikes.Harming);
        StepUntil(() => !robot.gameObject.activeSelf, 120, "the dead robot leaves");
        spawner.Instantiate();
        Assert.True(robot.gameObject.activeSelf);
        // The returning robot is placed back at the spawner's x of -5.
        Assert.Equal(-5f, robot.transform.position.x, 2);
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------------------------ tall robots

    /// <summary>The tall robot that vents steam from its top while attack is held (1.2 s), its body harming.</summary>
    static GameObject SteamRobot() => Robot<TallRobotSteamAttack2D>("SteamRobot", new Vector2(1f, 2.4f), 2f, 1.5f, 0.5f, 1.2f, 3f, (a, robot, graphics) =>
    {
        a.movementParameters = GameAssets.EnemyMovement;
        a.harmBody = Bosses.Harm(graphics, "Body", new Vector3(0f, 1.2f), new Vector2(1.3f, 2.4f));
        // The steam sits 3.2 above the graphics, over the top of the 2.4-tall body.
        var steam = Build.Child(graphics, "Steam", new Vector3(0f, 3.2f));
        a.vapor = Build.Add<Vapor>(steam, v =>
        {
            v.harm = Bosses.Harm(steam, "Harm", Vector3.zero, new Vector2(1f, 1.6f), Harm2D.HarmType.Vapor);
            v.anim = Bosses.Animator(steam, "Off", "On", "Off");
            v.vaporSound = new FMODEvent { Event = FMODStandIn.Event("event:/Enemies/TallRobot/Steam") };
        });
        a.toolkitReference = Build.Add<SpriteToolkitReference>(graphics);
        // The robot uses this profile while its body harms. Once it walks on, the steam test
        // expects the reference's profile to be null again.
        a.HarmingProfile = Build.Asset<SpriteToolkitProfile>("SteamHarming");
        a.particles = Bosses.Particles(robot, "Steam");
    });

    /// <summary>
    /// The tall robot whose bulb grows a harming ball (to 6 across in 0.5 s, held to 1 s, shrunk in 0.5 s),
    /// its body harming all along.
    /// </summary>
    static GameObject BulbRobot() => Robot<TallRobotBulbAttack2D>("BulbRobot", new Vector2(1f, 2.4f), 2f, 3f, 0.5f, 0.1f, 6f, (a, robot, graphics) =>
    {
        Field(a, "movementParameters", GameAssets.EnemyMovement);
        a.harmBody = Bosses.Harm(graphics, "Body", new Vector3(0f, 1.2f), new Vector2(1.3f, 2.4f));
        a.particles = Bosses.Particles(robot, "Sparks");
        // When the ball finishes, control passes to the robot's walking state.
        a.onFinished = robot.GetComponent<BasicEnemyMovement2D>();
        a.attacking = FMODStandIn.Event("event:/Enemies/TallRobot/Bulb");
        // The ball takes 0.5 s to grow, harms for 1 s and takes 0.5 s to shrink. The test allows
        // 2.4 to 2.7 s for the whole state.
        a.timeToMax = 0.5f;
        a.timeHarming = 1f;
        a.timeToZero = 0.5f;
        a.ballGrow = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        a.ballContract = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        var ball = Build.Child(graphics, "Ball", new Vector3(0f, 2f));
        // The ball's trigger is off until the attack grows it, and the test checks it is disabled
        // both before and after.
        a.ballCollider = Build.Add<CircleCollider2D>(ball, c => c.isTrigger = true);
        Build.Add<Harm2D>(ball, h => h.harmType = Harm2D.HarmType.Hit);
        a.ballBase = Build.Add<SpriteRenderer>(ball);
        a.ballEffect = Build.Add<SimpleSpriteAnimator>(ball, e => e.defaultAnim = new AnimationClip { name = "Bulb" });
        a.ballParticles = Bosses.Particles(ball, "Particles");
    });

    [Fact]
    public void J26_the_tall_robot_vents_steam_while_attack_is_held_cools_down_walks_on_and_dies_of_slashes()
    {
        var savior = Savior();
        var dead = EnemyTests.DeadEnemies();
        // Its 1.5 reach and 0.5 wait put it into the attack half a second after the Savior comes
        // within 1.5 units.
        var steamer = Object.Instantiate(SteamRobot(), new Vector3(-5f, 0f), Quaternion.identity).GetComponent<TallRobotSteamAttack2D>();
        var vapor = steamer.vapor.harm;

        // Near him it holds attack: the steam comes on at once, the body harms only after half a
        // second; released, the steam stops and the body cools down in another half second.
        StepUntil(() => State(steamer.gameObject) == steamer, 240, "the steam robot attacks");
        float started = Time.time;
        // The steam harms from the first attack step, while the body only starts after the 0.5 s
        // delay checked below.
        Assert.True(vapor.Harming);
        Assert.False(steamer.harmBody.Harming);
        Assert.True(FMODStandIn.Last("event:/Enemies/TallRobot/Steam").IsPlaying);
        StepUntil(() => steamer.harmBody.Harming, 60, "the body harms");
        Assert.InRange(Time.time - started, 0.45f, 0.6f);
        StepUntil(() => !vapor.Harming, 120, "the steam stops with the release");
        // The attack is held for 1.2 s, so the steam stops between 1.2 and 1.35 s after the start.
        Assert.InRange(Time.time - started, 1.2f, 1.35f);
        Assert.True(steamer.harmBody.Harming);
        Assert.False(FMODStandIn.Last("event:/Enemies/TallRobot/Steam").IsPlaying);
        StepUntil(() => State(steamer.gameObject) is BasicEnemyMovement2D, 60, "it walks on");
        // The body keeps harming for about 0.5 s after the release, which makes 1.65 to 1.85 s
        // after the start.
        Assert.InRange(Time.time - started, 1.65f, 1.85f);
        Assert.False(steamer.harmBody.Harming);
        Assert.Null(steamer.toolkitReference.ToolkitProfile);
        SlashUntilDead(savior, steamer.gameObject, dead, 20);
        Assert.Single(dead);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J26_the_tall_robot_killed_while_its_body_harms_stops_harming()
    {
        Savior();
        var steamer = Object.Instantiate(SteamRobot(), new Vector3(-5f, 0f), Quaternion.identity).GetComponent<TallRobotSteamAttack2D>();
        StepUntil(() => steamer.harmBody.Harming, 300, "the body harms");

        // Spikes under it while it harms: it dies, and neither its body nor its steam harms any more.
        Build.Scene(() => Bosses.Harm(Build.Root("Spikes", steamer.transform.position), "Harm", new Vector3(0f, 0.5f), Vector2.one, Harm2D.HarmType.Spikes, harming: true))();
        StepUntil(() => State(steamer.gameObject) is Dead2D, 10, "the robot dies");
        Assert.False(steamer.harmBody.Harming);
        Assert.False(steamer.vapor.harm.Harming);
        Assert.False(FMODStandIn.Last("event:/Enemies/TallRobot/Steam").IsPlaying);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J26_the_tall_robots_bulb_grows_its_ball_near_the_savior_holds_and_shrinks_it_then_it_walks_on_and_dies_of_slashes()
    {
        var savior = Savior();
        var dead = EnemyTests.DeadEnemies();
        // Its body harms from the start; near him the ball grows after half a second to 3 units'
        // reach, harms him, shrinks, and the robot walks on.
        var bulb = Object.Instantiate(BulbRobot(), new Vector3(-4.5f, 0f), Quaternion.identity).GetComponent<TallRobotBulbAttack2D>();
        GameHost.Act("wait 1");
        Assert.True(bulb.harmBody.Harming);
        Assert.False(bulb.ballCollider.enabled);
        StepUntil(() => State(bulb.gameObject) == bulb, 240, "the bulb robot attacks");
        float started = Time.time;
        float largest = 0f;
        bool harmed = false;
        // Steps once at a time while the robot stays in its attack, at most 300 steps. It keeps
        // the largest ball radius and notes whether the Savior was harmed.
        for (int i = 0; i < 300 && State(bulb.gameObject) == bulb; i++)
        {
            EngineStandIn.Step(1);
            largest = Mathf.Max(largest, bulb.ballCollider.radius);
            harmed |= Harmed(savior);
        }
        Assert.InRange(Time.time - started, 2.4f, 2.7f);
        // A radius of 3 matches the ball being 6 across.
        Assert.Equal(3f, largest, 1);
        Assert.True(harmed, "the ball harms the savior");
        // The Exit trigger fires exactly once, when the attack ends.
        Assert.Equal(1, MediaStandIn.TriggerCount(bulb.GetComponentInChildren<Animator>(), "Exit"));
        Assert.False(bulb.ballCollider.enabled);
        Assert.True(bulb.harmBody.Harming);

        SlashUntilDead(savior, bulb.gameObject, dead, 20);
        Assert.Single(dead);
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------------------------ machete bell

    [Fact]
    public void J26_the_machete_bell_leaps_lands_where_it_rose_shoots_then_walks_on_and_its_leap_gives_way_to_hits()
    {
        var savior = Savior();
        var dead = EnemyTests.DeadEnemies();
        var bolts = Bosses.Bolts("BellBolt");
        // It leaps 2 units after 0.2 s, rises for 0.68 s and falls for 0.12 s, shoots ahead as it
        // lands, and is done after 1.5 s.
        var prefab = Robot<MacheteBellJumpAttack2D>("MacheteBell", new Vector2(0.9f, 1.4f), 2f, 2f, 0.5f, 0.1f, 2.5f, (a, robot, graphics) =>
        {
            Field(a, "movementParameters", GameAssets.EnemyMovement);
            // It jumps at 0.2 s, lands at 1 s and ends the attack at 1.5 s, with a jump height of
            // 2.
            Field(a, "timeToJumpStart", 0.2f);
            Field(a, "timeToJumpEnd", 1f);
            Field(a, "timeToAttackEnd", 1.5f);
            Field(a, "jumpHeight", 2f);
            var shot = new UnityEngine.Events.UnityEvent();
            // The ShootEvent's persistent call fires the shooter, which sits 0.6 ahead and 0.7 up
            // at -90 degrees.
            EngineStandIn.AddPersistentListener(shot, Bosses.Shooter(graphics, "Shooter", bolts, (new Vector3(0.6f, 0.7f), -90f)), nameof(ProjectileShooter.Shoot));
            Field(a, "ShootEvent", shot);
        });
        var bell = Object.Instantiate(prefab, new Vector3(-5f, 0f), Quaternion.identity);
        var leap = bell.GetComponent<MacheteBellJumpAttack2D>();
        var actor = bell.GetComponent<CharacterActor>();
        int shots = 0;
        Bosses.Get<UnityEngine.Events.UnityEvent>(leap, "ShootEvent").AddListener(() => shots++);

        StepUntil(() => State(bell) == leap, 240, "the bell leaps at the savior");
        float started = Time.time;
        var from = actor.Position;
        float top = from.y, shotAt = 0f, yAtShot = 0f;
        for (int i = 0; i < 120 && State(bell) == leap; i++)
        {
            EngineStandIn.Step(1);
            top = Mathf.Max(top, actor.Position.y);
            // Records the time and height of the first step on which a bolt is in flight.
            if (shotAt == 0f && Bosses.Flying(bolts) > 0) (shotAt, yAtShot) = (Time.time - started, actor.Position.y);
            // The leap is straight up, so x must not move on any step.
            Assert.Equal(from.x, actor.Position.x, 2);
        }
        Assert.InRange(top, from.y + 2f, from.y + 2.4f);
        // The shot comes as it lands, near the 1 s jump end, and at its starting height.
        Assert.InRange(shotAt, 0.95f, 1.1f);
        Assert.Equal(from.y, yAtShot, 2);
        Assert.Equal(1, Bosses.Flying(bolts));
        Assert.IsType<BasicEnemyMovement2D>(State(bell));
        Assert.InRange(Time.time - started, 1.45f, 1.6f);

        // Slashed in the middle of its next leap, it drops it for the hit; two hits kill it.
        StepUntil(() => State(bell) == leap, 240, "the bell leaps again");
        SlashUntilDead(savior, bell, dead, 20);
        GameHost.Act("wait 60");
        // Only the first leap shot, so the slashed second leap never reached its shot.
        Assert.Equal(1, shots);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J26_the_machete_bell_slashed_while_it_rises_rises_no_more_and_falls_back_down()
    {
        var savior = Savior();
        var prefab = Robot<MacheteBellJumpAttack2D>("MacheteBell", new Vector2(0.9f, 1.4f), 2f, 2f, 0.5f, 0.1f, 2.5f, (a, robot, graphics) =>
        {
            Field(a, "movementParameters", GameAssets.EnemyMovement);
            Field(a, "timeToJumpStart", 0.2f);
            Field(a, "timeToJumpEnd", 1f);
            Field(a, "timeToAttackEnd", 1.5f);
            Field(a, "jumpHeight", 2f);
            Field(a, "ShootEvent", new UnityEngine.Events.UnityEvent());
        });
        var bell = Object.Instantiate(prefab, new Vector3(-5f, 0f), Quaternion.identity);
        var leap = bell.GetComponent<MacheteBellJumpAttack2D>();
        var actor = bell.GetComponent<CharacterActor>();
        StepUntil(() => State(bell) == leap, 240, "the bell leaps at the savior");
        // Waits until it is 0.4 above the ground, partway into the rise.
        StepUntil(() => actor.Position.y > 0.4f, 60, "it rises");

        // One step toward the bell turns him to face it before the slash.
        GameHost.Act($"Horizontal {(bell.transform.position.x > savior.Position.x ? 1 : -1)} 1");
        GameHost.Act("Attack 3");
        StepUntil(() => State(bell) is RecieveHit2D, 10, "the slash hits it");
        float hitAt = actor.Position.y, top = hitAt;
        for (int i = 0; i < 40; i++)
        {
            EngineStandIn.Step(1);
            top = Mathf.Max(top, actor.Position.y);
        }
        // After the hit it may rise at most 0.1 more and must be back on the ground at y 0.
        Assert.InRange(top, hitAt, hitAt + 0.1f);
        Assert.Equal(0f, actor.Position.y, 2);
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------------------------ column robot

    [Fact]
    public void J26_the_column_robot_bobs_through_its_band_at_its_own_pace_and_comes_down_on_the_savior()
    {
        var savior = Savior();
        ColumnRobot column = null;
        // Its band is 3 units (y 1..4 around where it is placed, y 2.5); it harms what it touches.
        Build.Scene(() =>
        {
            // It is centred above the Savior at y 2.5, so its lowest point reaches him.
            var go = Build.Root("ColumnRobot", new Vector3(savior.Position.x, 2.5f));
            Bosses.Box(go, new Vector2(1f, 1f), new Vector2(0f, 0.5f));
            Build.Add<Harm2D>(go, h => h.harmType = Harm2D.HarmType.Hit);
            column = Build.Add<ColumnRobot>(go, c =>
            {
                c.distance = 3f;
                c.speed = 2f;
            });
        })();
        GameHost.Act("wait 1");
        // The pace may differ from the speed of 2 that was set, but it must stay within 0.5 of it.
        Assert.InRange(column.speed, 1.5f, 2.5f);
        float low = float.MaxValue, high = float.MinValue;
        bool harmed = false;
        int turns = 0;
        float last = column.transform.position.y, direction = 0f;
        for (int i = 0; i < 360; i++)
        {
            EngineStandIn.Step(1);
            // Counts a turn each time the sign of the step's movement flips. The first step only
            // sets the direction, so it is never counted.
            float y = column.transform.position.y, d = Mathf.Sign(y - last);
            if (direction != 0f && d != direction) turns++;
            (last, direction) = (y, d);
            low = Mathf.Min(low, y);
            high = Mathf.Max(high, y);
            harmed |= Harmed(savior);
        }
        Assert.InRange(low, 0.95f, 1.05f);
        Assert.InRange(high, 3.95f, 4.05f);
        // Over 360 steps, a band of 3 at about 2 units per second gives 2 to 4 turns.
        Assert.InRange(turns, 2, 4);
        Assert.True(harmed, "it comes down on the savior");
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------------------------ friendly big robot

    [Fact]
    public void J26_the_friendly_big_robot_sleeps_until_its_driver_attacks_wakes_walks_by_his_input_and_goes_back_to_sleep()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var wokeUp = Build.Asset<AnimationGameEvent>("BigRobotWakeUpFinished");
        GameObject robot = null;
        Build.Scene(() =>
        {
            robot = GameAssets.EnemyBody("BigRobotFriendly", new Vector2(2.4f, 2.6f), 1f, out var graphics);
            // Its clips: waking up (1 s) and going to sleep from awake (1 s) end in WakeUpFinished.
            var animator = graphics.GetComponent<Animator>();
            // The Awake trigger leads the animator into WakeUp. Both the WakeUp and IdleAwake
            // clips raise wokeUp at 1 s.
            MediaStandIn.AddTriggerTransition(animator.runtimeAnimatorController, "Awake", "WakeUp");
            Bosses.ClipEvent(animator, "WakeUp", 1f, wokeUp);
            Bosses.ClipEvent(animator, "IdleAwake", 1f, wokeUp);
            var movement = Build.Add<BasicEnemyMovement2D>(robot, m => m.movementParameters = GameAssets.EnemyMovement);
            var sleep = Build.Add<BigRobotFriendlySleep>(robot, z =>
            {
                Field(z, "movementParameters", GameAssets.EnemyMovement);
                z.WakeUpFinished = wokeUp;
                z.wakeUp = FMODStandIn.Event("event:/Robots/BigRobot/WakeUp");
                z.toSleep = FMODStandIn.Event("event:/Robots/BigRobot/ToSleep");
            });
            // As its driver gets up, the disconnection's interact sends it back to sleep.
            movement.TryExitTo = new List<CharacterState>();
            // An interact action started while it walks sends it to sleep. The disconnection below
            // starts exactly that action.
            movement.ActionTransitions = new List<BasicEnemyIdle2D.ActionTransition>
            {
                new BasicEnemyIdle2D.ActionTransition { action = "interact", state = sleep, actionType = BasicEnemyIdle2D.ActionType.Started },
            };
            // Both the state controller and the brain start at rest: asleep, with an idle
            // behaviour that has no transitions of its own.
            Build.Add<CharacterStateController>(robot, c => c.currentState = sleep);
            var idle = Build.Add<AIIdleBehaviour>(robot, i => i.Transitions = new List<AIBehaviourTransition>());
            var driven = Build.Add<AIExternalBrainBehaviour>(robot, e =>
            {
                // Connecting and disconnecting each take 0.5 s. On disconnection the brain presses
                // interact and then returns to idle.
                e.connectionDelay = 0.5f;
                e.disconnectionDelay = 0.5f;
                e.ActionsToSkip = new List<string>();
                e.onDisconnection = new CharacterActions();
                e.onDisconnection.interact.value = true;
                e.disconnectToBehaviour = idle;
            });
            Build.Add<CharacterBrain>(robot, b =>
            {
                b.isAI = true;
                b.aiBehaviour = idle;
            });
            // The instance at x -10 replaces the template in robot, so everything after this
            // refers to the copy.
            robot = Object.Instantiate(robot, new Vector3(-10f, 0f), Quaternion.identity);
            var seat = Build.Root("Seat", new Vector3(1f, 0f));
            Bosses.Box(seat, new Vector2(1.5f, 2f), new Vector2(0f, 1f));
            Build.Add<BrainControlInteractable>(seat, s =>
            {
                s.externalBrain = robot.GetComponent<AIExternalBrainBehaviour>();
                // The seat at x 1 hands control to the robot's external brain 0.5 s after he sits.
                s.delayToControl = 0.5f;
                s.enterRequest = new PlayAnimation2D.AnimationRequest { Name = "SitEnter" };
                s.exitRequest = new PlayAnimation2D.AnimationRequest { Name = "SitExit", ExitOnFinished = true };
                var prompt = Build.Child(seat, "Prompt");
                s.prompt = Build.Add<ActionPrompt>(prompt, p =>
                {
                    p.Prompt = "[0]";
                    p.Actions = new List<string> { "interact" };
                    p.canvasGroup = Build.Add<CanvasGroup>(prompt);
                    p.text = Build.Child<TMPro.TextMeshProUGUI>(prompt, "Text");
                });
            });
        })();
        var sleep = robot.GetComponent<BigRobotFriendlySleep>();
        var actor = robot.GetComponent<CharacterActor>();
        var animator = robot.GetComponentInChildren<Animator>();
        // Counts the wake-up sounds started so far, so each attack can be checked as starting
        // exactly one more.
        int wakeUps() => FMODStandIn.Instances.Count(e => e.Path == "event:/Robots/BigRobot/WakeUp");

        // Seated, he drives it: asleep, it doesn't walk.
        GameHost.Act("Horizontal 1 10");
        GameHost.Act("Interact");
        GameHost.Act("wait 60");
        // Sixty waits after the interact, the robot is connected but still in IdleSleep.
        Assert.Equal(AIExternalBrainBehaviour.State.Connected, robot.GetComponent<AIExternalBrainBehaviour>().currentState);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("IdleSleep"));
        GameHost.Act("Horizontal 1 30");
        // Asleep, it ignores his walking input and stays at x -10.
        Assert.Equal(-10f, actor.Position.x, 2);
        Assert.Same(sleep, State(robot));

        // His attack wakes it: a second later, awake, it walks by his input.
        int before = wakeUps();
        GameHost.Act("Attack 3");
        Assert.Equal(1, MediaStandIn.TriggerCount(animator, "Awake"));
        Assert.Equal(before + 1, wakeUps());
        GameHost.Act("wait 50");
        // After 50 waits it is still waking; by 65 it has reached BasicEnemyMovement2D.
        Assert.Same(sleep, State(robot));
        GameHost.Act("wait 15");
        Assert.IsType<BasicEnemyMovement2D>(State(robot));
        GameHost.Act("Horizontal 1 30");
        Assert.True(actor.Position.x > -9f, $"x {actor.Position.x}");

        // As he gets up it goes back to sleep (its go-to-sleep clip ends it asleep): seated again,
        // his attack wakes it once more.
        GameHost.Act("Interact");
        GameHost.Act("wait 5");
        Assert.Same(sleep, State(robot));
        // Getting up brings it back to the sleep state, but the animator is still on IdleAwake
        // until its go-to-sleep clip ends.
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("IdleAwake"));
        Assert.NotNull(FMODStandIn.Last("event:/Robots/BigRobot/ToSleep"));
        GameHost.Act("wait 85");
        // After 85 more waits it is fully disconnected, so he can sit again.
        Assert.Equal(AIExternalBrainBehaviour.State.Disconnected, robot.GetComponent<AIExternalBrainBehaviour>().currentState);
        GameHost.Act("Interact");
        GameHost.Act("wait 60");
        GameHost.Act("Attack 3");
        // The second attack fires the Awake trigger a second time, and the robot is still asleep
        // right after it.
        Assert.Equal(2, MediaStandIn.TriggerCount(animator, "Awake"));
        Assert.Same(sleep, State(robot));
        TestData.AssertNoErrors();
    }
}
