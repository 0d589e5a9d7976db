// The enemies' prefabs and the assets they share, as the asset database would hand them over: the
// walker (a character enemy: movement, attack, hit and death states, its health, and the AI brain that
// patrols, follows the player its detector sees and attacks him) and the pool it is spawned from; the
// green bug (patrols and spits, its shell takes the hits); the flyers that chase the player (the
// two-faced fly, the broken savior); the event every enemy raises as it dies, and the transition
// conditions the AI assets hold. The builders of the character enemy's parts are public for variants.
// The project's layer matrix lets enemies pass through the player and each other (harms and
// detectors, on their own children, still touch them); detectors sit on the PlayerOnly layer, which
// enemies do not touch, so they see the player and not each other. Values are placeholders where the
// real ones lie in data this repository lacks (speeds, times and sizes are plausible numbers, the
// graphics are blank, the animator controllers hold the clips whose events the enemies wait for).
using System.Collections.Generic;
using DV.Events;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

public static partial class GameAssets
{
    /// <summary>The enemies' physics layer (a project layer the stand-in's layer list leaves unnamed).</summary>
    public const int EnemyLayer = 12;

    /// <summary>Raised by every enemy as it dies (waves count these).</summary>
    public static GameObjectGameEvent EnemyDead;

    /// <summary>Raised by the end of an enemy's hit clip (RecieveHit2D waits for it).</summary>
    public static AnimationGameEvent EnemyHitFinished;

    /// <summary>Freezes the game for a moment when an enemy is hit.</summary>
    public static FloatGameEvent HitFreeze;

    public static NormalMovementParameters EnemyMovement;

    /// <summary>The AI's conditions: an actor seen or not by the transition's detector; the transition's state left.</summary>
    public static AIActorDetectorCondition Detected, NotDetected;
    public static AIStateCondition StateExited;

    /// <summary>The splash shown where an enemy is hit.</summary>
    public static PrefabPoolReference HitSplashPool;

    /// <summary>What the enemies' sprite renderers show (blank: a renderer with nothing to draw is never visible).</summary>
    public static Sprite EnemySprite;

    /// <summary>Raised by the flyers' attack clips: the moment the attack strikes, and its end.</summary>
    public static AnimationGameEvent FlyerAttackMoment, FlyerDoneAttacking;

    /// <summary>The green bug (patrols and spits) with the pool of its spit, and the events of its shoot clip.</summary>
    public static GameObject GreenBug;
    public static PrefabPoolReference BugSpitPool;
    public static AnimationGameEvent BugShootMoment, BugDoneShooting;

    /// <summary>Flying enemies that chase the player: the two-faced fly and the broken savior.</summary>
    public static GameObject TwoFaceFly, BrokenSaviorFly;

    /// <summary>A walking enemy with a machete, and the pool that spawns it.</summary>
    public static GameObject Walker;
    public static PrefabPoolReference WalkerPool;

    /// <summary>The walker's hit clip: its length, at whose end the hit state may be left.</summary>
    public const float EnemyHitClipLength = 0.4f;

