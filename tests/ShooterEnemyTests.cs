using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static EnemyAITests;

/// <summary>
/// The enemies that shoot (the gunner's shooting attack state, the flying and the ground shooter, the
/// window shooter) and Jim's shout, built as their prefabs would hold them, near the player.
/// </summary>
public class ShooterEnemyTests
{
    static System.Reflection.FieldInfo Member(Object target, string name) => target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    static void Field(Object target, string name, object value) => Member(target, name).SetValue(target, value);

    /// <summary>A trigger box on the object.</summary>
    static BoxCollider2D Box(GameObject go, Vector2 size, Vector2 offset = default) => Build.Add<BoxCollider2D>(go, b =>
    {
        b.isTrigger = true;
        b.size = size;
        b.offset = offset;
    });

    /// <summary>The enemies' bullets: kinematic, flying along their up, harming the player, broken by what they harm.</summary>
    static PrefabPoolReference Bullets(string name)
    {
        var bullet = EngineStandIn.Prefab(name);
        var body = Build.Add<Rigidbody2D>(bullet, r => r.bodyType = RigidbodyType2D.Kinematic);
        Build.Add<CircleCollider2D>(bullet, c =>
        {
            c.isTrigger = true;
            c.radius = 0.2f;
        });
        var harm = Build.Add<Harm2D>(bullet, h => h.harmType = Harm2D.HarmType.EnemyProjectile);
        Build.Add<Projectile>(bullet, p =>
        {
            p.body = body;
            p.harm = harm;
            p.speed = 10f;
            p.timeAlive = 2f;
            p.harmedSomethingBreaksIt = true;
            p.collitionTimeAlive = 0.1f;
        });
        return Build.Asset<PrefabPoolReference>(name, p => p.prefab = bullet);
    }

    /// <summary>A shooter firing the pool's bullets from the origins (local position and the angle of their up).</summary>
    static ProjectileShooter Shooter(GameObject parent, string name, PrefabPoolReference pool, params (Vector3 at, float angle)[] origins)
    {
        var go = Build.Child(parent, name);
        var list = new List<Transform>();
        foreach (var (at, angle) in origins)
        {
            var o = Build.Child(go, "Origin", at);
            o.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            list.Add(o.transform);
        }
        return Build.Add<ProjectileShooter>(go, s =>
        {
            s.ProjectilePool = pool;
            s.Origins = list;
        });
    }

    /// <summary>Bullets out of their pool now.</summary>
    static List<Projectile> Flying() => Object.FindObjectsOfType<Projectile>().ToList();

