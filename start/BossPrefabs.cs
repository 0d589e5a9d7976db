// The bosses' arenas, as their scenes would hold them: each boss with the parts its fight moves (harm
// areas, harms, shooters, blades, bells), the points it moves between and the trigger or object that
// starts the fight the way the scene does. Call the builders inside a Build.Scene so the roots wake
// together. Values are placeholders where the real ones lie in data this repository lacks (times,
// sizes and hit counts are plausible numbers, the graphics are blank, the animator controllers hold
// the clips whose events the fights wait for).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using PowerTools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

public static class Bosses
{
    public static void Field(Object target, string name, object value)
        => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    public static T Get<T>(Object target, string name)
        => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    /// <summary>A point of the arena (a child of it), at a world position.</summary>
    public static Transform Point(GameObject arena, string name, Vector3 at)
    {
        var t = Build.Child(arena, name).transform;
        t.position = at;
        return t;
    }

    /// <summary>A trigger box on the object.</summary>
    public static BoxCollider2D Box(GameObject go, Vector2 size, Vector2 offset = default) => Build.Add<BoxCollider2D>(go, b =>
    {
        b.isTrigger = true;
        b.size = size;
        b.offset = offset;
    });

    /// <summary>A trigger the player walks into, whose OnEnter (once) calls method on target.</summary>
    public static TriggerDetector Entrance(Vector3 at, Object target, string method, params object[] args)
    {
        var go = Build.Root("Entrance", at);
        go.layer = LayerMask.NameToLayer("PlayerOnly");
        Box(go, new Vector2(1f, 3f), new Vector2(0f, 1.5f));
        var trigger = Build.Add<TriggerDetector>(go, t =>
        {
            t.TriggerOnEnter = true;
            t.DisableOnTrigguer = true;
            t.FilterByLayer = true;
            t.Layer = GameAssets.PlayerLayer;
        });
        EngineStandIn.AddPersistentListener(trigger.OnEnter, target, method, args);
        return trigger;
    }

    /// <summary>The area the player's slashes hit (enemy harm detector); the boss's own harms pass it by.</summary>
    public static HarmDetector HarmArea(GameObject go, Vector2 size, Vector2 offset)
    {
        Box(go, size, offset);
        return Build.Add<HarmDetector>(go, d =>
        {
            d.HarmedType = Harm2D.HarmedType.Enemy;
            d.Skip = new List<Harm2D.HarmType> { Harm2D.HarmType.Hit, Harm2D.HarmType.EnemyProjectile };
        });
    }

    /// <summary>A harm of the boss: a trigger box, off until the fight turns it on.</summary>
    public static Harm2D Harm(GameObject parent, string name, Vector3 localPosition, Vector2 size, Harm2D.HarmType type = Harm2D.HarmType.Hit, bool harming = false)
    {
        var go = Build.Child(parent, name, localPosition);
        Box(go, size);
        return Build.Add<Harm2D>(go, h =>
        {
            h.harmType = type;
            h.Harming = harming;
        });
    }

    /// <summary>
    /// An animator whose controller starts in `idle` and goes to a state of the trigger's name when a
    /// trigger is set (the fights read where they are from these states).
    /// </summary>
    public static Animator Animator(GameObject go, string idle, params string[] triggers)
    {
        var controller = MediaStandIn.CreateAnimatorController(go.name, idle);
        foreach (var trigger in triggers) MediaStandIn.AddTriggerTransition(controller, trigger, trigger);
        return Build.Add<Animator>(go, a => a.runtimeAnimatorController = controller);
    }

    /// <summary>A clip event: `stateName` raises the animation event at `seconds`, aimed at the animator's root.</summary>
    public static void ClipEvent(Animator animator, string stateName, float seconds, AnimationGameEvent e, string parameter = "")
        => MediaStandIn.AddStateEvent(animator.runtimeAnimatorController, stateName, seconds,
            a => e.Raise(null, EventScope.Local, new AnimationEvent { stringParameter = parameter }, a.transform.root.gameObject));

    /// <summary>The sprite of the boss and the flipper that turns it (told by the fight).</summary>
    public static Sprite2DFlipper Flipper(GameObject go, out SpriteRenderer sprite)
    {
        var s = sprite = Build.Child<SpriteRenderer>(go, "Sprite");
        return Build.Add<Sprite2DFlipper>(go, f =>
        {
            f.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.Manual;
            Field(f, "referenceTransform", go.transform);
            Field(f, "controlledGraphics", new[] { s });
        });
    }

    public static ParticleSystem Particles(GameObject parent, string name) => Build.Child<ParticleSystem>(parent, name);

    // ------------------------------------------------------------------------------------ MarmotBoss

    /// <summary>
    /// The marmot's arena: floor points left, centre and right (x -11, -5, 1) and two high points; the
    /// marmot sleeps at the centre-left until the player walks in at x -3.5. Two stages of
    /// `hitsPerStage` hits each.
    /// </summary>
    public static MarmotBoss MarmotArena(int hitsPerStage)
    {
        var arena = Build.Root("MarmotArena");
        var go = Build.Root("Marmot", new Vector3(-8f, 0f));
        var boss = Build.Add<MarmotBoss>(go, m =>
        {
            m.positionBottomLeft = Point(arena, "BottomLeft", new Vector3(-11f, 0f));
            m.positionBottomRight = Point(arena, "BottomRight", new Vector3(1f, 0f));
            m.positionBottomCenter = Point(arena, "BottomCenter", new Vector3(-5f, 0f));
            m.positionTopLeft = Point(arena, "TopLeft", new Vector3(-11f, 3f));
            m.positionTopRight = Point(arena, "TopRight", new Vector3(1f, 3f));
            m.RollHarm = Harm(go, "RollHarm", new Vector3(0f, 0.8f), new Vector2(1.6f, 1.6f));
            m.Stages = new List<MarmotBoss.Stage> { new MarmotBoss.Stage { hitsToDone = hitsPerStage }, new MarmotBoss.Stage { hitsToDone = hitsPerStage } };
            m.deathDisplacementEase = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            m.Players = GameAssets.Players;
            m.spriteFlipper = Flipper(go, out m.sprite);
            m.harmDetector = HarmArea(go, new Vector2(2f, 1.8f), new Vector2(0f, 0.9f));
            m.animator = Animator(go, "Idle", "Roll", "RollDone", "TiredDone", "Shout", "Hit", "HitLocal", "Die");
            m.HitFreeze = GameAssets.HitFreeze;
            m.hitVisualFeedback = Build.Add<HitVisualFeedback>(go);
            m.HitTimeBubbles = GameAssets.HitTimeBubbles;
            m.groundParticles = Particles(go, "Ground");
            m.DashSmokeParticles = Particles(go, "DashSmoke");
            m.FallDeadSmokeParticles = Particles(go, "FallDeadSmoke");
            m.shoutShake = Build.Child<EventSequence>(go, "ShoutShake");
        });
        Entrance(new Vector3(-3.5f, 0f), boss, nameof(MarmotBoss.StartGameplay));
        return boss;
    }

    /// <summary>A pool of bolts: kinematic projectiles flying along their up axis that harm as enemy shots.</summary>
    public static PrefabPoolReference Bolts(string name, float speed = 8f)
    {
        var bolt = EngineStandIn.Prefab(name);
        var body = Build.Add<Rigidbody2D>(bolt);
        Box(bolt, new Vector2(0.3f, 0.6f));
        var harm = Build.Add<Harm2D>(bolt, h => h.harmType = Harm2D.HarmType.EnemyProjectile);
        Build.Add<Projectile>(bolt, p =>
        {
            p.speed = speed;
            p.timeAlive = 3f;
            p.harm = harm;
            p.body = body;
        });
        return Build.Asset<PrefabPoolReference>(name + "Pool", r => r.prefab = bolt);
    }

    /// <summary>A shooter with origins at local positions, each aimed at an angle (0: up, 90: left, -90: right).</summary>
    public static ProjectileShooter Shooter(GameObject parent, string name, PrefabPoolReference pool, params (Vector3 at, float angle)[] origins)
    {
        var go = Build.Child(parent, name);
        var list = new List<Transform>();
        foreach (var (at, angle) in origins)
        {
            var o = Build.Child(go, "Origin", at).transform;
            o.localRotation = Quaternion.Euler(0f, 0f, angle);
            list.Add(o);
        }
        return Build.Add<ProjectileShooter>(go, s =>
        {
            s.Origins = list;
            s.ProjectilePool = pool;
        });
    }

    /// <summary>Projectiles of the pool flying now.</summary>
    public static int Flying(PrefabPoolReference pool)
    {
        int n = 0;
        foreach (var p in Object.FindObjectsOfType<Projectile>())
            if (p.name.StartsWith(pool.prefab.name)) n++;
        return n;
    }

    // ------------------------------------------------------------------------------------ NadaBossBehaviour