    static partial void CreateEnemyAssets()
    {
        Physics2D.IgnoreLayerCollision(EnemyLayer, PlayerLayer);
        Physics2D.IgnoreLayerCollision(EnemyLayer, EnemyLayer);
        Physics2D.IgnoreLayerCollision(EnemyLayer, LayerMask.NameToLayer("PlayerOnly"));

        EnemyDead = Build.Asset<GameObjectGameEvent>("EnemyDead");
        EnemyHitFinished = Build.Asset<AnimationGameEvent>("EnemyHitFinished");
        HitFreeze = Build.Asset<FloatGameEvent>("HitFreeze");
        EnemyMovement = Build.Asset<NormalMovementParameters>("EnemyMovement", m =>
        {
            m.planarMovementParameters.baseSpeedLimit = 2.5f;
            m.planarMovementParameters.boostSpeedLimit = 2.5f;
            m.crouchParameters.enableCrouch = false;
        });
        Detected = Build.Asset<AIActorDetectorCondition>("Detected", c => c.condition = AIActorDetectorCondition.ConditionType.Detected);
        NotDetected = Build.Asset<AIActorDetectorCondition>("NotDetected", c => c.condition = AIActorDetectorCondition.ConditionType.NotDetected);
        StateExited = Build.Asset<AIStateCondition>("StateExited", c => c.action = AIStateCondition.Action.Exit);

        EnemySprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0f), 1f);
        FlyerAttackMoment = Build.Asset<AnimationGameEvent>("FlyerAttackMoment");
        FlyerDoneAttacking = Build.Asset<AnimationGameEvent>("FlyerDoneAttacking");

        var splash = EngineStandIn.Prefab("HitSplash");
        Build.Add<SpriteRenderer>(splash);
        HitSplashPool = Build.Asset<PrefabPoolReference>("HitSplashes", p => p.prefab = splash);

        Walker = BuildWalker();
        WalkerPool = Build.Asset<PrefabPoolReference>("WalkerPool", p => p.prefab = Walker);
        BugShootMoment = Build.Asset<AnimationGameEvent>("BugShootMoment");
        BugDoneShooting = Build.Asset<AnimationGameEvent>("BugDoneShooting");
        BugSpitPool = Build.Asset<PrefabPoolReference>("BugSpit", p => p.prefab = BuildSpit());
        GreenBug = BuildGreenBug();
        TwoFaceFly = BuildTwoFaceFly();
        BrokenSaviorFly = BuildBrokenSaviorFly();
    }

    /// <summary>An AI transition as the inspector holds it.</summary>
    public static AIBehaviourTransition Transition(Object entity, AICondition condition, CharacterAIBehaviour destination, float delay = 0f)
        => new AIBehaviourTransition { entity = entity, condition = condition, destination = destination, delayChecking = delay, updateFPS = 60f };

    /// <summary>An actor detector: a trigger box around its child object, seeing actors on the enemy's ground.</summary>
    public static AIActorDetector Detector(GameObject enemy, string name, Vector2 center, Vector2 size)
    {
        var go = Build.Child(enemy, name);
        go.layer = LayerMask.NameToLayer("PlayerOnly");
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.offset = center;
            b.size = size;
        });
        return Build.Add<AIActorDetector>(go, d => d.actor = enemy.GetComponent<CharacterActor>());
    }

    /// <summary>
    /// The body of a character enemy: the actor on the enemy layer, its material controller, the
    /// graphics turned to its facing (sprite and animator with the walk and hit clips), its health.
    /// </summary>
    public static GameObject EnemyBody(string name, Vector2 size, float health, out GameObject graphics)
    {
        var enemy = EngineStandIn.Prefab(name);
        enemy.layer = EnemyLayer;
        Build.Add<CharacterBody>(enemy, b =>
        {
            b.is2D = true;
            b.bodySize = size;
        });
        Build.Add<CharacterActor>(enemy);
        Build.Add<MaterialController>(enemy);
        Build.Add<EnemyHealth>(enemy, h => h.health = health);

        graphics = Build.Child(enemy, "Graphics");
        Build.Add<SpriteRenderer>(graphics, r => r.sprite = EnemySprite);
        var controller = MediaStandIn.CreateAnimatorController(name, "Walk");
        MediaStandIn.SetStateLength(controller, "Hit", EnemyHitClipLength);
        MediaStandIn.AddStateEvent(controller, "Hit", EnemyHitClipLength, a =>
        {
            EnemyHitFinished.Raise(null, EventScope.Local, new AnimationEvent(), a.transform.root.gameObject);
            a.Play("Walk");
        });
        Build.Add<Animator>(graphics, a => a.runtimeAnimatorController = controller);
        Build.Add<CharacterGraphics2DRotator>(graphics);
        return enemy;
    }

    /// <summary>
    /// The hit and death states of a character enemy: hits by the player take health and knock it
    /// back; at no health it dies, raises EnemyDead, fades and goes back to its pool (or off).
    /// </summary>
    public static void HitAndDeathStates(GameObject enemy, GameObject graphics, CharacterState back)
    {
        var health = enemy.GetComponent<EnemyHealth>();
        var knockback = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        Build.Add<RecieveHit2D>(enemy, r =>
        {
            Field(r, "movementParameters", EnemyMovement);
            Field(r, "animationFinished", EnemyHitFinished);
            Field(r, "Health", health);
            Field(r, "whenDoneGoTo", back);
            Field(r, "hitFreezeEvent", HitFreeze);
            // Each hit and the kill send time to the player's timer.
            Field(r, "timeBubblesHit", HitTimeBubbles);
            Field(r, "timeBubblesDeath", HitTimeBubbles);
            Field(r, "hitImpulse", new RecieveHit2D.Impulse { direction = RecieveHit2D.Impulse.Direction.HitDirection, duration = 0.2f, curve = knockback, maxVelocity = 6f });
            var splash = Build.Child<PoolInstantiator>(graphics, "HitSplash", p =>
            {
                p.pool = HitSplashPool;
                p.claimAfter = 0.5f;
            });
            splash.transform.localPosition = new Vector3(0f, 0.8f, 0f);
            Field(r, "HitSplash", splash);
        });
        Build.Add<Dead2D>(enemy, d =>
        {
            Field(d, "movementParameters", EnemyMovement);
            Field(d, "graphicsAnchor", graphics.transform);
            Field(d, "DisableAfterDeadDelay", 1f);
            Field(d, "DeadFadeRenderers", new List<SpriteRenderer> { graphics.GetComponent<SpriteRenderer>() });
            Field(d, "whenDisabledGoTo", back);
            Field(d, "deadImpulse", new Dead2D.Impulse { movementDuration = 0.3f, curve = knockback, maxVelocity = 4f });
            d.OnDeadEvent = EnemyDead;
        });
    }

    /// <summary>A walker prefab (another one for a variant, e.g. one carrying a drop).</summary>
    public static GameObject BuildWalker(string name = "Walker")
    {
        var walker = EnemyBody(name, new Vector2(0.9f, 1.4f), 3f, out var graphics);

        var machete = Build.Child(graphics, "Machete", new Vector3(0.9f, 0.7f, 0f));
        Build.Add<BoxCollider2D>(machete, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1.1f, 1.2f);
        });
        var harm = Build.Add<Harm2D>(machete, h => h.harmType = Harm2D.HarmType.Hit);

        var movement = Build.Add<BasicEnemyMovement2D>(walker, m => m.movementParameters = EnemyMovement);
        var attack = Build.Add<BasicAttack2D>(walker, a =>
        {
            Field(a, "movementParameters", EnemyMovement);
            Field(a, "attackHarmArea", harm);
            // The swing: the machete harms for 0.2 s after a 0.3 s wind-up, the attack lasts 0.6 s more.
            Field(a, "delayToAttackEvent", 0.3f);
            Field(a, "AttackTime", 0.6f);
            EngineStandIn.AddPersistentListener((UnityEngine.Events.UnityEvent)Get(a, "AttackEvent"), harm, nameof(Harm2D.HarmFor), 0.2f);
        });
        HitAndDeathStates(walker, graphics, movement);
        movement.TryExitTo = new List<CharacterState> { walker.GetComponent<RecieveHit2D>(), walker.GetComponent<Dead2D>() };
        movement.ActionTransitions = new List<BasicEnemyIdle2D.ActionTransition>
        {
            new BasicEnemyIdle2D.ActionTransition { action = "attack", state = attack, actionType = BasicEnemyIdle2D.ActionType.Started },
        };
        Build.Add<CharacterStateController>(walker, c => c.currentState = movement);

        // The brain: patrol until the detector sees the player, follow him while it does, attack when
        // he is within reach, and follow again once the swing is over.
        var sight = Detector(walker, "Sight", new Vector2(0f, 1f), new Vector2(9f, 2.5f));
        var reach = Detector(walker, "Reach", new Vector2(0f, 0.7f), new Vector2(2.6f, 1.4f));
        var patrol = Build.Add<AIPatrolBehaviour>(walker, p => p.startDirection = AIPatrolBehaviour.Direction.right);
        var follow = Build.Add<AIFollowBehaviour>(walker, f =>
        {
            f.actorDetectorEnter = sight;
            f.actorDetectorExit = sight;
            f.Tracking = AIFollowBehaviour.TrackStatus.Grounded;
            f.minDistance = 0.8f;
            f.minDirectionTime = 0.3f;
        });
        var swing = Build.Add<AIAttackBehaviour>(walker, a => a.actorDetector = reach);
        patrol.Transitions = new List<AIBehaviourTransition> { Transition(sight, Detected, follow) };
        follow.Transitions = new List<AIBehaviourTransition>
        {
            Transition(reach, Detected, swing),
            Transition(sight, NotDetected, patrol, 0.5f),
        };
        swing.Transitions = new List<AIBehaviourTransition> { Transition(attack, StateExited, null, 0.1f) };
        swing.Transitions[0].destinationIsPrevBehaviour = true;
        Build.Add<CharacterBrain>(walker, b =>
        {
            b.isAI = true;
            b.aiBehaviour = patrol;
        });
        return walker;
    }

    /// <summary>
    /// The parts every flying enemy holds: a kinematic body, the detector its hits are seen by (the
    /// player's slashes; enemies' hits and shots skipped), the graphics (sprite and animator whose
    /// attack clip raises the attack moment and the attack's end), the contact harm, and the zone (on
    /// the PlayerOnly layer) in which the player is attacked.
    /// </summary>
    static GameObject Flyer(string name, out Rigidbody2D body, out HarmDetector detector, out SpriteRenderer sprite, out Animator animator, out Harm2D harm, out GameObject zone)
    {
        var fly = EngineStandIn.Prefab(name);
        body = Build.Add<Rigidbody2D>(fly, r => r.bodyType = RigidbodyType2D.Kinematic);
        Build.Add<BoxCollider2D>(fly, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1f, 1f);
        });
        detector = Build.Add<HarmDetector>(fly, d => d.Skip = new List<Harm2D.HarmType> { Harm2D.HarmType.Hit, Harm2D.HarmType.EnemyProjectile });
        var graphics = Build.Child(fly, "Graphics");
        sprite = Build.Add<SpriteRenderer>(graphics, r => r.sprite = EnemySprite);
        var controller = MediaStandIn.CreateAnimatorController(name, "Fly");
        MediaStandIn.AddTriggerTransition(controller, "Attack", "Attack");
        MediaStandIn.AddTriggerTransition(controller, "DashAttack", "Attack");
        MediaStandIn.SetStateLength(controller, "Attack", 0.6f);
        void Raise(Animator a, AnimationGameEvent e) => e.Raise(null, EventScope.Local, new AnimationEvent(), a.transform.root.gameObject);
        MediaStandIn.AddStateEvent(controller, "Attack", 0.3f, a => Raise(a, FlyerAttackMoment));
        MediaStandIn.AddStateEvent(controller, "Attack", 0.6f, a =>
        {
            Raise(a, FlyerDoneAttacking);
            a.Play("Fly");
        });
        animator = Build.Add<Animator>(graphics, a => a.runtimeAnimatorController = controller);
        var contact = Build.Child(fly, "Harm");
        Build.Add<BoxCollider2D>(contact, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1.2f, 1.2f);
        });
        harm = Build.Add<Harm2D>(contact, h =>
        {
            h.harmType = Harm2D.HarmType.Hit;
            h.Harming = false;
        });
        zone = Build.Child(fly, "DetectionBox");
        zone.layer = LayerMask.NameToLayer("PlayerOnly");
        return fly;
    }

    static GameObject BuildTwoFaceFly()
    {
        var fly = Flyer("TwoFaceFly", out var body, out var detector, out var sprite, out var animator, out var harm, out var zone);
        // It attacks the player below it.
        zone.transform.localPosition = new Vector3(0f, -2f, 0f);
        var below = Build.Add<BoxCollider2D>(zone, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(2f, 3f);
        });
        var graphics = sprite.gameObject;
        Build.Add<TwoFaceFly>(fly, f =>
        {
            f.body = body;
            f.sprite = sprite;
            f.harm = harm;
            f.harmDetector = detector;
            f.animator = animator;
            f.DetectionBox = below;
            f.DoneAttacking = FlyerDoneAttacking;
            f.AtackMoment = FlyerAttackMoment;
            f.shaker = Build.Add<ShakeTransform>(graphics, s => s.enabled = false);
            f.hitVisualFeedback = Build.Add<HitVisualFeedback>(graphics);
            f.HitFreeze = HitFreeze;
            f.Players = Players;
            f.EnemyDeadEvent = EnemyDead;
            f.DieTimeBubbles = HitTimeBubbles;
            f.HitSplash = Build.Child<PoolInstantiator>(fly, "HitSplash", p =>
            {
                p.pool = HitSplashPool;
                p.claimAfter = 0.5f;
            });
            f.impulseCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            f.impulseDuration = 0.5f;
            f.impulseMaxVelocity = 6f;
        });
        return fly;
    }

    /// <summary>The broken savior: its head attack grows a harming ball; hit, it recoils and dashes.</summary>
    static GameObject BuildBrokenSaviorFly()
    {
        var fly = Flyer("BrokenSaviorFly", out var body, out var detector, out var sprite, out var animator, out var harm, out var zone);
        var graphics = sprite.gameObject;
        var ball = Build.Child(fly, "Ball");
        var ballCollider = Build.Add<CircleCollider2D>(ball, c => c.isTrigger = true);
        Build.Add<Harm2D>(ball, h => h.harmType = Harm2D.HarmType.Hit);
        var impulse = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        Build.Add<BrokenSaviorFly>(fly, f =>
        {
            f.body = body;
            f.sprite = sprite;
            f.harm = harm;
            f.harmDetector = detector;
            f.animator = animator;
            f.DoneAttacking = FlyerDoneAttacking;
            f.AtackMoment = FlyerAttackMoment;
            f.shaker = Build.Add<ShakeTransform>(graphics, s => s.enabled = false);
            f.hitVisualFeedback = Build.Add<HitVisualFeedback>(graphics);
            f.HitFreeze = HitFreeze;
            f.Players = Players;
            f.EnemyDeadEvent = EnemyDead;
            f.DieTimeBubbles = HitTimeBubbles;
            f.bellHarmOrigin = fly.transform;
            f.spriteFlipper = Build.Add<Sprite2DFlipper>(graphics, s =>
            {
                Field(s, "referenceTransform", fly.transform);
                Field(s, "controlledGraphics", new[] { sprite });
            });
            // Its head attack starts when the player is within three units.
            f.DetectionBox = Build.Add<CircleCollider2D>(zone, c =>
            {
                c.isTrigger = true;
                c.radius = 3f;
            });
            f.ballCollider = ballCollider;
            f.ballBase = Build.Add<SpriteRenderer>(ball, r => r.sprite = EnemySprite);
            f.ballSizeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            f.HeadAttackTime = 3f;
            f.HeadAttackMaxSize = 3f;
            f.harmedImpulse = new BrokenSaviorFly.Impulse { Duration = 0.4f, MaxVelocity = 6f, Curve = impulse };
            f.dashImpulse = new BrokenSaviorFly.Impulse { Duration = 0.4f, MaxVelocity = 10f, Curve = impulse };
        });
        return fly;
    }

    /// <summary>The bug's spit: a kinematic projectile flying along its up, harming the player.</summary>
    static GameObject BuildSpit()
    {
        var spit = EngineStandIn.Prefab("BugSpit");
        var body = Build.Add<Rigidbody2D>(spit, r => r.bodyType = RigidbodyType2D.Kinematic);
        Build.Add<CircleCollider2D>(spit, c =>
        {
            c.isTrigger = true;
            c.radius = 0.2f;
        });
        var harm = Build.Add<Harm2D>(spit, h => h.harmType = Harm2D.HarmType.EnemyProjectile);
        Build.Add<SpriteRenderer>(spit, r => r.sprite = EnemySprite);
        Build.Add<Projectile>(spit, p =>
        {
            p.body = body;
            p.harm = harm;
            p.speed = 8f;
            p.timeAlive = 2f;
        });
        return spit;
    }

    /// <summary>
    /// The green bug: it walks a span four units wide on the ground below it, every few seconds stops
    /// and spits up and ahead (its shoot clip raises the moment and the end); its shell takes the
    /// player's hits, three of which kill it.
    /// </summary>
    static GameObject BuildGreenBug()
    {
        var bug = EngineStandIn.Prefab("GreenBug");
        bug.layer = EnemyLayer;
        var body = Build.Add<Rigidbody2D>(bug, r => r.bodyType = RigidbodyType2D.Kinematic);
        var graphics = Build.Child(bug, "Graphics");
        Build.Add<SpriteRenderer>(graphics, r => r.sprite = EnemySprite);
        var controller = MediaStandIn.CreateAnimatorController("GreenBug", "Walk");
        MediaStandIn.AddTriggerTransition(controller, "Shoot", "Shoot");
        MediaStandIn.SetStateLength(controller, "Shoot", 0.8f);
        MediaStandIn.AddStateEvent(controller, "Shoot", 0.4f, a => BugShootMoment.Raise(null, EventScope.Local, new AnimationEvent(), a.transform.root.gameObject));
        MediaStandIn.AddStateEvent(controller, "Shoot", 0.8f, a =>
        {
            BugDoneShooting.Raise(null, EventScope.Local, new AnimationEvent(), a.transform.root.gameObject);
            a.Play("Walk");
        });
        var animator = Build.Add<Animator>(graphics, a => a.runtimeAnimatorController = controller);
        var mouth = Build.Child(bug, "Shooter");
        var origin = Build.Child(mouth, "Mouth", new Vector3(0.5f, 0.5f, 0f));
        origin.transform.localRotation = Quaternion.Euler(0f, 0f, -45f);
        var shooter = Build.Add<ProjectileShooter>(mouth, s =>
        {
            s.ProjectilePool = BugSpitPool;
            s.Origins = new List<Transform> { origin.transform };
        });
        var green = Build.Add<GreenBug>(bug, g =>
        {
            g.body = body;
            g.animator = animator;
            g.shooter = shooter;
            g.shootParticles = Build.Child<ParticleSystem>(bug, "ShootParticles");
            g.movementPlayer = Build.Add<FMODMovementPlayer>(bug, m => m.trackBody = body);
            g.DoneShooting = BugDoneShooting;
            g.ShootMoment = BugShootMoment;
            g.OnDeadEvent = EnemyDead;
            g.patrolTime = 2f;
            g.waitBeforeFirstShoot = 1f;
            g.startDirection = global::GreenBug.Direction.right;
        });
        var shell = Build.Child(bug, "Shell");
        Build.Add<BoxCollider2D>(shell, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1.2f, 1f);
            b.offset = new Vector2(0f, 0.5f);
        });
        var detector = Build.Add<HarmDetector>(shell, d =>
        {
            d.Skip = new List<Harm2D.HarmType> { Harm2D.HarmType.Hit, Harm2D.HarmType.EnemyProjectile };
            d.HitSplash = Build.Child<PoolInstantiator>(shell, "HitSplash", p =>
            {
                p.pool = HitSplashPool;
                p.claimAfter = 0.5f;
            });
        });
        var obstacle = Build.Add<MultiHitObstacle>(shell, m =>
        {
            m.health = 3f;
            m.harmDetector = detector;
            m.HitFreeze = HitFreeze;
            m.hitVisualFeedback = Build.Add<HitVisualFeedback>(graphics);
            m.DieTimeBubbles = HitTimeBubbles;
        });
        EngineStandIn.AddPersistentListener(obstacle.OnDead, green, nameof(global::GreenBug.Die));
        return bug;
    }

    static object Get(Object target, string name)
        => target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
}
