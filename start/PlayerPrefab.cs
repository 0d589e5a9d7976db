// The player prefab and the assets it references, as the engine's asset database would hand them over:
// the first commit's character components (the actor and its body, the state controller with the
// game's player states, the human brain reading Rewired, the sprite flipper, the players' set member
// and the life timer ring) with the values the prefab would hold. The project's 2D layer matrix lets
// the player pass hidden one-way edges. Values are placeholders where the real ones lie in data this
// repository lacks (no sprites, an animator controller with no clips).
using System.Reflection;
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

public static partial class GameAssets
{
    /// <summary>The player's physics layer (a project layer the stand-in's layer list leaves unnamed).</summary>
    public const int PlayerLayer = 11;

    public static GameObject PlayerPrefab;

    /// <summary>Names the animator trigger HighFall2D sets (raised by cinematics).</summary>
    public static StringGameEvent PlayerAction;

    /// <summary>Raised by the animation event at the end of the player's clips (PlayAnimation2D's finished).</summary>
    public static AnimationGameEvent PlayerAnimationFinished;

    static partial void CreatePlayerAssets()
    {
        // The project's layer collision matrix: the player does not touch an edge while it is hidden.
        Physics2D.IgnoreLayerCollision(PlayerLayer, LayerMask.NameToLayer("GroundGhost"));

        PlayerAction = Build.Asset<StringGameEvent>("PlayerAction");
        PlayerAnimationFinished = Build.Asset<AnimationGameEvent>("PlayerAnimationFinished");
        CreateStartAssets();
        PlayerPrefab = BuildPlayer();
        CreateSaviorAssets();
    }

    /// <summary>
    /// The player's prefab, named "Antar" as the game tells the boy from the Savior by the name (the chase's
    /// speeds, the big bell's tentacles); the Savior (start/SaviorPrefab.cs) is built on the same components.
    /// </summary>
    static GameObject BuildPlayer(string name = "Antar")
    {
        var player = EngineStandIn.Prefab(name);
        player.layer = PlayerLayer;

        var graphics = Build.Child(player, "Graphics");
        var sprite = Build.Add<SpriteRenderer>(graphics, s => s.sortingLayerName = "Characters");
        var animator = Build.Add<Animator>(graphics, a => a.runtimeAnimatorController = MediaStandIn.CreateAnimatorController("Player", "Idle"));
        var timer = BuildTimer(player);

        Build.Add<CharacterBody>(player, b =>
        {
            b.is2D = true;
            b.bodySize = new Vector2(0.8f, 1.6f);
        });
        Build.Add<CharacterActor>(player);
        Build.Add<MaterialController>(player, m => m.volumes.Add(new MaterialController.Volume
        {
            // Water: slow moves, light gravity, a fall eased down to a slow sink.
            tagName = "Water",
            accelerationMultiplier = 0.5f,
            decelerationMultiplier = 0.5f,
            speedMultiplier = 0.5f,
            gravityAscendingMultiplier = 0.25f,
            gravityDescendingMultiplier = 0.25f,
            descendingMaxSpeed = 2f,
            descendingSlowDownSpeed = 20f,
        }));
        var normal = Build.Add<NormalMovement2D>(player, n =>
        {
            n.movementParameters = MovementParameters;
            n.canInteract = true;
        });
        var dash = Build.Add<Dash2D>(player);
        Build.Add<WallSlide>(player);
        // Its own parameters: the speeds PushPull2D scales by the crate's drag speed.
        Build.Add<PushPull2D>(player, p => p.movementParameters = Build.Asset<NormalMovementParameters>("PlayerPushPull", a =>
        {
            a.planarMovementParameters.baseSpeedLimit = 4f;
            a.planarMovementParameters.boostSpeedLimit = 4f;
            a.crouchParameters.enableCrouch = false;
        }));
        Build.Add<Float2D>(player, f => f.movementParameters = MovementParameters);
        Build.Add<FlyingAway2D>(player, f => f.movementParameters = MovementParameters);
        Build.Add<WaterMovement2D>(player, w =>
        {
            w.movementParameters = MovementParameters;
            w.underwaterBubbles = Build.Child<ParticleSystem>(player, "UnderwaterBubbles");
            w.underwaterTimer = timer;
        });
        Build.Add<HighFall2D>(player, h =>
        {
            h.movementParameters = MovementParameters;
            h.ActionEvent = PlayerAction;
        });
        Build.Add<Harmed2D>(player, h =>
        {
            h.movementParameters = MovementParameters;
            h.playerTimer = timer;
            h.graphicsAnchor = graphics.transform;
            h.sprite = sprite;
            h.dashState = dash;
            h.onPlayerDead = PlayerDead;
        });
        Build.Add<PlayAnimation2D>(player, p =>
        {
            p.movementParameters = MovementParameters;
            p.finished = PlayerAnimationFinished;
            p.AnimationNode = Build.Child(graphics, "AnimationNode").transform;
        });
        AddInteractionClips(animator);
        Build.Add<CharacterStateController>(player, c => c.currentState = normal);
        // The brain sits on a child of the actor (the game reaches the actor as the brain's parent:
        // BrainControlledCatHead, AutoRailPlatform).
        var mind = Build.Child(player, "Brain");
        var brain = Build.Add<CharacterBrain>(mind, b => b.isAI = false);
        // Fixed actions (FixedAIAction triggers) take the player's brain over while a scene walks him.
        Build.Add<AIFixedActionBehaviour>(mind, f => f.characterBrain = brain);
        Build.Add<RewiredInputHandler>(mind, r =>
        {
            r.DisableControlEvent = DisablePlayerControl;
            r.EnableControlEvent = EnablePlayerControl;
        });
        Build.Add<GroundStepManager>(player);
        AddClimbingStates(player, graphics, animator);
        Build.Add<Sprite2DFlipper>(player, f =>
        {
            Field(f, "referenceTransform", player.transform);
            Field(f, "controlledGraphics", new[] { sprite });
            f.animator = animator;
        });
        Build.Add<CharacterActorRuntimeSetElement>(player, e => e.set = Players);
        return player;
    }