    /// <summary>
    /// Nada floats high above x -5 (points Up y 6, Center y 3.5, Down y 0.9). Walking in at x -3.5
    /// starts its volleys; two seconds after they are done (ShootingDone) it sinks down, sad, where it
    /// can be hit.
    /// </summary>
    public static NadaBossBehaviour NadaArena(out PrefabPoolReference bolts)
    {
        var arena = Build.Root("NadaArena");
        var go = Build.Root("Nada", new Vector3(-5f, 6f));
        var pool = bolts = Bolts("NadaBolt");
        var boss = Build.Add<NadaBossBehaviour>(go, n =>
        {
            n.Up = Point(arena, "Up", new Vector3(-5f, 6f));
            n.Center = Point(arena, "Center", new Vector3(-5f, 3.5f));
            n.Down = Point(arena, "Down", new Vector3(-5f, 0.9f));
            n.speed = 4f;
            n.impulseCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            n.impulseDuration = 0.5f;
            n.impulseMaxVelocity = 4f;
            n.EnemyDeadEvent = GameAssets.EnemyDead;
            n.DieTimeBubbles = GameAssets.HitTimeBubbles;
            Flipper(go, out n.sprite);
            n.harmDetector = HarmArea(go, new Vector2(1.6f, 1.6f), Vector2.zero);
            n.shaker = Build.Add<ShakeTransform>(go, t => t.enabled = false);
            n.animator = Animator(go, "Float", "Attack", "Die", "Sad", "HitRecieved");
            n.HitFreeze = GameAssets.HitFreeze;
            n.hitVisualFeedback = Build.Add<HitVisualFeedback>(go);
            n.Players = GameAssets.Players;
            n.shooterDown = Shooter(go, "ShooterDown", pool, (new Vector3(0f, -0.8f), 180f));
            n.shooterSides = Shooter(go, "ShooterSides", pool, (new Vector3(-0.8f, 0f), 90f), (new Vector3(0.8f, 0f), -90f));
            (Vector3, float)[] Diagonals(float spread) => new[]
            {
                (new Vector3(-0.6f, -0.6f), 180f - spread), (new Vector3(0.6f, -0.6f), 180f + spread),
                (new Vector3(-0.6f, 0.6f), spread), (new Vector3(0.6f, 0.6f), -spread),
            };
            n.shooterDiagonals = Shooter(go, "Diagonals", pool, Diagonals(45f));
            n.shooterDiagonals2 = Shooter(go, "Diagonals2", pool, Diagonals(30f));
            n.shooterDiagonals3 = Shooter(go, "Diagonals3", pool, Diagonals(60f));
        });
        // Two seconds after its volleys, back up high, it turns sad and sinks.
        var sadden = Build.Add<SimpleEvent>(Build.Child(go, "Sadden"), e => e.defaultDelay = 2f);
        EngineStandIn.AddPersistentListener(boss.ShootingDone, sadden, nameof(SimpleEvent.TriggerEvent));
        EngineStandIn.AddPersistentListener(sadden.Event, boss, nameof(NadaBossBehaviour.DoSad));
        Entrance(new Vector3(-3.5f, 0f), boss, nameof(NadaBossBehaviour.DoShooting));
        return boss;
    }

    // ------------------------------------------------------------------------------------ SubmarineBoss

    /// <summary>
    /// The submarine sleeps on the floor at x -10, between limits at x -12 and 0; walking in at x -3.5
    /// wakes it. Its clips: waking up (1 s, then DoneWakingUp), shooting (the shot at 0.3 s, done at
    /// 0.6 s). Each of the first four slashes on its hull is a RecieveHit.
    /// </summary>
    public static SubmarineBoss SubmarineArena(out PrefabPoolReference bolts)
    {
        var arena = Build.Root("SubmarineArena");
        var go = Build.Root("Submarine", new Vector3(-10f, 0f));
        var pool = bolts = Bolts("Torpedo");
        var attack = Build.Asset<AnimationGameEvent>("SubmarineAttackMoment");
        var done = Build.Asset<AnimationGameEvent>("SubmarineDoneAttacking");
        var awake = Build.Asset<AnimationGameEvent>("SubmarineDoneWakingUp");
        var animator = Animator(go, "Sleep", "WakeUp", "ShootUp", "ShootForward", "RecieveHit", "Melee", "Die");
        MediaStandIn.SetStateLength(animator.runtimeAnimatorController, "WakeUp", 1f);
        ClipEvent(animator, "WakeUp", 1f, awake);
        foreach (var clip in new[] { "ShootUp", "ShootForward" })
        {
            ClipEvent(animator, clip, 0.3f, attack);
            ClipEvent(animator, clip, 0.6f, done);
        }
        var splash = EngineStandIn.Prefab("TorpedoSplash");
        Build.Add<SpriteRenderer>(splash);
        var splashes = Build.Asset<PrefabPoolReference>("TorpedoSplashes", p => p.prefab = splash);
        PoolInstantiator Splash(string name, Vector3 at) => Build.Child<PoolInstantiator>(go, name, p =>
        {
            p.pool = splashes;
            p.claimAfter = 0.5f;
            p.transform.localPosition = at;
        });
        var boss = Build.Add<SubmarineBoss>(go, b =>
        {
            b.RightLimit = Point(arena, "RightLimit", new Vector3(0f, 0f));
            b.LeftLimit = Point(arena, "LeftLimit", new Vector3(-12f, 0f));
            b.DetectionCenter = Build.Child(go, "DetectionCenter", new Vector3(0f, 0.8f)).transform;
            b.constantHarmLoop = FMODStandIn.Event("event:/Bosses/Submarine/Electricity");
            b.shooterUp = Shooter(go, "ShooterUp", pool, (new Vector3(0f, 1.8f), 0f));
            b.shooterUpSplash = Splash("SplashUp", new Vector3(0f, 1.8f));
            b.shooterForward = Shooter(go, "ShooterForward", pool, (new Vector3(1.2f, 0.8f), -90f));
            b.shooterForwardSplash = Splash("SplashForward", new Vector3(1.2f, 0.8f));
            b.harmedElectricity = Particles(go, "HarmedElectricity");
            b.meleeHarm = Harm(go, "MeleeHarm", new Vector3(1.2f, 0.8f), new Vector2(1f, 1f));
            b.bodyHarm = Harm(go, "BodyHarm", new Vector3(0f, 1.4f), new Vector2(1.6f, 0.4f), harming: true);
            b.bodyShootingHarm = Harm(go, "BodyShootingHarm", new Vector3(0.9f, 0.8f), new Vector2(0.6f, 1f));
            b.bodyHarmParticles = Particles(go, "BodyElectricity");
            b.animator = animator;
            b.DoneAttacking = done;
            b.DoneWakingUp = awake;
            b.AtackMoment = attack;
            b.Players = GameAssets.Players;
        });
        // Each of its four health takes a slash on the hull; the fourth also shuts the hull's detector,
        // so the wreck takes no more.
        var hull = HarmArea(go, new Vector2(2.2f, 1.4f), new Vector2(0f, 0.7f));
        for (int i = 0; i < boss.Health; i++)
        {
            var hit = new HarmDetector.HarmedEvents { Harmed = new UnityEvent(), HarmingActorEvent = new UnityCharacterActorEvent(), deactivateOnTrigger = i == boss.Health - 1 };
            EngineStandIn.AddPersistentListener(hit.Harmed, boss, nameof(SubmarineBoss.RecieveHit));
            hull.OnHarmed.Add(hit);
        }
        Entrance(new Vector3(-3.5f, 0f), boss, nameof(SubmarineBoss.WakeUp));
        return boss;
    }

    // ------------------------------------------------------------------------------------ BigBell

    /// <summary>
    /// A bell rung by slashes: its yaw swings forward while it rings (ringTime 2 s); it reaches 7.5 units.
    /// </summary>
    public static EnemyBell RungBell(Vector3 at, GameObjectGameEvent startRing, GameObjectGameEvent stopRing)
    {
        var go = Build.Root("Bell", at);
        var yaw = Build.Add<DOTweenAnimation>(go, t =>
        {
            t.target = go.transform;
            t.animationType = DOTweenAnimation.AnimationType.LocalRotate;
            t.endValueV3 = new Vector3(0f, 0f, 30f);
            t.duration = 0.3f;
            t.autoPlay = false;
            t.autoKill = false;
        });
        var bell = Build.Add<EnemyBell>(go, b =>
        {
            b.ringTime = 2f;
            b.isHitEnabled = true;
            b.startRingEvent = startRing;
            b.stopRingEvent = stopRing;
            b.YawControl = Build.Add<TweenControl>(go, c => c.tween = yaw);
        });
        var area = HarmArea(go, new Vector2(1.2f, 1.6f), new Vector2(0f, -0.8f));
        EngineStandIn.AddPersistentListener(area.OnEveryHarm, bell, nameof(EnemyBell.StartRinging));
        return bell;
    }

