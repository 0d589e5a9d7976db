// The enemies' prefabs and the assets they share, as the asset database would hand them over: the
// walker (a character enemy: movement, attack, hit and death states, its health, and the AI brain that
// patrols, follows the player its detector sees and attacks him), the pool it is spawned from, the
// event every enemy raises as it dies, and the transition conditions the AI assets hold. The project's
// layer matrix lets enemies pass through the player and each other (harms and detectors, on their own
// children, still touch them). Values are placeholders where the real ones lie in data this repository
// lacks (speeds, times and sizes are plausible numbers, the graphics are blank). Detectors sit on the
// PlayerOnly layer, which enemies do not touch, so they see the player and not each other.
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

        var splash = EngineStandIn.Prefab("HitSplash");
        Build.Add<SpriteRenderer>(splash);
        HitSplashPool = Build.Asset<PrefabPoolReference>("HitSplashes", p => p.prefab = splash);

        Walker = BuildWalker();
        WalkerPool = Build.Asset<PrefabPoolReference>("WalkerPool", p => p.prefab = Walker);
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
        Build.Add<SpriteRenderer>(graphics);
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

    static object Get(Object target, string name)
        => target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
}