    /// <summary>
    /// The clips the interactables play on the player through PlayAnimation2D (pulling a lever, picking
    /// an item up, inspecting, leaving a chest): each ends in the event that tells the state it is over,
    /// then the controller goes back to idle.
    /// </summary>
    static void AddInteractionClips(Animator animator)
    {
        var controller = animator.runtimeAnimatorController;
        foreach (var (clip, seconds) in new[] { ("Interact", 1.2f), ("PickUp", 0.8f), ("Inspect", 1f), ("ChestExit", 0.6f) })
        {
            MediaStandIn.SetStateLength(controller, clip, seconds);
            MediaStandIn.AddStateEvent(controller, clip, seconds, a =>
            {
                a.Play("Idle");
                PlayerAnimationFinished.Raise(null, new AnimationEvent());
            });
        }
    }

    /// <summary>
    /// The ladder, ledge, rope and handle states, and the clips whose end events tell them an enter,
    /// exit or top-up animation is over. The ledge hang waits for up or down (no auto climb); a ledge is
    /// solid ground. The rope state's hands animator is a child of its own.
    /// </summary>
    static void AddClimbingStates(GameObject player, GameObject graphics, Animator animator)
    {
        var controller = animator.runtimeAnimatorController;
        // Each clip ends in its event, then the controller goes on to the next state (exit time).
        foreach (var (clip, seconds, next) in new[]
        {
            ("EnterBottom", 0.25f, "Ladder"), ("EnterTop", 0.4f, "Ladder"), ("ExitBottom", 0.25f, "Idle"),
            ("ExitTop", 0.4f, "Idle"), ("TopUp", 1.2f, "Idle"),
        })
        {
            MediaStandIn.SetStateLength(controller, clip, seconds);
            MediaStandIn.AddStateEvent(controller, clip, seconds, a =>
            {
                a.Play(next);
                PlayerAnimationFinished.Raise(null, new AnimationEvent());
            });
        }
        MediaStandIn.AddTriggerTransition(controller, "TopUp", "TopUp");

        Build.Add<LadderClimbing2D>(player, l =>
        {
            l.AnimationFinished = PlayerAnimationFinished;
            Field(l, "graphicsRotator", graphics.transform);
        });
        Build.Add<LedgeHang2D>(player, l =>
        {
            Field(l, "layerMask", (LayerMask)LayerMask.GetMask("Ground"));
            Field(l, "autoClimbUp", false);
            // The hands a little above the head catch a ledge top up to 0.3 below them; hanging, the
            // head is just under the top and the body just off the wall.
            Field(l, "upwardsDetectionOffset", 0.2f);
            Field(l, "ledgeDetectionDistance", 0.3f);
            Field(l, "verticalOffset", -1.7f);
            Field(l, "forwardOffset", -0.45f);
            l.graphicRoot = graphics.transform;
            l.topUpAnimationRoot = graphics.transform;
            l.TopUpFinished = PlayerAnimationFinished;
            l.GroundStepManager = player.GetComponent<GroundStepManager>();
        });
        Build.Add<RopeClimbing2D>(player, r =>
        {
            r.ropeAnimator = Build.Child<Animator>(player, "RopeHands");
            r.graphicsRotator = graphics.transform;
        });
        Build.Add<HandleHang2D>(player, h =>
        {
            // Hanging by the hands, the feet 1.8 below the handle.
            Field(h, "grabOffset", new Vector2(0f, -1.8f));
            Field(h, "graphicAnchor", graphics.transform);
        });
    }

    /// <summary>The life timer ring around the player (paused until the game enables it).</summary>
    static PlayerTimer BuildTimer(GameObject player)
    {
        var ring = Build.Child(player, "Timer", new Vector3(0f, 0.8f, 0f));
        var aura = Build.Child<SpriteRenderer>(ring, "Aura");
        return Build.Add<PlayerTimer>(ring, t =>
        {
            t.TimeChanged = TimerChange;
            t.PlayerDead = PlayerDead;
            t.aura = aura;
            t.TimerCircle = Build.Child<LineRenderer>(ring, "Circle");
            t.TimerCircleBad = Build.Child<LineRenderer>(ring, "CircleBad");
            t.TimerCircleBack = Build.Child<LineRenderer>(ring, "CircleBack");
        });
    }

    /// <summary>A serialized field the inspector sets but code cannot (private or protected).</summary>
    static void Field(Object target, string name, object value)
        => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