    /// <summary>
    /// The big bell hangs over the floor at x -9 (its tentacles reach the player who comes within a
    /// unit and a half while it listens) and hears a small bell rung at x -3.5 through its bell harm
    /// detector. Its rope is tied to a cleat at x -12.5 that two slashes break; the bell then swings
    /// down and away, into the abyss past x -14.
    /// </summary>
    public static BigBell BigBellArena(out EnemyBell smallBell, out BreakableMultihit cleat)
    {
        var go = Build.Root("BigBell", new Vector3(-9f, 2f));
        Build.Add<Rigidbody2D>(go, b => b.bodyType = RigidbodyType2D.Kinematic);
        var body = Build.Add<Rigidbody2D>(Build.Child(go, "Body"), b =>
        {
            b.simulated = false;
            b.bodyType = RigidbodyType2D.Kinematic;
        });
        var eyelid = Animator(Build.Child(go, "EyeLid"), "Closed", "On", "Off");
        SimpleSpriteAnimator Tentacles(string name)
        {
            var t = Build.Child<SimpleSpriteAnimator>(go, name, a => a.defaultAnim = new AnimationClip { name = name });
            Build.Add<SpriteRenderer>(t.gameObject);
            return t;
        }
        var listening = Build.Child(go, "Tentacles", new Vector3(0f, -2f));
        listening.layer = LayerMask.NameToLayer("PlayerOnly");
        Box(listening, new Vector2(3f, 2f), new Vector2(0f, 1f));
        var boss = Build.Add<BigBell>(go, b =>
        {
            b.timeHarmed = 4f;
            b.harmDetector = Build.Add<HarmDetector>(go, d => d.HarmedType = Harm2D.HarmedType.Enemy);
            Box(go, new Vector2(2f, 2f), Vector2.zero);
            b.shaker = Build.Add<ShakeTransform>(go, t => t.enabled = false);
            b.HitFreeze = GameAssets.HitFreeze;
            b.hitVisualFeedback = Build.Add<HitVisualFeedback>(go);
            b.HitTimeBubbles = GameAssets.HitTimeBubbles;
            b.EyeLidAnim = eyelid;
            b.playerDetector = Build.Add<TriggerDetector>(listening, t =>
            {
                t.TriggerOnEnter = true;
                t.FilterByLayer = true;
                t.Layer = GameAssets.PlayerLayer;
            });
            b.TentaclesAnimator = Tentacles("TentaclesSavior");
            b.TentaclesAnimatorAntar = Tentacles("TentaclesAntar");
            b.bellBody = body;
            b.idleLoop = FMODStandIn.Event("event:/Bosses/BigBell/Idle");
            b.getHit = FMODStandIn.Event("event:/Bosses/BigBell/GetHit");
            b.getHitPunch = FMODStandIn.Event("event:/Bosses/BigBell/Punch");
            b.attack = FMODStandIn.Event("event:/Bosses/BigBell/Attack");
            b.death = FMODStandIn.Event("event:/Bosses/BigBell/Death");
        });
        var ears = Build.Child<BellHarmDetector>(go, "Ears", h => h.bellHarmOrigin = go.transform);
        EngineStandIn.AddPersistentListener(ears.OnHarm, boss, nameof(BigBell.HarmBell));

        var drop = Build.Add<DOTweenAnimation>(go, t =>
        {
            t.target = go.transform;
            t.animationType = DOTweenAnimation.AnimationType.LocalMove;
            t.endValueV3 = new Vector3(-7f, -12f);
            t.isRelative = true;
            t.duration = 1.5f;
            t.autoPlay = false;
        });
        var cleatGo = Build.Root("Cleat", new Vector3(-12.5f, 0f));
        var cleatArea = HarmArea(cleatGo, new Vector2(0.6f, 1.2f), new Vector2(0f, 0.6f));
        cleat = Build.Add<BreakableMultihit>(cleatGo, r =>
        {
            r.HitsToBreak = 2;
            r.harmDetector = cleatArea;
        });
        EngineStandIn.AddPersistentListener(cleat.OnBreak, drop, nameof(DOTweenAnimation.DOPlay));

        smallBell = RungBell(new Vector3(-3.5f, 2.2f), Build.Asset<GameObjectGameEvent>("BellStartRing"), Build.Asset<GameObjectGameEvent>("BellStopRing"));
        return boss;
    }

    // ------------------------------------------------------------------------------------ TwoFaceJumper

    /// <summary>The jumping clips: JumpUp's take-off event at 0.4 s; the shots' moment at 0.3 s and their end at 0.6 s.</summary>
    static Animator JumperAnimator(GameObject go, AnimationGameEvent jump, AnimationGameEvent shoot = null, AnimationGameEvent doneShooting = null)
    {
        var animator = Animator(go, "Idle", "Falling", "JumpUp", "JumpDown", "ShootUp", "ShootDown", "Die", "Hit");
        ClipEvent(animator, "JumpUp", 0.4f, jump);
        if (shoot == null) return animator;
        foreach (var clip in new[] { "ShootUp", "ShootDown" })
        {
            ClipEvent(animator, clip, 0.3f, shoot);
            ClipEvent(animator, clip, 0.6f, doneShooting);
        }
        return animator;
    }

    /// <summary>
    /// Two-Face waits 17 units above the floor at x -6, over a bridge its landings break (two);
    /// limits at x -12 and 1. Walking in at x -3.5 starts its first stage; the bridge giving way
    /// under it ends the fight (Die).
    /// </summary>
    public static TwoFaceJumper TwoFaceArena(out BreakableMultihit bridge, out PrefabPoolReference bolts)
    {
        var arena = Build.Root("TwoFaceArena");
        var go = Build.Root("TwoFace", new Vector3(-6f, 17f));
        var pool = bolts = Bolts("TwoFaceBolt");
        var jump = Build.Asset<AnimationGameEvent>("TwoFaceJumpMoment");
        var shoot = Build.Asset<AnimationGameEvent>("TwoFaceShootMoment");
        var done = Build.Asset<AnimationGameEvent>("TwoFaceDoneShooting");
        var bridgeGo = Build.Root("Bridge", new Vector3(-6f, 0f));
        var floor = bridge = Build.Add<BreakableMultihit>(bridgeGo, b => b.HitsToBreak = 2);
        var boss = Build.Add<TwoFaceJumper>(go, t =>
        {
            t.DetectionUpCenter = Build.Child(go, "DetectionUp", new Vector3(0f, 3f)).transform;
            t.DetectionDownCenter = Build.Child(go, "DetectionDown", new Vector3(0f, 0.8f)).transform;
            t.CloseArea = Box(Build.Child(go, "Close"), new Vector2(3f, 2f), new Vector2(0f, 1f));
            t.UpHeight = 1.5f;
            t.DownHeight = 1.5f;
            t.JumpLength = 4f;
            t.shooterUpLeft = Shooter(go, "ShooterUpLeft", pool, (new Vector3(-0.8f, 3f), 90f));
            t.shooterUpRight = Shooter(go, "ShooterUpRight", pool, (new Vector3(0.8f, 3f), -90f));
            t.shooterDownLeft = Shooter(go, "ShooterDownLeft", pool, (new Vector3(-0.8f, 0.8f), 90f));
            t.shooterDownRight = Shooter(go, "ShooterDownRight", pool, (new Vector3(0.8f, 0.8f), -90f));
            t.FloorHarm = Harm(go, "FloorHarm", new Vector3(0f, 0.2f), new Vector2(4f, 0.4f));
            t.HarmDown = Harm(go, "HarmDown", new Vector3(0f, 0.4f), new Vector2(1.6f, 0.8f));
            t.BodyHarm = Harm(go, "BodyHarm", new Vector3(0f, 1.5f), new Vector2(1.4f, 2f), harming: true);
            t.HarmDownLeft = Harm(go, "HarmDownLeft", new Vector3(-1.5f, 0.4f), new Vector2(1.4f, 0.8f));
            t.HarmDownRight = Harm(go, "HarmDownRight", new Vector3(1.5f, 0.4f), new Vector2(1.4f, 0.8f));
            t.RightLimit = Point(arena, "RightLimit", new Vector3(1f, 0f));
            t.LeftLimit = Point(arena, "LeftLimit", new Vector3(-12f, 0f));
            t.BreakableFloor = floor;
            t.FloorHarmParticles = Particles(go, "FloorHarm");
            t.FloorFallDust = Particles(go, "FloorDust");
            t.ShakeFloor = Build.Add<Cinemachine.CinemachineImpulseSource>(go);
            t.animator = JumperAnimator(go, jump, shoot, done);
            t.DoneShooting = done;
            t.ShootMoment = shoot;
            t.JumpMoment = jump;
            t.Players = GameAssets.Players;
            t.ShootUpPrepare = FMODStandIn.Event("event:/Bosses/TwoFace/ShootUpPrepare");
            t.ShootUp = FMODStandIn.Event("event:/Bosses/TwoFace/ShootUp");
            t.ShootDownPrepare = FMODStandIn.Event("event:/Bosses/TwoFace/ShootDownPrepare");
            t.ShootDown = FMODStandIn.Event("event:/Bosses/TwoFace/ShootDown");
            t.JumpLand = FMODStandIn.Event("event:/Bosses/TwoFace/Land");
        });
        EngineStandIn.AddPersistentListener(floor.OnBreak, boss, nameof(TwoFaceJumper.Die));
        Entrance(new Vector3(-3.5f, 0f), boss, nameof(TwoFaceJumper.StartChase), 1);
        return boss;
    }

    /// <summary>
    /// The corridor: Two-Face waits 8.6 units above the floor at x -12; walking in at x -3.5 drops it
    /// and sends it jumping right, `jumps` jumps of 3 units, past the player.
    /// </summary>
    public static TwoFaceJumperPasillo TwoFaceCorridor(int jumps)
    {
        var go = Build.Root("TwoFaceCorridor", new Vector3(-12f, 8.6f));
        var jump = Build.Asset<AnimationGameEvent>("CorridorJumpMoment");
        var boss = Build.Add<TwoFaceJumperPasillo>(go, t =>
        {
            t.landSound = FMODStandIn.Event("event:/Bosses/TwoFace/Land");
            t.jumpSound = FMODStandIn.Event("event:/Bosses/TwoFace/Jump");
            t.idleSound = FMODStandIn.Event("event:/Bosses/TwoFace/Idle");
            t.animator = JumperAnimator(go, jump);
            t.JumpMoment = jump;
            t.FloorParticles = Particles(go, "Floor");
            t.FloorFallDust = Particles(go, "FloorDust");
            t.JumpCount = jumps;
            t.JumpLength = 3f;
        });
        Entrance(new Vector3(-3.5f, 0f), boss, nameof(TwoFaceJumperPasillo.StartChase));
        return boss;
    }

