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

    static partial void CreatePlayerAssets()
    {
        // The project's layer collision matrix: the player does not touch an edge while it is hidden.
        Physics2D.IgnoreLayerCollision(PlayerLayer, LayerMask.NameToLayer("GroundGhost"));

        PlayerAction = Build.Asset<StringGameEvent>("PlayerAction");
        CreateStartAssets();
        PlayerPrefab = BuildPlayer();
    }

    static GameObject BuildPlayer()
    {
        var player = EngineStandIn.Prefab("Player");
        player.layer = PlayerLayer;

        var graphics = Build.Child(player, "Graphics");
        var sprite = Build.Add<SpriteRenderer>(graphics);
        var animator = Build.Add<Animator>(graphics, a => a.runtimeAnimatorController = MediaStandIn.CreateAnimatorController("Player", "Idle"));
        var timer = BuildTimer(player);

        Build.Add<CharacterBody>(player, b =>
        {
            b.is2D = true;
            b.bodySize = new Vector2(0.8f, 1.6f);
        });
        Build.Add<CharacterActor>(player);
        Build.Add<MaterialController>(player);
        var normal = Build.Add<NormalMovement2D>(player, n =>
        {
            n.movementParameters = MovementParameters;
            n.canInteract = true;
        });
        var dash = Build.Add<Dash2D>(player);
        Build.Add<WallSlide>(player);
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
        Build.Add<CharacterStateController>(player, c => c.currentState = normal);
        Build.Add<CharacterBrain>(player, b => b.isAI = false);
        Build.Add<RewiredInputHandler>(player, r =>
        {
            r.DisableControlEvent = DisablePlayerControl;
            r.EnableControlEvent = EnablePlayerControl;
        });
        Build.Add<GroundStepManager>(player);
        Build.Add<Sprite2DFlipper>(player, f =>
        {
            Field(f, "referenceTransform", player.transform);
            Field(f, "controlledGraphics", new[] { sprite });
            f.animator = animator;
        });
        Build.Add<CharacterActorRuntimeSetElement>(player, e => e.set = Players);
        return player;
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