    /// <summary>
    /// The gunner: a character enemy (the walker's body, hit and death states) that follows the player it
    /// sees and, within five units, stops and shoots ahead: the shot 0.4 s into its 1 s shooting attack.
    /// </summary>
    static GameObject Gunner(VoidGameEvent shotDone)
    {
        var gunner = GameAssets.EnemyBody("Gunner", new Vector2(0.9f, 1.4f), 3f, out var graphics);
        var gun = Shooter(graphics, "Gun", Bullets("GunnerBullets"), (new Vector3(0.6f, 0.8f), -90f));
        var movement = Build.Add<BasicEnemyMovement2D>(gunner, m => m.movementParameters = GameAssets.EnemyMovement);
        var shoot = Build.Add<ShootingAttack2D>(gunner, a =>
        {
            Field(a, "movementParameters", GameAssets.EnemyMovement);
            Field(a, "delayToShootEvent", 0.4f);
            Field(a, "AttackTime", 1f);
            a.eventOnFinished = shotDone;
            EngineStandIn.AddPersistentListener((UnityEvent)Member(a, "ShootEvent").GetValue(a), gun, nameof(ProjectileShooter.Shoot));
        });
        GameAssets.HitAndDeathStates(gunner, graphics, movement);
        movement.TryExitTo = new List<CharacterState> { gunner.GetComponent<RecieveHit2D>(), gunner.GetComponent<Dead2D>() };
        movement.ActionTransitions = new List<BasicEnemyIdle2D.ActionTransition>
        {
            new BasicEnemyIdle2D.ActionTransition { action = "attack", state = shoot, actionType = BasicEnemyIdle2D.ActionType.Started },
        };
        Build.Add<CharacterStateController>(gunner, c => c.currentState = movement);

        var sight = GameAssets.Detector(gunner, "Sight", new Vector2(0f, 1f), new Vector2(16f, 3f));
        var range = GameAssets.Detector(gunner, "Range", new Vector2(0f, 1f), new Vector2(10f, 3f));
        var patrol = Build.Add<AIPatrolBehaviour>(gunner, p => p.startDirection = AIPatrolBehaviour.Direction.right);
        var follow = Build.Add<AIFollowBehaviour>(gunner, f =>
        {
            f.actorDetectorEnter = sight;
            f.actorDetectorExit = sight;
            f.Tracking = AIFollowBehaviour.TrackStatus.Grounded;
            f.minDistance = 0.8f;
            f.minDirectionTime = 0.3f;
        });
        var fire = Build.Add<AIAttackBehaviour>(gunner, a => a.actorDetector = range);
        patrol.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(sight, GameAssets.Detected, follow) };
        follow.Transitions = new List<AIBehaviourTransition>
        {
            GameAssets.Transition(range, GameAssets.Detected, fire),
            GameAssets.Transition(sight, GameAssets.NotDetected, patrol, 0.5f),
        };
        fire.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(shoot, GameAssets.StateExited, null, 0.1f) };
        fire.Transitions[0].destinationIsPrevBehaviour = true;
        Build.Add<CharacterBrain>(gunner, b =>
        {
            b.isAI = true;
            b.aiBehaviour = patrol;
        });
        return gunner;
    }

    /// <summary>The Savior at x -2 facing left; the converter that made him is put away, so he may walk past it.</summary>
    static CharacterActor Savior()
    {
        var savior = EnemyTests.EnterAsSavior();
        Object.FindObjectOfType<PlayerSwapper>().gameObject.SetActive(false);
        return savior;
    }

    [Fact]
    public void J26_the_gunner_shoots_the_savior_from_range_a_slash_cuts_its_shot_short_it_dies_and_goes_back_to_its_pool()
    {
        var savior = Savior();
        var dead = EnemyTests.DeadEnemies();
        var shotDone = Build.Asset<VoidGameEvent>("GunnerShotDone");
        var pool = Build.Asset<PrefabPoolReference>("GunnerPool", p => p.prefab = Gunner(shotDone));
        PoolInstantiator spawner = null;
        Build.Scene(() => spawner = EnemyTests.Spawner(pool, new Vector3(-9f, 0f)))();
        var gunner = Object.FindObjectOfType<BasicEnemyMovement2D>().gameObject;
        var actor = gunner.GetComponent<CharacterActor>();
        int attacksOver = 0;
        shotDone.AddListener(gunner, (c, v) => { attacksOver++; return false; });

        // It comes within range, stops, faces the Savior and shoots: the bullet flies right into him.
        StepUntil(() => State(gunner) is ShootingAttack2D, 240, "the gunner shoots");
        float stoodAt = actor.Position.x;
        Assert.InRange(savior.Position.x - stoodAt, 4.5f, 5.5f);
        Assert.Equal(Vector3.right, actor.Forward);
        StepUntil(() => Flying().Count > 0, 30, "a bullet comes out of its pool");
        var bullet = Flying()[0];
        Assert.InRange(bullet.transform.position.x, stoodAt + 0.5f, stoodAt + 0.8f);
        StepUntil(() => State(savior.gameObject) is Harmed2D, 40, "the bullet hits the Savior");
        Assert.Equal(stoodAt, actor.Position.x, 2);
        StepUntil(() => !bullet.gameObject.activeSelf, 10, "the bullet breaks on him");

        // The attack ends 1 s after it began and it follows again.
        StepUntil(() => State(gunner) is BasicEnemyMovement2D, 40, "the shooting attack ends");
        Assert.Equal(1, attacksOver);

        // The Savior goes at it and slashes: each hit, also one in the middle of an attack, takes
        // health; attacks cut short fire no shot, but end as any other.
        int attacks = 1, shots = 1;
        gunner.GetComponentInChildren<ProjectileShooter>().OnShoot.AddListener(() => shots++);
        CharacterState last = State(gunner);
        var healths = new List<float>();
        var health = gunner.GetComponent<EnemyHealth>();
        int cutShort = 0;
        void Frames(int n)
        {
            for (int f = 0; f < n; f++)
            {
                EngineStandIn.Step(1);
                var now = State(gunner);
                if (now is ShootingAttack2D && !(last is ShootingAttack2D)) attacks++;
                if (now is RecieveHit2D && last is ShootingAttack2D) cutShort++;
                if (now is RecieveHit2D && (healths.Count == 0 || healths[^1] != health.health)) healths.Add(health.health);
                last = now;
            }
        }
        for (int i = 0; i < 30 && health.health > 0f; i++)
        {
            float dx = actor.Position.x - savior.Position.x;
            RewiredStandIn.SetAxis("move_h", dx < -1.3f ? -1f : dx > 0f ? 1f : -0.2f);
            Frames(dx < -1.3f ? 6 : 1);
            RewiredStandIn.SetAxis("move_h", 0f);
            if (dx < -1.3f) continue;
            RewiredStandIn.Press("attack");
            Frames(5);
            RewiredStandIn.Release("attack");
            Frames(25);
        }
        Assert.Equal(new List<float> { 2f, 1f, 0f }, healths);
        Assert.True(cutShort > 0, "a slash cut an attack short");
        StepUntil(() => State(gunner) is Dead2D, 30, "the gunner dies");
        Assert.Equal(new List<GameObject> { gunner }, dead);
        Assert.Equal(attacks, attacksOver);
        Assert.True(shots < attacks, $"{shots} shots of {attacks} attacks");

        // It fades and goes back to its pool: the spawner's next enemy is the same one.
        StepUntil(() => !gunner.activeSelf, 120, "the dead gunner leaves");
        spawner.Instantiate();
        Assert.True(gunner.activeSelf);
        Assert.Equal(-9f, gunner.transform.position.x, 2);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// The flying shooter: a kinematic flyer whose hits are the player's slashes; it shoots straight
    /// down at the moment of its attack clip when the player is in the narrow box below it.
    /// </summary>
    static FlyingShooter BuildFlyingShooter(Vector3 at)
    {
        var prefab = EngineStandIn.Prefab("FlyingShooter");
        var body = Build.Add<Rigidbody2D>(prefab, r => r.bodyType = RigidbodyType2D.Kinematic);
        Box(prefab, new Vector2(1f, 1f));
        var detector = Build.Add<HarmDetector>(prefab, d => d.Skip = new List<Harm2D.HarmType> { Harm2D.HarmType.Hit, Harm2D.HarmType.EnemyProjectile });
        var graphics = Build.Child(prefab, "Graphics");
        var controller = MediaStandIn.CreateAnimatorController("FlyingShooter", "Fly");
        MediaStandIn.AddTriggerTransition(controller, "Attack", "Attack");
        MediaStandIn.SetStateLength(controller, "Attack", 0.6f);
        void Raise(Animator a, AnimationGameEvent e) => e.Raise(null, EventScope.Local, new AnimationEvent(), a.transform.root.gameObject);
        MediaStandIn.AddStateEvent(controller, "Attack", 0.3f, a => Raise(a, GameAssets.FlyerAttackMoment));
        MediaStandIn.AddStateEvent(controller, "Attack", 0.6f, a =>
        {
            Raise(a, GameAssets.FlyerDoneAttacking);
            a.Play("Fly");
        });
        var zone = Build.Child(prefab, "DetectionBox", new Vector3(0f, -2f));
        zone.layer = LayerMask.NameToLayer("PlayerOnly");
        Build.Add<FlyingShooter>(prefab, f =>
        {
            f.body = body;
            f.sprite = Build.Add<SpriteRenderer>(graphics, r => r.sprite = GameAssets.EnemySprite);
            f.animator = Build.Add<Animator>(graphics, a => a.runtimeAnimatorController = controller);
            f.harmDetector = detector;
            f.shaker = Build.Add<ShakeTransform>(graphics, t => t.enabled = false);
            f.hitVisualFeedback = Build.Add<HitVisualFeedback>(graphics);
            f.DetectionBox = Box(zone, new Vector2(1f, 3f));
            f.shooter = Shooter(prefab, "Shooter", Bullets("FlyerBullets"), (new Vector3(0f, -0.6f), 180f));
            f.DoneAttacking = GameAssets.FlyerDoneAttacking;
            f.AttackMoment = GameAssets.FlyerAttackMoment;
            f.HitFreeze = GameAssets.HitFreeze;
            f.Players = GameAssets.Players;
            f.EnemyDeadEvent = GameAssets.EnemyDead;
            f.DieTimeBubbles = GameAssets.HitTimeBubbles;
            f.SkipLimits = true;
            f.impulseCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            f.impulseDuration = 0.5f;
            f.impulseMaxVelocity = 6f;
        });
        return Object.Instantiate(prefab, at, Quaternion.identity).GetComponent<FlyingShooter>();
    }

    /// <summary>The Savior jumps and slashes while the enemy is within reach above, else walks under it.</summary>
    static void SlashAbove(CharacterActor savior, Transform enemy)
    {
        float dx = enemy.position.x - savior.Position.x;
        if (Mathf.Abs(dx) < 1.5f)
        {
            GameHost.Act("Jump 8");
            GameHost.Act("Attack 3");
            GameHost.Act("wait 20");
        }
        else GameHost.Act($"Horizontal {(dx > 0 ? 1 : -1)} 5");
    }

    [Fact]
    public void J26_the_flying_shooter_chases_the_savior_shoots_him_from_above_recoils_from_slashes_and_dies()
    {
        var savior = Savior();
        var dead = EnemyTests.DeadEnemies();
        var fly = BuildFlyingShooter(new Vector3(-9f, 2.8f));
        var animator = fly.animator;

        // It flies over him and, once he is below it, its attack clip shoots straight down.
        StepUntil(() => Flying().Count > 0, 400, "the flyer shoots");
        Assert.Equal(1, MediaStandIn.TriggerCount(animator, "Attack"));
        Assert.InRange(fly.transform.position.x, savior.Position.x - 1.4f, savior.Position.x + 1.4f);
        Assert.Equal(2.8f, fly.transform.position.y, 3);
        StepUntil(() => State(savior.gameObject) is Harmed2D, 20, "the shot hits the Savior");

        // Slashed, it is knocked away from him.
        float health = fly.health;
        for (int i = 0; i < 40 && fly.health == health; i++) SlashAbove(savior, fly.transform);
        Assert.Equal(health - 1f, fly.health);
        Assert.True(Mathf.Abs(fly.transform.position.x - savior.Position.x) > 1.5f, "knocked away");
        Assert.Equal(1, MediaStandIn.TriggerCount(animator, "HitRecieved"));
        for (int i = 0; i < 80 && fly.health > 0f; i++) SlashAbove(savior, fly.transform);
        Assert.Equal(0f, fly.health);
        Assert.Equal(new List<GameObject> { fly.gameObject }, dead);
        Assert.False(fly.harmDetector.active);
        Assert.Equal(1, MediaStandIn.TriggerCount(animator, "Die"));

        // Dead, it drifts to a stop and fades out; more slashes do nothing.
        GameHost.Act("wait 100");
        Assert.Equal(0f, fly.sprite.color.a, 2);
        var at = fly.transform.position;
        GameHost.Act("wait 10");
        Assert.Equal(at, fly.transform.position);
        Assert.Single(dead);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// The ground shooter: a turret on the ground whose hits are the player's slashes, seeing the player
    /// five units either side; one shooter fires ahead (right), the other up and ahead.
    /// </summary>
    static GroundShooter BuildGroundShooter(Vector3 at)
    {
        var prefab = EngineStandIn.Prefab("GroundShooter");
        var body = Build.Add<Rigidbody2D>(prefab, r => r.bodyType = RigidbodyType2D.Kinematic);
        Box(prefab, new Vector2(1f, 1f), new Vector2(0f, 0.5f));
        var detector = Build.Add<HarmDetector>(prefab, d => d.Skip = new List<Harm2D.HarmType> { Harm2D.HarmType.Hit, Harm2D.HarmType.EnemyProjectile });
        var graphics = Build.Child(prefab, "Graphics");
        var zone = Build.Child(prefab, "DetectionBox", new Vector3(0f, 1f));
        zone.layer = LayerMask.NameToLayer("PlayerOnly");
        var bullets = Bullets("TurretBullets");
        Build.Add<GroundShooter>(prefab, g =>
        {
            g.body = body;
            g.sprite = Build.Add<SpriteRenderer>(graphics, r => r.sprite = GameAssets.EnemySprite);
            g.animator = Build.Add<Animator>(graphics, a => a.runtimeAnimatorController = MediaStandIn.CreateAnimatorController("GroundShooter", "Idle"));
            g.harmDetector = detector;
            g.hitVisualFeedback = Build.Add<HitVisualFeedback>(graphics);
            g.DetectionBox = Box(zone, new Vector2(10f, 3f));
            g.shooterPar = Shooter(prefab, "ShooterPar", bullets, (new Vector3(0.6f, 0.6f), -90f));
            g.shooterOdd = Shooter(prefab, "ShooterOdd", bullets, (new Vector3(0.6f, 0.8f), -60f));
            g.HitFreeze = GameAssets.HitFreeze;
            g.Players = GameAssets.Players;
            g.EnemyDeadEvent = GameAssets.EnemyDead;
            g.DieTimeBubbles = GameAssets.HitTimeBubbles;
        });
        return Object.Instantiate(prefab, at, Quaternion.identity).GetComponent<GroundShooter>();
    }

    [Fact]
    public void J26_the_ground_shooter_fires_its_two_guns_in_turn_while_the_savior_is_near_and_dies_of_three_slashes()
    {
        var savior = Savior();
        var dead = EnemyTests.DeadEnemies();
        var turret = BuildGroundShooter(new Vector3(-7f, 0f));
        var shots = new List<(bool par, float at)>();
        turret.shooterPar.OnShoot.AddListener(() => shots.Add((true, Time.time)));
        turret.shooterOdd.OnShoot.AddListener(() => shots.Add((false, Time.time)));

        // The Savior steps into its sight: 0.67 s later the first gun fires, hitting him.
        GameHost.Act("Horizontal -1 20");
        StepUntil(() => shots.Count == 1, 60, "the turret shoots");
        Assert.True(shots[0].par);
        StepUntil(() => State(savior.gameObject) is Harmed2D, 30, "its shot hits the Savior");

        // Out of its sight it stops shooting; back in, it starts again with the first gun.
        for (int i = 0; i < 30 && savior.Position.x < -1.5f; i++) GameHost.Act("Horizontal 1 5");
        GameHost.Act("wait 1");
        Assert.Equal(1, MediaStandIn.TriggerCount(turret.animator, "StopShooting"));
        GameHost.Act("wait 50");
        GameHost.Act("Horizontal -1 25");
        Assert.Equal(2, MediaStandIn.TriggerCount(turret.animator, "Shoot"));

        // It fires once a second, the guns taking turns, while the Savior comes and slashes it; three
        // slashes kill it: it shoots no more, takes no more hits, and fades out 3 s later.
        var health = new List<float>();
        for (int i = 0; i < 60 && turret.health > 0f; i++)
        {
            float dx = turret.transform.position.x - savior.Position.x;
            if (dx < -1.3f) GameHost.Act("Horizontal -1 5");
            else
            {
                GameHost.Act("Horizontal -0.2 1");
                GameHost.Act("Attack 3");
                GameHost.Act("wait 20");
            }
            if (health.Count == 0 || health[^1] != turret.health) health.Add(turret.health);
        }
        Assert.Equal(new List<float> { 2f, 1f, 0f }, health.Where(h => h < 3f));
        Assert.Equal(new[] { true, true, false }, shots.Select(s => s.par));
        Assert.Equal(1f, shots[2].at - shots[1].at, 1);
        Assert.Equal(new List<GameObject> { turret.gameObject }, dead);
        Assert.False(turret.harmDetector.active);
        int fired = shots.Count;
        GameHost.Act("wait 180");
        Assert.Equal(fired, shots.Count);
        Assert.Equal(0f, turret.sprite.color.a, 2);
        Assert.Single(dead);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J26_the_window_shooter_fires_from_a_window_at_once_then_once_a_second_at_rest_and_more_often_carried_forward()
    {
        var savior = Savior();
        WindowShooter windows = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Windows", new Vector3(-2f, 5f));
            var shooter = Shooter(go, "Shooter", Bullets("WindowBullets"), (new Vector3(-0.2f, 0f), 180f), (new Vector3(0.2f, 0f), 180f));
            windows = Build.Add<WindowShooter>(go, w => w.shooter = shooter);
        })();
        var shots = new List<float>();
        windows.shooter.OnShoot.AddListener(() => shots.Add(windows.transform.position.x));

        // Its first frame it shoots from one of its windows; the shot falls on the Savior below.
        EngineStandIn.Step(1);
        Assert.Single(shots);
        StepUntil(() => State(savior.gameObject) is Harmed2D, 40, "the shot hits the Savior");

        // Held still its reference falls behind at its pace (14 u/s): a shot about once a second.
        GameHost.Act("wait 125");
        Assert.Equal(3, shots.Count);

        // Carried right at 56 u/s it gets 14 units ahead of its reference every 14 / (56 + 14) s,
        // 11.2 units apart (give or take a frame).
        windows.transform.DOMoveX(windows.transform.position.x + 112f, 2f).SetEase(Ease.Linear);
        GameHost.Act("wait 120");
        Assert.InRange(shots.Count, 11, 14);
        for (int i = 4; i < shots.Count; i++) Assert.InRange(shots[i] - shots[i - 1], 10.2f, 12.2f);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// Jim shouting: a trigger the player walks into starts his shout cycle (2 s shouting, 1.5 s
    /// between); his shout blows the player away from him; a second trigger sends him back to a point,
    /// where he goes off.
    /// </summary>
    static ShouterJim BuildShouterJim(Transform back)
    {
        ShouterJim jim = null;
        Build.Scene(() =>
        {
            var go = Build.Root("ShouterJim", new Vector3(-12f, 0f));
            var shout = Build.Child(go, "Shout", new Vector3(4f, 1.5f));
            Box(shout, new Vector2(8f, 3f));
            jim = Build.Add<ShouterJim>(go, j =>
            {
                j.anim = Build.Child<Animator>(go, "Graphics", a => a.runtimeAnimatorController = MediaStandIn.CreateAnimatorController("Jim", "Idle"));
                j.sprite = Build.Add<SpriteRenderer>(shout, r => r.enabled = false);
                j.flyAway = Build.Add<FlyAwayZone>(shout, f =>
                {
                    f.origin = go.transform;
                    f.isActive = false;
                    f.flyIntensity = -60f;
                });
                j.ShoutParticles = Build.Child<ParticleSystem>(shout, "ShoutParticles");
                j.MoveBackParticles = Build.Child<ParticleSystem>(go, "MoveBackParticles");
                j.windControl = Build.Child<ParticleSystem>(shout, "Wind");
                j.timeShouting = 2f;
                j.timeBetweenShouts = 1.5f;
                j.moveTime = 1f;
            });
            var start = Build.Root("ShoutStart", new Vector3(-3f, 1f));
            Box(start, new Vector2(0.5f, 2f));
            EngineStandIn.AddPersistentListener(Build.Add<TriggerDetector>(start, d => d.TriggerOnEnter = true).OnEnter, jim, nameof(ShouterJim.StartShoutCycle));
            var retreat = Build.Root("Retreat", new Vector3(3f, 1f));
            Box(retreat, new Vector2(0.5f, 2f));
            EngineStandIn.AddPersistentListener(Build.Add<TriggerDetector>(retreat, d => d.TriggerOnEnter = true).OnEnter, jim, nameof(ShouterJim.GoBack), back);
        })();
        return jim;
    }

    [Fact]
    public void J26_shouter_jim_shouts_in_cycles_blowing_the_player_back_and_goes_back_off_when_sent()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var back = Build.Root("Back", new Vector3(-20f, 0f)).transform;
        var jim = BuildShouterJim(back);
        int Triggers(string name) => MediaStandIn.TriggerCount(jim.anim, name);

        // Walking left into the start trigger, he starts to shout; the player walks on to below him.
        for (int i = 0; i < 30 && Triggers("ShoutStart") == 0; i++) GameHost.Act("Horizontal -1 2");
        Assert.Equal(1, Triggers("ShoutStart"));
        GameHost.Act("Horizontal -1 30");
        Assert.False(jim.flyAway.isActive);
        float stood = player.Position.x;
        Assert.True(stood < -5f, $"walked to {stood}");

        // 0.7 s after it began the shout is on: the player is blown away from him, out of it.
        GameHost.Act("wait 12");
        Assert.True(jim.flyAway.isActive && jim.sprite.enabled && jim.ShoutParticles.isPlaying && ((ParticleSystem)jim.windControl).isPlaying);
        GameHost.Act("wait 2");
        Assert.IsType<FlyingAway2D>(State(player.gameObject));
        GameHost.Act("wait 60");
        Assert.True(player.Position.x > -3.5f, $"blown from {stood} to {player.Position.x}");

        // 2 s after it began the shout stops; 1.5 s later it starts again.
        StepUntil(() => Triggers("ShoutStop") == 1, 120, "the shout stops");
        Assert.False(jim.flyAway.isActive || jim.sprite.enabled || jim.ShoutParticles.isPlaying);
        StepUntil(() => Triggers("ShoutStart") == 2, 100, "he shouts again");

        // Sent back (the player walks into the retreat trigger): the shout stops, a second later he
        // moves back over 1 s and goes off there.
        for (int i = 0; i < 40 && player.Position.x < 3f; i++) GameHost.Act("Horizontal 1 5");
        Assert.Equal(2, Triggers("ShoutStop"));
        Assert.False(jim.flyAway.isActive);
        GameHost.Act("wait 62");
        Assert.Equal(1, Triggers("BackStart"));
        Assert.True(jim.MoveBackParticles.isPlaying);
        GameHost.Act("wait 90");
        Assert.Equal(1, Triggers("BackStop"));
        Assert.Equal(-20f, jim.transform.position.x, 2);
        Assert.False(jim.gameObject.activeSelf);
        Assert.Equal(2, Triggers("ShoutStart"));
        TestData.AssertNoErrors();
    }
}