    /// <summary>
    /// The train: a wagon that leaves x -2 along the track to the left at 4 units a second, Two-Face
    /// riding it (it lands on it as it appears); three posts stand over the track at x -8, -10.5 and -13,
    /// low enough to strike it: the first two carry an event (a hit), the last is a Braker.
    /// </summary>
    public static TwoFaceJumperTrain TwoFaceTrain(out List<SimpleEvent> posts, out DOTweenAnimation ride)
    {
        var wagon = Build.Root("Wagon", new Vector3(-2f, 1f));
        ride = Build.Add<DOTweenAnimation>(wagon, t =>
        {
            t.animationType = DOTweenAnimation.AnimationType.Move;
            t.endValueV3 = new Vector3(-16f, 1f);
            t.duration = 3.5f;
            t.easeType = Ease.Linear;
            t.autoPlay = false;
        });
        var go = Build.Child(wagon, "TwoFaceTrain", new Vector3(0f, 3f));
        go.SetActive(false);
        Build.Add<Rigidbody2D>(go, b => b.bodyType = RigidbodyType2D.Kinematic);
        var detector = HarmArea(go, new Vector2(1.4f, 2.4f), new Vector2(0f, 1.2f));
        detector.Skip.Clear();
        var boss = Build.Add<TwoFaceJumperTrain>(go, t =>
        {
            t.HarmDetector = detector;
            t.anim = Animator(go, "Idle", "JumpDown", "Hit", "Die");
        });
        MediaStandIn.SetStateLength(boss.anim.runtimeAnimatorController, "JumpCycle", 1f);
        posts = new List<SimpleEvent>();
        foreach (var x in new[] { -8f, -10.5f, -13f })
        {
            var post = Build.Root("Post", new Vector3(x, 3f));
            var harm = Harm(post, "Beam", new Vector3(0f, 0f), new Vector2(0.4f, 1f), Harm2D.HarmType.Hit, harming: true);
            if (x == -13f) Build.Add<TagManager>(harm.gameObject, m => m.tags = new[] { CustomTags.Braker });
            posts.Add(Build.Add<SimpleEvent>(harm.gameObject));
        }
        // Walking in at x -3.5 brings it in and starts the ride.
        var entrance = Entrance(new Vector3(-3.5f, 0f), go, nameof(GameObject.SetActive), true);
        EngineStandIn.AddPersistentListener(entrance.OnEnter, ride, nameof(DOTweenAnimation.DOPlay));
        return boss;
    }

    /// <summary>
    /// Two-Face's head (three health): a walker-sized body whose hits, once its hit clip is over, turn
    /// into its upgraded attack: it leaps 7 units up over where the slash came from and slams down on
    /// it, then walks on.
    /// </summary>
    public static GameObject TwoFaceHead()
    {
        var head = GameAssets.EnemyBody("TwoFaceHead", new Vector2(1.2f, 1.2f), 3f, out var graphics);
        var movement = Build.Add<BasicEnemyMovement2D>(head, m => m.movementParameters = GameAssets.EnemyMovement);
        var attack = Build.Add<TwoFaceHeadUpgradedAttack2D>(head, a =>
        {
            Field(a, "movementParameters", GameAssets.EnemyMovement);
            Field(a, "whenDoneGoTo", movement);
            Field(a, "JumpDownHarm", Harm(graphics, "JumpDownHarm", new Vector3(0f, 0.3f), new Vector2(1.4f, 0.6f)));
            Field(a, "JumpFallHarm", Harm(graphics, "JumpFallHarm", new Vector3(0f, 0.2f), new Vector2(3f, 0.4f)));
            Field(a, "hitFreezeEvent", GameAssets.HitFreeze);
            Field(a, "FloorParticles", Particles(head, "Floor"));
            a.groundHit = FMODStandIn.Event("event:/Bosses/TwoFace/HeadGroundHit");
        });
        GameAssets.HitAndDeathStates(head, graphics, attack);
        Field(head.GetComponent<Dead2D>(), "whenDisabledGoTo", movement);
        movement.TryExitTo = new List<CharacterState> { head.GetComponent<Lightbug.CharacterControllerPro.Demo.RecieveHit2D>(), head.GetComponent<Dead2D>() };
        Build.Add<CharacterStateController>(head, c => c.currentState = movement);
        Build.Add<CharacterBrain>(head, b => b.isAI = true);
        return head;
    }

    // ------------------------------------------------------------------------------------ Vide

    /// <summary>
    /// Vide's arena: ledges high on both sides (x -11 and 1, top y 3); Vide (six health) waits
    /// protected on the left ledge. Walking in at x -3.5 makes
    /// it leave its protection; it follows the player and leaps at him (landing short of him, open to
    /// slashes just after). At three health it takes cover on the nearer ledge again and comes back
    /// down four seconds later.
    /// </summary>
    public static GameObject VideArena(out VideProtected2D protectedState)
    {
        GameObject Ledge(string name, float x)
        {
            var ledge = Build.Root(name, new Vector3(x, 2.5f));
            ledge.layer = LayerMask.NameToLayer("Ground");
            Build.Add<BoxCollider2D>(ledge, b => b.size = new Vector2(2f, 1f));
            return ledge;
        }
        var arena = Build.Root("VideArena");
        Ledge("LedgeLeft", -11f);
        Ledge("LedgeRight", 1f);

        var vide = GameAssets.EnemyBody("Vide", new Vector2(1.4f, 2f), 6f, out var graphics);
        var movement = Build.Add<BasicEnemyMovement2D>(vide, m => m.movementParameters = GameAssets.EnemyMovement);
        var groundHit = new UnityEvent();
        var leap = Build.Add<VideBossJumpAttack2D>(vide, j =>
        {
            Field(j, "timeToJumpStart", 0.5f);
            Field(j, "timeToJumpEnd", 1.5f);
            Field(j, "timeToAttackEnd", 2.5f);
            Field(j, "jumpHeight", 3f);
            Field(j, "movementParameters", GameAssets.EnemyMovement);
            Field(j, "GroundHit", groundHit);
            Field(j, "JumpHarm", Harm(graphics, "JumpHarm", new Vector3(0f, 0.3f), new Vector2(2f, 0.6f)));
            Field(j, "Player", GameAssets.Players);
        });
        var cover = Build.Add<VideProtected2D>(vide, p =>
        {
            Field(p, "movementParameters", GameAssets.EnemyMovement);
            p.rotator = graphics.GetComponent<CharacterGraphics2DRotator>();
            p.JumpAttackState = leap;
            // Its leaps stop 2.5 units short of these points, facing the arena's middle (right
            // from the left ledge, left from the right one).
            p.JumpLeftPosition = Point(arena, "LedgeLeftTop", new Vector3(-8.5f, 3f));
            p.JumpRightPosition = Point(arena, "LedgeRightTop", new Vector3(-1.5f, 3f));
            p.JumpLeftPositionDown = Point(arena, "BelowLeft", new Vector3(-5.5f, 0f));
            p.JumpRightPositionDown = Point(arena, "BelowRight", new Vector3(-4.5f, 0f));
        });
        GameAssets.HitAndDeathStates(vide, graphics, movement);
        var hit = vide.GetComponent<Lightbug.CharacterControllerPro.Demo.RecieveHit2D>();
        Field(hit, "healthStates", new List<Lightbug.CharacterControllerPro.Demo.RecieveHit2D.HealthStates>
        {
            new Lightbug.CharacterControllerPro.Demo.RecieveHit2D.HealthStates { health = 3, state = cover },
        });
        movement.TryExitTo = new List<CharacterState> { hit, vide.GetComponent<Dead2D>() };
        movement.ActionTransitions = new List<BasicEnemyIdle2D.ActionTransition>
        {
            new BasicEnemyIdle2D.ActionTransition { action = "attack", state = leap, actionType = BasicEnemyIdle2D.ActionType.Started },
        };
        Build.Add<CharacterStateController>(vide, c => c.currentState = cover);

        // Covered, it comes back down four seconds later.
        var back = Build.Add<SimpleEvent>(Build.Child(vide, "Uncover"), e => e.defaultDelay = 4f);
        EngineStandIn.AddPersistentListener(cover.OnProtected, back, nameof(SimpleEvent.TriggerEvent));
        EngineStandIn.AddPersistentListener(back.Event, cover, nameof(VideProtected2D.ExitProtection));

        // The brain: follow the player it sees, leap at him within eight units, a second's pause after each leap.
        var sight = GameAssets.Detector(vide, "Sight", new Vector2(0f, 1f), new Vector2(30f, 8f));
        var reach = GameAssets.Detector(vide, "Reach", new Vector2(0f, 1f), new Vector2(16f, 3f));
        var follow = Build.Add<AIFollowBehaviour>(vide, f =>
        {
            f.actorDetectorEnter = sight;
            f.actorDetectorExit = sight;
            f.Tracking = AIFollowBehaviour.TrackStatus.Grounded;
            f.minDistance = 2f;
            f.minDirectionTime = 0.3f;
        });
        var pounce = Build.Add<AIAttackBehaviour>(vide, a => a.actorDetector = reach);
        follow.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(reach, GameAssets.Detected, pounce) };
        pounce.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(leap, GameAssets.StateExited, follow, 1f) };
        Build.Add<CharacterBrain>(vide, b =>
        {
            b.isAI = true;
            b.aiBehaviour = follow;
        });
        var instance = Object.Instantiate(vide, new Vector3(-11f, 3f), Quaternion.identity);
        protectedState = instance.GetComponent<VideProtected2D>();
        Entrance(new Vector3(-3.5f, 0f), protectedState, nameof(VideProtected2D.ExitProtection));
        return instance;
    }

    // ------------------------------------------------------------------------------------ BigRobotHostile

    /// <summary>A lighthouse ray along the object's right, stopping at ground colliders and triggers.</summary>
    public static LighthouseRay Ray(GameObject go, VoidGameEvent entered, VoidGameEvent left)
    {
        var area = Build.Add<BoxCollider2D>(go, b => b.isTrigger = true);
        return Build.Add<LighthouseRay>(go, r =>
        {
            Field(r, "layerMask", (LayerMask)(1 << LayerMask.NameToLayer("Ground")));
            r.hitTriggers = true;
            r.rayCollider = area;
            r.raySprite = Build.Child<SpriteRenderer>(go, "Sprite");
            r.raySpriteMask = Build.Child(go, "Mask").transform;
            r.raySpriteMask2 = Build.Child(go, "Mask2").transform;
            r.rayParticles = Particles(go, "Hit");
            r.rayBodyElectricityParticles = Particles(go, "Electricity");
            r.rayBodyLinesParticles = Particles(go, "Lines");
            r.rayCollidedEvent = entered;
            r.rayExitedEvent = left;
        });
    }

    /// <summary>
    /// The hostile big robot's arena: the robot stands at x 1, asleep until the player walks in at
    /// x -3.5; then it follows him, charges its arms (holding attack a second and a half) and strikes
    /// with them when he is within four units, then smashes the ground (electricity balls run up
    /// both sides and meet above it), and follows again. A lighthouse ray shines down at x -3 (or rayX): the
    /// glass on the robot's head, under it, holds it still; exposure cracks it at 1 and 2 s and
    /// breaks it at 3 s, which leaves the robot standing still, beaten.
    /// </summary>
    public static GameObject BigRobotArena(out BigRobotGlass glass, out LighthouseRay ray, float rayX = -3f)
    {
        var arena = Build.Root("BigRobotArena");
        var entered = Build.Asset<VoidGameEvent>("RayEntered");
        var left = Build.Asset<VoidGameEvent>("RayLeft");
        var beam = Build.Root("Lighthouse", new Vector3(rayX, 8f));
        beam.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
        ray = Ray(beam, entered, left);

        var robot = GameAssets.EnemyBody("BigRobot", new Vector2(2.4f, 2.6f), 1f, out var graphics);
        GameObject Arm(string name, float x) => Build.Child(graphics, name, new Vector3(x, 1.4f));
        var leftArm = Arm("LeftArm", -1.4f);
        var rightArm = Arm("RightArm", 1.4f);
        Harm2D Electric(GameObject arm) => Harm(arm, "Electricity", Vector3.zero, new Vector2(0.6f, 0.6f), Harm2D.HarmType.Electricity);

        var glassGo = Build.Child(graphics, "Glass", new Vector3(0f, 2.8f));
        glassGo.layer = LayerMask.NameToLayer("Ground");
        var movement = Build.Add<BasicEnemyMovement2D>(robot, m => m.movementParameters = GameAssets.EnemyMovement);
        var topGlass = Build.Add<BigRobotGlass>(glassGo, g =>
        {
            g.breakTimes = new List<float> { 1f, 2f, 3f };
            g.rayDetector = Box(glassGo, new Vector2(1.2f, 0.4f));
            g.glass = Build.Child<SpriteRenderer>(glassGo, "Sprite");
            g.glassAnim = Animator(Build.Child(glassGo, "Cracks"), "Whole", "Crack", "Break");
            g.OnRayEnter = entered;
            g.OnRayExit = left;
            g.robotMovement = movement;
            g.glassParticles = Particles(glassGo, "Sparks");
        });
        var profile = Build.Asset<DV.SpriteToolkit.SpriteToolkitProfile>("BigRobotHarming");
        var charge = Build.Add<BigRobotHostileAttack2D>(robot, a =>
        {
            a.movementParameters = GameAssets.EnemyMovement;
            a.LeftArm = leftArm;
            a.RightArm = rightArm;
            a.LeftArmShake = Build.Add<ShakeTransform>(leftArm);
            a.RightArmShake = Build.Add<ShakeTransform>(rightArm);
            a.LeftArmSpeedParticles = Particles(leftArm, "Speed");
            a.RightArmSpeedParticles = Particles(rightArm, "Speed");
            a.HardHitLeft = Harm(leftArm, "HardHit", new Vector3(-0.75f, 0f), new Vector2(1.5f, 0.8f));
            a.HardHitRight = Harm(rightArm, "HardHit", new Vector3(0.75f, 0f), new Vector2(1.5f, 0.8f));
            a.HardHitColliders = new List<Collider2D> { a.HardHitLeft.GetComponent<Collider2D>(), a.HardHitRight.GetComponent<Collider2D>() };
            a.toolkitReferences = new List<DV.SpriteToolkit.SpriteToolkitReference> { Build.Add<DV.SpriteToolkit.SpriteToolkitReference>(graphics) };
            a.HarmingProfile = profile;
            a.particles = Particles(robot, "Charge");
            a.charging = FMODStandIn.Event("event:/Bosses/BigRobot/Charging");
            a.attack = FMODStandIn.Event("event:/Bosses/BigRobot/Attack");
            a.attackSpeed = 8f;
            a.returnSpeed = 4f;
        });
        var smashed = Build.Asset<VoidGameEvent>("BigRobotSmashGround");
        var ball = EngineStandIn.Prefab("ElectricityBall");
        Build.Add<ElectricityBall>(ball, b =>
        {
            b.Speed = 6f;
            b.growTime = 0.5f;
            b.ballGrowCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            b.CircleCollider = Build.Add<CircleCollider2D>(ball, c => c.isTrigger = true);
            b.ballParticles = Particles(ball, "Particles");
            b.splashes = Build.Child<PoolInstantiator>(ball, "Splashes", p => p.pool = GameAssets.HitSplashPool);
            b.ballBaseSprite = Build.Child<SpriteRenderer>(ball, "Base");
            b.ballSecondarySprite = Build.Child<SpriteRenderer>(ball, "Secondary");
        });
        Build.Add<Harm2D>(ball, h => h.harmType = Harm2D.HarmType.Electricity);
        var smash = Build.Add<BigRobotHostileSmash2D>(robot, a =>
        {
            Field(a, "movementParameters", GameAssets.EnemyMovement);
            a.pathRight = new List<Transform> { Point(arena, "RightUp", new Vector3(-1f, 6f)), Point(arena, "Top", new Vector3(-3f, 8f)) };
            a.pathLeft = new List<Transform> { Point(arena, "LeftUp", new Vector3(-5f, 6f)), a.pathRight[1] };
            a.SmashGround = smashed;
            a.LeftArm = leftArm;
            a.RightArm = rightArm;
            a.electricityPool = Build.Asset<PrefabPoolReference>("ElectricityBalls", p => p.prefab = ball);
            a.LeftArmElectricity = Particles(leftArm, "Electricity");
            a.RightArmElectricity = Particles(rightArm, "Electricity");
            a.LeftArmElectricityHarm = Electric(leftArm);
            a.RightArmElectricityHarm = Electric(rightArm);
            a.TopGlass = topGlass;
            a.attacking = FMODStandIn.Event("event:/Bosses/BigRobot/Smash");
        });
        var harmed = Build.Add<BigRobotHostileHarmed2D>(robot, h =>
        {
            h.Glass = topGlass;
            Field(h, "movementParameters", GameAssets.EnemyMovement);
            h.recievingHit = FMODStandIn.Event("event:/Bosses/BigRobot/RecievingHit");
        });
        var dead = Build.Add<Dead2D>(robot, d =>
        {
            Field(d, "movementParameters", GameAssets.EnemyMovement);
            Field(d, "graphicsAnchor", graphics.transform);
            Field(d, "DeadFadeRenderers", new List<SpriteRenderer>());
            d.inmuneTo.Add(Harm2D.HarmType.Electricity);
        });
        movement.TryExitTo = new List<CharacterState> { harmed, charge, smash, dead };
        Build.Add<CharacterStateController>(robot, c => c.currentState = movement);

        // The brain: idle until called; then follow, charge and strike within reach, smash, follow.
        var sight = GameAssets.Detector(robot, "Sight", new Vector2(0f, 1.3f), new Vector2(30f, 4f));
        var reach = GameAssets.Detector(robot, "Reach", new Vector2(0f, 1.3f), new Vector2(8f, 3f));
        var asleep = Build.Add<AIIdleBehaviour>(robot);
        var idle = Build.Add<AIIdleBehaviour>(robot);
        var follow = Build.Add<AIFollowBehaviour>(robot, f =>
        {
            f.actorDetectorEnter = sight;
            f.actorDetectorExit = sight;
            f.Tracking = AIFollowBehaviour.TrackStatus.Grounded;
            f.minDistance = 1.5f;
            f.minDirectionTime = 0.3f;
        });
        var hold = Build.Add<AIActionBehaviour>(robot, a =>
        {
            a.actorDetector = reach;
            a.holdActionFor = 1.5f;
            a.characterActions.attack.value = true;
        });
        var stomp = Build.Add<AIActionBehaviour>(robot, a =>
        {
            a.holdActionFor = 0.1f;
            a.lookAtActor = false;
            a.characterActions.jump.value = true;
        });
        asleep.Transitions = new List<AIBehaviourTransition>();
        idle.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(sight, GameAssets.Detected, follow) };
        follow.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(reach, GameAssets.Detected, hold) };
        hold.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(charge, GameAssets.StateExited, stomp, 0.2f) };
        stomp.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(smash, GameAssets.StateExited, follow, 0.2f) };
        Field(harmed, "afterHitBehaviur", follow);
        Build.Add<CharacterBrain>(robot, b =>
        {
            b.isAI = true;
            b.aiBehaviour = asleep;
        });
        // With its glass broken it stands still, beaten.
        EngineStandIn.AddPersistentListener(topGlass.glassBroken, asleep, nameof(AITransitionedBehaviour.ForceEnter));
        var instance = Object.Instantiate(robot, new Vector3(1f, 0f), Quaternion.identity);
        glass = instance.GetComponentInChildren<BigRobotGlass>();
        Entrance(new Vector3(-3.5f, 0f), instance.GetComponents<AIIdleBehaviour>()[1], nameof(AITransitionedBehaviour.ForceEnter));
        return instance;
    }

    // ------------------------------------------------------------------------------------ Jim

    /// <summary>
    /// Jim's arena: Jim stands at x -1 (his right point; left point x -11, aura centre (-6, 3), the
    /// grab's back and front points x -8 and -4), with an elevator behind (it rises 3 units in 3 s
    /// each time he prays it on, pausing at each end) and a bell hanging at x -4 that slashes ring.
    /// Walking in at x -3.5 starts the fight (StartGameplay); `swapper` is the scene's player swapper
    /// his shouts use. His clips: the floor and chest shots fire at 0.4 s.
    /// </summary>
    public static Jim JimArena(PlayerSwapper swapper, out EnemyBell bell, bool entrance = true)
    {
        var arena = Build.Root("JimArena");
        var go = Build.Root("Jim", new Vector3(-1f, 0f));
        var pool = Bolts("JimBolt", 10f);
        var attackMoment = Build.Asset<AnimationGameEvent>("JimAttackMoment");
        var animator = Animator(go, "Idle", "ShootChest", "ShootFloor", "Harmed", "DashEnd", "DashStart", "JumpUp", "JumpDown",
            "AuraInvoke", "Weak", "Idle", "ShoutStart", "ShoutStop", "Pray", "AntarPray", "GrabAntar");
        ClipEvent(animator, "ShootFloor", 0.4f, attackMoment);
        ClipEvent(animator, "ShootChest", 0.4f, attackMoment);
        var rayEntered = Build.Asset<VoidGameEvent>("JimRayEntered");
        var rayLeft = Build.Asset<VoidGameEvent>("JimRayLeft");
        Jim.Aura Aura(string name)
        {
            var aura = Build.Child(go, name, new Vector3(0f, 1.5f));
            var rays = new List<LighthouseRay>();
            foreach (var angle in new[] { 0f, 90f, 180f, 270f })
            {
                var rayGo = Build.Child(aura, "Ray");
                rayGo.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
                var ray = Ray(rayGo, rayEntered, rayLeft);
                ray.enabled = false;
                rays.Add(ray);
            }
            return new Jim.Aura
            {
                rotation = Build.Add<DOTweenAnimation>(aura, t =>
                {
                    t.animationType = DOTweenAnimation.AnimationType.LocalRotate;
                    t.endValueV3 = new Vector3(0f, 0f, 360f);
                    t.duration = 6f;
                    t.loops = -1;
                    t.autoPlay = false;
                }),
                rays = rays,
                aura = Build.Child<SpriteRenderer>(aura, "Aura", r => r.enabled = false),
                auraShadow = Build.Child<SpriteRenderer>(aura, "AuraShadow", r => r.enabled = false),
                anticipation = Build.Child(aura, "Anticipation"),
            };
        }
        SimpleEvent WorldBreak(string name) => Build.Add<SimpleEvent>(Build.Child(arena, name));
        var elevator = Build.Add<Lightbug.CharacterControllerPro.Demo.NodeBasedPlatform>(Build.Child(arena, "Elevator", new Vector3(-6f, -1f)), e =>
        {
            e.sequenceType = Lightbug.CharacterControllerPro.Demo.NodeBasedPlatform.SequenceType.OneWay;
            e.startPaused = true;
            e.actionsList = new List<Lightbug.CharacterControllerPro.Demo.NodeBasedPlatform.PlatformNode>
            {
                new Lightbug.CharacterControllerPro.Demo.NodeBasedPlatform.PlatformNode { position = Vector3.zero, targetTime = 3f },
                new Lightbug.CharacterControllerPro.Demo.NodeBasedPlatform.PlatformNode { position = new Vector3(0f, 3f), targetTime = 3f },
            };
        });
        var grabbed = Build.Child(arena, "GrabbedAntar");
        Build.Add<SpriteRenderer>(grabbed);
        var jim = Build.Add<Jim>(go, j =>
        {
            j.anim = animator;
            j.shooterChestRight = Shooter(go, "ShooterChestRight", pool, (new Vector3(-1f, 1.2f), 90f));
            j.shooterFloorRight = Shooter(go, "ShooterFloorRight", pool, (new Vector3(-1f, 0.3f), 90f));
            j.shooterChestLeft = Shooter(go, "ShooterChestLeft", pool, (new Vector3(1f, 1.2f), -90f));
            j.shooterFloorLeft = Shooter(go, "ShooterFloorLeft", pool, (new Vector3(1f, 0.3f), -90f));
            j.AtackMoment = attackMoment;
            j.bellHarmPoint = Build.Child(go, "BellHarmPoint", new Vector3(0f, 1.5f)).transform;
            j.spriteFlipper = Flipper(go, out _);
            j.animCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            j.harm = Harm(go, "Harm", new Vector3(0f, 1f), new Vector2(1.2f, 2f));
            j.positionRight = Point(arena, "Right", new Vector3(-1f, 0f));
            j.positionLeft = Point(arena, "Left", new Vector3(-11f, 0f));
            j.positionCenter = Point(arena, "Center", new Vector3(-6f, 3f));
            j.positionCenterLeft = Point(arena, "CenterLeft", new Vector3(-8f, 0f));
            j.positionCenterRight = Point(arena, "CenterRight", new Vector3(-4f, 0f));
            j.elevator = elevator;
            j.HitTimeBubbles = GameAssets.HitTimeBubbles;
            j.HarmedTimeChange = Build.Asset<TimerChangeGameEvent>("JimHarmedTimeChange");
            j.Auras = new List<Jim.Aura> { Aura("Aura1"), Aura("Aura2") };
            j.WorldBreakEvents = new List<SimpleEvent> { WorldBreak("WorldBreak1"), WorldBreak("WorldBreak2") };
            j.Swapper = swapper;
            j.harmDetector = HarmArea(go, new Vector2(1.4f, 2.2f), new Vector2(0f, 1.1f));
            j.flyAwayShout = Build.Add<FlyAwayZone>(Build.Child(go, "Shout"), f => f.isActive = false);
            j.flyAwayParticles = Particles(go, "ShoutParticles");
            j.HarmBall = Build.Child(go, "HarmBall");
            j.HarmBall.SetActive(false);
            j.HarmBallParticles = Particles(go, "HarmBallParticles");
            j.Players = GameAssets.Players;
            j.GrabbedAntar = grabbed;
            j.LocalFloorHarm = Harm(go, "LocalFloorHarm", new Vector3(0f, 0.2f), new Vector2(3f, 0.4f));
            j.LocalFloorHarmParticles = Particles(go, "LocalFloorHarmParticles");
            j.RayMusic = new FMODEvent { Event = FMODStandIn.Event("event:/Music/JimRay") };
            j.EndingMusic = new FMODEvent { Event = FMODStandIn.Event("event:/Music/JimEnding") };
            j.ShoutMusic = new FMODEvent { Event = FMODStandIn.Event("event:/Music/JimShout") };
            j.MusicOrderEvent = GameAssets.MusicEvent;
        });
        grabbed.SetActive(false);
        bell = RungBell(new Vector3(-4f, 2.2f), Build.Asset<GameObjectGameEvent>("JimBellStartRing"), Build.Asset<GameObjectGameEvent>("JimBellStopRing"));
        if (entrance) Entrance(new Vector3(-3.5f, 0f), jim, nameof(Jim.StartGameplay));
        return jim;
    }

    // ------------------------------------------------------------------------------------ Blades

    /// <summary>A blade type with one blank sprite and its poke sound.</summary>
    public static BladeType Blade(string name) => Build.Asset<BladeType>(name, b =>
    {
        b.options = new List<Sprite> { Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0f), 1f) };
        b.pokeSound = FMODStandIn.Event("event:/Bosses/Jim/Blade" + name);
    });

    /// <summary>
    /// A wall of `count` blade shooters `spacing` apart from the wall's position to its right, each
    /// pointing along the wall's up (turned by `angle`): its blade (a harm) pokes out along it, its
    /// shooter fires along it.
    /// </summary>
    public static BladeShooterWall BladeWall(GameObject parent, string name, Vector3 localPosition, int count, float angle, PrefabPoolReference pool, BladeType blade, float spacing = 1f)
    {
        var wall = Build.Child(parent, name, localPosition);
        wall.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        for (int i = 0; i < count; i++)
        {
            var go = Build.Child(wall, "BladeShooter" + i, new Vector3(i * spacing, 0f));
            var bladeGo = Build.Child(go, "Blade");
            var harm = Harm(go, "BladeHarm", Vector3.zero, new Vector2(0.4f, 1.2f));
            harm.transform.SetParent(bladeGo.transform, false);
            harm.transform.localPosition = new Vector3(0f, 0.6f);
            harm.Harming = true;
            Build.Add<BladeShooter>(go, b =>
            {
                b.back = Build.Child<SpriteRenderer>(go, "Back");
                b.shooter = Shooter(go, "Shooter", pool, (new Vector3(0f, 0.5f), 0f));
                b.pokeBlade = bladeGo.transform;
                b.HarmCollider = harm.GetComponent<Collider2D>();
                b.anticipationParticles = Particles(go, "Anticipation");
                b.bladeReanderer = Build.Add<SpriteRenderer>(bladeGo);
                b.currentBlade = blade;
                b.anticipationSound = FMODStandIn.Event("event:/Bosses/Jim/BladeAnticipation");
                b.soundSource = go.transform;
            });
        }
        return Build.Add<BladeShooterWall>(wall);
    }

    // ------------------------------------------------------------------------------------ GreatJimFollower

    /// <summary>
    /// The chase: the great Jim machine waits at x 3, its engine's blade walls (nine blades each,
    /// front and back, pointing up, from 3 units ahead of it back over it) hidden. Walking in at x
    /// -3.5 brings it on: it comes after the player leftwards (the Savior at 4 units a second, or 5.2
    /// when he is more than 4 units ahead; the boy at 3, or 3.3), never more than 5 units behind him
    /// (past that it is drawn up to 4, its front blade a unit behind him), its walls poking; reaching
    /// x -13 stops it (and its walls).
    /// </summary>
    public static GreatJimFollower GreatJimChase(out JimEngine engine)
    {
        var go = Build.Root("GreatJimMachine", new Vector3(3f, 0f));
        var body = Build.Add<Rigidbody2D>(go, b => b.bodyType = RigidbodyType2D.Kinematic);
        var pool = Bolts("ChaseBolt");
        var blade = Blade("Chase");
        var front = BladeWall(go, "FrontWall", new Vector3(-3f, 0f), 9, 0f, pool, blade);
        var back = BladeWall(go, "BackWall", new Vector3(-3f, 3f), 9, 0f, pool, blade);
        var machine = engine = Build.Add<JimEngine>(go, e =>
        {
            e.startOpen = true;
            e.FrontWall = front;
            e.BackWall = back;
        });
        // Its drive: off until the chase.
        var drive = Build.Child(go, "Drive");
        drive.SetActive(false);
        var follower = Build.Add<GreatJimFollower>(drive, f =>
        {
            f.direction = Vector3.left;
            f.moving = FMODStandIn.Event("event:/Bosses/Jim/Chase");
            f.spriteAnimator = Animator(drive, "Chase", "Harmed");
            f.body = body;
            f.Players = GameAssets.Players;
            f.FrontWall = front;
            f.BackWall = back;
            f.saviorSpeed = 4f;
            f.saviorFarSpeedMultiplier = 1.3f;
            f.antarSpeed = 3f;
            f.maxXDistance = 5f;
            f.maxDistance = 4f;
        });
        var entrance = Entrance(new Vector3(-3.5f, 0f), drive, nameof(GameObject.SetActive), true);
        EngineStandIn.AddPersistentListener(entrance.OnEnter, machine, nameof(JimEngine.Assemble));
        Entrance(new Vector3(-13f, 0f), follower, nameof(GreatJimFollower.StopChase));
        EngineStandIn.AddPersistentListener(follower.ChaseStopped, front, nameof(BladeShooterWall.StopBladeCoreography));
        EngineStandIn.AddPersistentListener(follower.ChaseStopped, back, nameof(BladeShooterWall.StopBladeCoreography));
        return follower;
    }

    // ------------------------------------------------------------------------------------ GreatJimFighter

    static FMODGameEventTrigger Music(GameObject parent, string name) => Build.Child<FMODGameEventTrigger>(parent, name, t =>
    {
        t.gameEvent = GameAssets.MusicEvent;
        t.payload = new FMODEvent { Event = FMODStandIn.Event("event:/Music/GreatJim/" + name) };
    });

    /// <summary>
    /// The great Jim's arena, floor x -12 to 2: he stands at x -5 (points: left -12, right 2, centre
    /// -5 on the floor; limits the same), blade walls of eight, two units apart, under the floor (y -2,
    /// pointing up), at the ceiling (y 8, pointing down) and a big one above it (y 9); his shell of ten pieces and
    /// his hit-count timer. Two stages: `hitsToWeak` slashes make him weak, then `hitsToDone` (while
    /// weak) end the stage; between the stages he hides in his bell while `wave` (a wave of the
    /// given enemies at x -9 and -1) is fought. The last stage ends in his final cry: he waits until
    /// the final bell (at x -2) rings, then dies. Walking in at x -3.5 starts him.
    /// </summary>
    public static GreatJimFighter GreatJimArena(int hitsToWeak, int hitsToDone, GameObject waveEnemy, out EnemyBell finalBell)
    {
        var arena = Build.Root("GreatJimArena");
        var go = Build.Root("GreatJim", new Vector3(-5f, 0f));
        var pool = Bolts("GreatJimBolt", 10f);
        var slashTime = Build.Asset<AnimationGameEvent>("GreatJimSlashTime");
        var animator = Animator(go, "Idle", "HitGroundEnter", "HitGroundAgain", "HitGroundExit", "HitGround2Enter", "HitGround2Again", "HitGround2Exit",
            "Die", "PreDie", "EnterWeak", "ExitWeak", "DashEnd", "DashStart", "JumpUp", "JumpDown", "EnterBell", "ExitBell", "RoofBladesStart", "RoofBladesEnd");
        ClipEvent(animator, "HitGroundEnter", 0.9f, slashTime, "GroundSlam");

        // The wave fought while he hides in his bell.
        var waveGo = Build.Child(arena, "BellWave");
        var wave = Build.Add<EnemyWave>(waveGo, w =>
        {
            w.EnemyDead = GameAssets.EnemyDead;
            w.EnemyQueue = new List<EnemyWave.EnemySpawn>
            {
                new EnemyWave.EnemySpawn
                {
                    DeathsNeeded = 0,
                    Enemies = new List<EnemyWave.EnemyPosition>
                    {
                        new EnemyWave.EnemyPosition { Prefab = waveEnemy, Position = Point(arena, "SpawnLeft", new Vector3(-9f, 0f)) },
                        new EnemyWave.EnemyPosition { Prefab = waveEnemy, Position = Point(arena, "SpawnRight", new Vector3(-1f, 0f)) },
                    },
                },
            };
        });

        var shellGo = Build.Child(go, "Shell");
        var pieces = new List<SpriteRenderer>();
        for (int i = 0; i < 10; i++) pieces.Add(Build.Child<SpriteRenderer>(shellGo, "Piece" + i));
        var shell = Build.Add<JimShell>(shellGo, j =>
        {
            j.pieces = pieces;
            j.BreakParticles = Particles(shellGo, "Break");
            j.punchOnHit = Build.Add<MechanicPunch>(shellGo);
            j.feedback = Build.Add<HitVisualFeedback>(shellGo);
        });
        var timerGo = Build.Child(go, "Timer", new Vector3(0f, 3f));
        var timer = Build.Add<EnemyTimer>(timerGo, t =>
        {
            t.aura = Build.Child<SpriteRenderer>(timerGo, "Aura");
            t.TimerCircle = Build.Child<LineRenderer>(timerGo, "Circle");
            t.TimerCircleBad = Build.Child<LineRenderer>(timerGo, "CircleBad");
            t.TimerCircleBack = Build.Child<LineRenderer>(timerGo, "CircleBack");
        });
        var hanger = Build.Child(arena, "FinalBellsHanger", new Vector3(-2f, 12f));
        var lower = Build.Add<DOTweenAnimation>(hanger, t =>
        {
            t.target = hanger.transform;
            t.animationType = DOTweenAnimation.AnimationType.LocalMove;
            t.endValueV3 = new Vector3(-2f, 6f);
            t.duration = 1f;
            t.autoPlay = false;
            t.autoKill = false;
        });
        var bell = finalBell = RungBell(new Vector3(-2f, 2.2f), Build.Asset<GameObjectGameEvent>("FinalBellStartRing"), Build.Asset<GameObjectGameEvent>("FinalBellStopRing"));
        var swapTrigger = Build.Child(arena, "PlayerSwapTrigger");
        swapTrigger.SetActive(false);
        var shake = Build.Child(arena, "WorldShake");
        shake.SetActive(false);
        var music = Build.Child(arena, "Music");
        var sounds = new List<CharacterSoundEffect.CharacterSoundEffectParameters>();
        foreach (var effect in new[] { "slidein", "gethit-big", "gethit-small", "gethit-life", "gethit-hide" })
            sounds.Add(new CharacterSoundEffect.CharacterSoundEffectParameters { reference = effect, FOMDEvent = new FMODEvent { Event = FMODStandIn.Event("event:/Bosses/GreatJim/" + effect) } });
        var blade = Blade("GreatJim");
        var jim = Build.Add<GreatJimFighter>(go, j =>
        {
            j.positionRight = Point(arena, "Right", new Vector3(2f, 0f));
            j.positionLeft = Point(arena, "Left", new Vector3(-12f, 0f));
            j.positionCenter = Point(arena, "Center", new Vector3(-5f, 0f));
            j.LimitLeft = j.positionLeft;
            j.LimitRight = j.positionRight;
            j.LocalFloorHarm = Harm(go, "LocalFloorHarm", new Vector3(0f, 0.2f), new Vector2(3f, 0.4f));
            j.LocalFloorHarmParticles = Particles(go, "LocalFloorHarm");
            j.AtackTime = Build.Asset<AnimationGameEvent>("GreatJimAttackTime");
            j.SlashTime = slashTime;
            j.JumpingDownHarm = Harm(go, "JumpingDownHarm", new Vector3(0f, 0.4f), new Vector2(2f, 0.8f));
            j.SmashGroundHarm = Harm(go, "SmashGroundHarm", new Vector3(0f, 0.2f), new Vector2(4f, 0.4f));
            j.groundSmashSlashs = new List<SimpleSpriteAnimator> { Build.Child<SimpleSpriteAnimator>(go, "GroundSlash", a => a.defaultAnim = new AnimationClip { name = "GroundSlash" }) };
            j.darkenSprites = new List<SpriteRenderer>();
            j.topBlades = BladeWall(arena, "TopBlades", new Vector3(2f, 8f), 8, 180f, pool, blade, 2f);
            j.topBladesBig = BladeWall(arena, "TopBladesBig", new Vector3(2f, 9f), 8, 180f, pool, blade, 2f);
            j.bottomBlades = BladeWall(arena, "BottomBlades", new Vector3(-12f, -2f), 8, 0f, pool, blade, 2f);
            j.JumpAttackBlade = j.HitGroundBlade = j.TackleBlade = j.WaveBlade = j.FinalTopBlade = j.FinalBottomBlade = blade;
            j.auraCover = Build.Child(go, "AuraCover");
            j.flashback = Build.Asset<ObjectGameEvent>("GreatJimFlashback");
            j.IntroMusicTrigger = Music(music, "Intro");
            j.Hard2MusicTrigger = Music(music, "Hard2");
            j.Hard3MusicTrigger = Music(music, "Hard3");
            j.Hard4MusicTrigger = Music(music, "Hard4");
            j.Bell1MusicTrigger = Music(music, "Bell1");
            j.Bell2MusicTrigger = Music(music, "Bell2");
            j.EndingMusicTrigger = Music(music, "Ending");
            j.jimShell = shell;
            j.CenterAura = Build.Child<SpriteRenderer>(go, "CenterAura");
            j.floatAreas = new List<FloatArea>();
            j.PlayerSwapTrigger = swapTrigger;
            j.DeathAura = Build.Child(go, "DeathAura");
            j.enemyTimer = timer;
            j.HitTimeBubbles = GameAssets.HitTimeBubbles;
            j.Players = GameAssets.Players;
            j.spriteFlipper = Flipper(go, out j.sprite);
            j.harmDetector = HarmArea(go, new Vector2(1.6f, 2.4f), new Vector2(0f, 1.2f));
            j.animator = animator;
            j.HitFreeze = GameAssets.HitFreeze;
            j.hitVisualFeedback = Build.Add<HitVisualFeedback>(go);
            j.finalBellsHanger = Build.Add<TweenControl>(hanger, c => c.tween = lower);
            j.finalBell = bell;
            j.soundEffects = Build.Add<CharacterSoundEffect>(go, e =>
            {
                e.Effects = sounds;
                e.position = go.transform;
            });
            j.worldShake = shake;
            j.worldShakeParticles = Particles(arena, "WorldShakeParticles");
            j.dashParticles = Particles(go, "Dash");
            j.Stages = new List<GreatJimFighter.Stage>
            {
                new GreatJimFighter.Stage { hitsToWeak = hitsToWeak, hitsToDone = hitsToDone },
                new GreatJimFighter.Stage { hitsToWeak = hitsToWeak, hitsToDone = hitsToDone, wave = wave },
            };
            j.currentStageIndex = 0;
        });
        Entrance(new Vector3(-3.5f, 0f), jim, nameof(GreatJimFighter.StartGameplay));
        return jim;
    }

    // ------------------------------------------------------------------------------------ BrainControlledCatHead

    /// <summary>
    /// The cat head's arena: the head at (-6, 4) with two cannons, left (aimed up-left at (-10, 8))
    /// and right (aimed up-right at (-2, 8)), and a lever at x -2 that hands the player's brain to it.
    /// Three stages of generators: one at the left spot, then both spots, then one at the right spot
    /// (the last stage ends the fight); a hit generator goes out and tells the head. The head's own
    /// timer gives 10 s for the first stage and 8 s for each later one; when it runs out the kill
    /// timeline plays. Won, it saves at its checkpoint, gives the player back and plays the
    /// elevator.
    /// </summary>
    public static BrainControlledCatHead CatHeadArena(out SimpleBrainInteractable lever)
    {
        var arena = Build.Root("CatArena");
        var go = Build.Root("CatHead", new Vector3(-6f, 4f));
        var generatorGone = Build.Asset<VoidGameEvent>("GeneratorGone");

        var spike = EngineStandIn.Prefab("CatSpike");
        var spikeBody = Build.Add<Rigidbody2D>(spike);
        Box(spike, new Vector2(0.3f, 0.6f));
        var spikeHarm = Build.Add<Harm2D>(spike, h => h.harmType = Harm2D.HarmType.Spikes);
        Build.Add<Projectile>(spike, p =>
        {
            p.speed = 12f;
            p.timeAlive = 2f;
            p.harm = spikeHarm;
            p.body = spikeBody;
        });

        BrainControlledCatHead.Cannon Cannon(string name, Vector3 at, float angle, int left, int right)
        {
            var c = Build.Child(go, name, at);
            var start = Build.Child(c, "SpikeStart").transform;
            start.localRotation = Quaternion.Euler(0f, 0f, angle);
            var highlight = Build.Child(c, "Highlight");
            return new BrainControlledCatHead.Cannon
            {
                bulb = Build.Add<LightBulb>(c, b => b.backSprite = Build.Child<SpriteRenderer>(c, "Bulb")),
                highlight = Build.Add<InteractionHighlight>(highlight, h =>
                {
                    h.sprite = Build.Add<SpriteRenderer>(highlight);
                    h.simpleSpriteAnimator = Build.Add<SimpleSpriteAnimator>(highlight, a => a.defaultAnim = new AnimationClip { name = "Highlight" });
                }),
                SpikeStart = start,
                left = left,
                right = right,
                up = -1,
                down = -1,
            };
        }
        GameObject Generator(GameObject pack, Vector3 at)
        {
            var g = Build.Child(pack, "Generator");
            g.transform.position = at;
            var detector = Build.Add<HarmDetector>(g, d => d.HarmedType = Harm2D.HarmedType.Prop);
            Box(g, new Vector2(1f, 1f));
            EngineStandIn.AddPersistentListener(detector.OnEveryHarm, generatorGone, nameof(VoidGameEvent.Raise), null, EventScope.Global, default(DV.Events.Void), null);
            EngineStandIn.AddPersistentListener(detector.OnEveryHarm, g, nameof(GameObject.SetActive), false);
            return g;
        }
        BrainControlledCatHead.GeneratorPack Pack(string name, float time, bool finish, params Vector3[] generators)
        {
            var pack = Build.Child(arena, name);
            foreach (var at in generators) Generator(pack, at);
            return new BrainControlledCatHead.GeneratorPack
            {
                origin = pack.transform,
                speed = 10f,
                time = time,
                finishHere = finish,
                rotationLoopEvent = FMODStandIn.Event("event:/Bosses/Cat/Rotation" + name),
            };
        }
        var left = new Vector3(-10f, 8f);
        var right = new Vector3(-2f, 8f);

        var timerGo = Build.Child(go, "Timer", new Vector3(0f, 2f));
        var timer = Build.Add<PlayerTimer>(timerGo, t =>
        {
            t.aura = Build.Child<SpriteRenderer>(timerGo, "Aura");
            t.TimerCircle = Build.Child<LineRenderer>(timerGo, "Circle");
            t.TimerCircleBad = Build.Child<LineRenderer>(timerGo, "CircleBad");
            t.TimerCircleBack = Build.Child<LineRenderer>(timerGo, "CircleBack");
        });
        timerGo.SetActive(false);
        var spawner = Object.FindObjectsOfType<CharacterActorSpawner>().Single(x => x.spawnPoint == GameAssets.CheckpointSpawn);
        var checkpointGo = Build.Child(arena, "Checkpoint");
        checkpointGo.transform.position = new Vector3(20f, 20f);
        Box(checkpointGo, new Vector2(1f, 2f));
        var checkpoint = Build.Add<Checkpoint>(checkpointGo, c =>
        {
            c.spawner = spawner;
            c.spawnPoint = GameAssets.CheckpointSpawn;
            c.CheckpointGameSaved = GameAssets.CheckpointSaved;
        });
        PlayableDirector Timeline(string name) => Build.Child<PlayableDirector>(arena, name);
        SpriteRendererTinter Tinter(string name) => Build.Child<SpriteRendererTinter>(go, name, t =>
        {
            Build.Add<SpriteRenderer>(t.gameObject);
            t.colors = new List<Color> { Color.white, Color.gray };
        });
        var rotor = Build.Child(go, "Rotor");
        var cat = Build.Add<BrainControlledCatHead>(go, c =>
        {
            c.startTime = 10f;
            c.spikes = Build.Asset<PrefabPoolReference>("CatSpikes", p => p.prefab = spike);
            c.rotors = new List<BrainControlledCatHead.Rotor> { new BrainControlledCatHead.Rotor { origin = rotor.transform, stageSpeeds = new[] { 30, 60, 90 }, finalAngle = 180f } };
            c.Cannons = new List<BrainControlledCatHead.Cannon>
            {
                Cannon("CannonLeft", new Vector3(-1f, 0f), 36.87f, -1, 1),
                Cannon("CannonRight", new Vector3(1f, 0f), -36.87f, 0, -1),
            };
            c.stageGenerators = new List<BrainControlledCatHead.GeneratorPack>
            {
                Pack("Stage1", 10f, false, left),
                Pack("Stage2", 8f, false, left, right),
                Pack("Stage3", 8f, true, right),
            };
            c.GeneratorsPerStage = new List<int> { 1, 2, 1 };
            c.Timer = timer;
            c.ProjectileSkipColliders = go.transform;
            c.GeneratorGoneEvent = generatorGone;
            c.Elevator = Timeline("Elevator");
            c.KillTimeline = Timeline("KillTimeline");
            c.Swapper = Build.Child(go, "Swapper").transform;
            c.Rotator = Build.Child(go, "Rotator").transform;
            c.SaveCheckpoint = checkpoint;
            c.deactivateOnFinished = new List<Component> { Particles(go, "Sparks") };
            c.tinterTop = Tinter("Top");
            c.tinterBottom = Tinter("Bottom");
            c.smokeParticles = Particles(go, "Smoke");
            c.player = GameAssets.Players;
            FMODEvent Track(int n) => new FMODEvent { Event = FMODStandIn.Event("event:/Music/Cat" + n) };
            c.musicEvent1 = Track(1);
            c.musicEvent2 = Track(2);
            c.musicEvent3 = Track(3);
            c.musicEvent4 = Track(4);
            c.playMusicEvent = GameAssets.MusicEvent;
            c.changeGunSoundEvent = FMODStandIn.Event("event:/Bosses/Cat/ChangeGun");
            c.shootSoundEvent = FMODStandIn.Event("event:/Bosses/Cat/Shoot");
            c.reloadSoundEvent = FMODStandIn.Event("event:/Bosses/Cat/Reload");
            c.winSoundEvent = FMODStandIn.Event("event:/Bosses/Cat/Win");
            c.winSoundEvent2 = FMODStandIn.Event("event:/Bosses/Cat/Win2");
        });

        var leverGo = Build.Root("CatLever", new Vector3(-2f, 0f));
        Box(leverGo, new Vector2(1.5f, 2f), new Vector2(0f, 1f));
        lever = cat.Interactable = Build.Add<SimpleBrainInteractable>(leverGo, l =>
        {
            l.controlledComponent = cat;
            l.enterRequest = new PlayAnimation2D.AnimationRequest { Name = "LeverEnter" };
            l.exitRequest = new PlayAnimation2D.AnimationRequest { Name = "LeverExit", ExitOnFinished = true };
            l.leverAnchorTransform = Build.Child(leverGo, "Stick", new Vector3(0f, 0.5f)).transform;
        });
        return cat;
    }
}
