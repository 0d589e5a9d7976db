// The player's other forms and what their fights use, as the asset database would hand them over: the
// Savior prefab that PlayerSwapper swaps in for the boy (the player prefab's components, plus the attack
// state with its harms, its combo clips whose animation events open the harm windows, the slash effect
// and sound its clips play, hits that knock back and take time instead of killing), the deer of the last
// transformation, the time bubble packs (bubbles fly to the Savior's timer and add time), the events the
// swap raises, and the clips the boy and the Savior play at devices (levers, seats, the converter).
// Values are placeholders where the real ones lie in data this repository lacks (clip lengths and event
// times are plausible numbers, the graphics are blank).
using System.Collections.Generic;
using System.Linq;
using DV.Events;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using PowerTools;
using UnityEngine;

public static partial class GameAssets
{
    public static GameObject SaviorPrefab;

    /// <summary>The deer the last transformation (SaviorTransformer) turns the boy into, for the final fight.</summary>
    public static GameObject DeerPrefab;

    /// <summary>The events of the Savior's attack clips (Attack2D listens to them).</summary>
    public static AnimationGameEvent HitTime, HitContinuityStart, HitContinuityEnd, HitFinished;

    /// <summary>Raised by clips for the character's effects and the UnityEvents of its clip events.</summary>
    public static AnimationGameEvent PlayerAnimationEffect, PlayerAnimationEvent;

    /// <summary>Sounds raised for the scene's sound effect listener.</summary>
    public static PlaySoundGameEvent PlaySound, StopLoopSound;

    /// <summary>Time given by a hit on an enemy and by a time pickup, as bubbles flying to the timer.</summary>
    public static TimeBubblePack HitTimeBubbles, PickupTimeBubbles;

    public static VoidGameEvent TransformedToSavior, TransformedToAntar;

    /// <summary>Each attack clip: its length; the hit at 0.1 s, the combo window from 0.2 s to 0.4 s.</summary>
    public const float AttackClipLength = 0.5f;

    static void CreateSaviorAssets()
    {
        HitTime = Build.Asset<AnimationGameEvent>("HitTime");
        HitContinuityStart = Build.Asset<AnimationGameEvent>("HitContinuityStart");
        HitContinuityEnd = Build.Asset<AnimationGameEvent>("HitContinuityEnd");
        HitFinished = Build.Asset<AnimationGameEvent>("HitFinished");
        PlayerAnimationEffect = Build.Asset<AnimationGameEvent>("PlayerAnimationEffect");
        PlayerAnimationEvent = Build.Asset<AnimationGameEvent>("PlayerAnimationEvent");
        PlaySound = Build.Asset<PlaySoundGameEvent>("PlaySound");
        StopLoopSound = Build.Asset<PlaySoundGameEvent>("StopLoopSound");
        TransformedToSavior = Build.Asset<VoidGameEvent>("TransformedToSavior");
        TransformedToAntar = Build.Asset<VoidGameEvent>("TransformedToAntar");

        var bubble = EngineStandIn.Prefab("TimeBubble");
        Build.Add<SpriteRenderer>(bubble);
        Build.Add<TimeBubble>(bubble, b => b.movementSound = FMODStandIn.Event("event:/Savior/TimeBubble"));
        var bubbles = Build.Asset<PrefabPoolReference>("TimeBubbles", p => p.prefab = bubble);
        TimeBubblePack Pack(string name, float time, int count) => Build.Asset<TimeBubblePack>(name, p =>
        {
            // The time arrives with the bubbles, a second after they leave.
            p.action = new global::TimerChange { action = global::TimerChange.Action.AddDelayed, time = time, delay = 1f };
            p.timeBubblesCount = count;
            p.timeBubbles = bubbles;
            p.timeChangeEvent = TimerChange;
        });
        HitTimeBubbles = Pack("HitTimeBubbles", 1f, 4);
        PickupTimeBubbles = Pack("PickupTimeBubbles", 3f, 10);

        SaviorPrefab = BuildSavior();
        DeerPrefab = BuildPlayer("Deer");
        foreach (var form in new[] { PlayerPrefab, SaviorPrefab })
            AddInteractionClips(form.GetComponentInChildren<Animator>(true).runtimeAnimatorController);
    }

    /// <summary>
    /// The clips the player plays at devices (PlayAnimation2D requests): getting on holds its last pose,
    /// getting off ends in the event that lets the state go, then the controller goes back to idle.
    /// </summary>
    static void AddInteractionClips(RuntimeAnimatorController controller)
    {
        foreach (var clip in new[] { "LeverEnter", "SitEnter", "Convert" })
            MediaStandIn.SetStateLength(controller, clip, 0.5f);
        foreach (var clip in new[] { "LeverExit", "SitExit" })
        {
            MediaStandIn.SetStateLength(controller, clip, 0.5f);
            MediaStandIn.AddStateEvent(controller, clip, 0.5f, a =>
            {
                a.Play("Idle");
                PlayerAnimationFinished.Raise(null, EventScope.Local, new AnimationEvent(), a.transform.root.gameObject);
            });
        }
    }

    static GameObject BuildSavior()
    {
        var savior = BuildPlayer("Savior");
        var graphics = savior.transform.Find("Graphics").gameObject;
        var animator = graphics.GetComponent<Animator>();
        var actor = savior.GetComponent<CharacterActor>();

        // Enemies' hits and shots knock the Savior back and take time; anything else kills.
        // The knockback lasts half a second, then the Savior blinks, untouchable, for one more.
        var harmed = savior.GetComponent<Harmed2D>();
        harmed.HarmedBy = new List<Harm2D.HarmType> { Harm2D.HarmType.Hit, Harm2D.HarmType.EnemyProjectile };
        harmed.harmedTime = 0.5f;
        harmed.procetedAterHarmedTime = 1.5f;
        // The graphics (and the harms and effects under them) are mirrored by scale to face left.
        Field(savior.GetComponent<Sprite2DFlipper>(), "facingDirectionMode", Sprite2DFlipper.FacingDirectionMode.ScaleTransform);

        var timer = savior.GetComponentInChildren<PlayerTimer>(true).transform;
        Harm2D Harm(string name, Vector3 at, Vector2 size) => Build.Add<Harm2D>(Build.Child(graphics, name, at), h =>
        {
            Build.Add<BoxCollider2D>(h.gameObject, b => { b.isTrigger = true; b.size = size; });
            h.harmType = Harm2D.HarmType.PlayerHit;
            h.Harming = false;
            h.TimeDestination = timer;
            // Where the slash comes from, for what it hits (e.g. an enemy that leaps at its source).
            h.harmingTransform = savior.transform;
        });
        var horizontal = Harm("HorizontalHarm", new Vector3(1.1f, 0.8f), new Vector2(1.4f, 1.2f));
        var areal = Harm("ArealHarm", new Vector3(0.5f, 0.8f), new Vector2(2.4f, 2.4f));
        var slash = Build.Child<SimpleSpriteAnimator>(graphics, "Slash", s => s.defaultAnim = new AnimationClip { name = "Slash" });
        Build.Add<SpriteRenderer>(slash.gameObject);

        AddAttackClips(animator.runtimeAnimatorController, new[] { "Attack1", "Attack2", "Attack3", "AttackAir1", "AttackAir2" });
        List<Attack2D.Hit> Combo(params string[] states) => states.Select(s => new Attack2D.Hit { stateName = s, slash = slash }).ToList();
        Build.Add<Attack2D>(savior, a =>
        {
            a.movementParameters = MovementParameters;
            a.groundCombo = Combo("Attack1", "Attack2", "Attack3");
            a.aerealCombo = Combo("AttackAir1", "AttackAir2");
            a.slashes = new List<SimpleSpriteAnimator> { slash };
            a.horizontalHarm = horizontal;
            a.arealHarm = areal;
            // A step forward when the attack is given with the stick held.
            a.groundImpulse = new Attack2D.Impulse { duration = 0.2f, maxVelocity = 6f, setPlanar = true, curve = AnimationCurve.Linear(0f, 1f, 1f, 0f) };
            a.attackSoundEvent = FMODStandIn.Event("event:/Savior/Attack");
            Field(a, "hitContinuityStart", HitContinuityStart);
            Field(a, "hitContinuityEnd", HitContinuityEnd);
            Field(a, "hitTime", HitTime);
            Field(a, "hitFinished", HitFinished);
        });

        // The dust of each hit, left on the ground at the slash point; the slash's whoosh, held while
        // the blade swings.
        var dust = Build.Child<ParticleSystem>(graphics, "SlashDust");
        Build.Add<CharacterAnimationEffect>(graphics, e =>
        {
            e.animationEvent = PlayerAnimationEffect;
            e.actor = actor;
            e.Effects = new List<CharacterAnimationEffect.CharacterAnimationEffectParameters>
            {
                new CharacterAnimationEffect.CharacterAnimationEffectParameters
                {
                    reference = "SlashDust",
                    eventPosition = Build.Child(graphics, "SlashPoint", new Vector3(1.2f, 0f)).transform,
                    effectParticles = dust,
                },
            };
        });
        var whoosh = Build.Child<AttackSustainReleasePlayer>(graphics, "SlashSound", s =>
        {
            s.playSoundEvent = PlaySound;
            s.stopLoopSoundEvent = StopLoopSound;
            s.Attack = new PlaySound { sound = MediaStandIn.CreateAudioClip("SlashAttack", 0.2f) };
            s.Sustain = new PlaySound { sound = MediaStandIn.CreateAudioClip("SlashSustain", 1f), loop = true };
            s.Release = new PlaySound { sound = MediaStandIn.CreateAudioClip("SlashRelease", 0.3f) };
        });
        Build.Add<CharacterAnimationEvent>(graphics, e =>
        {
            e.animationEvent = PlayerAnimationEvent;
            e.Effects = new List<CharacterAnimationEvent.CharacterAnimationEventParameters>
            {
                ClipEvent("SlashStart", whoosh, nameof(AttackSustainReleasePlayer.StartPlaying)),
                ClipEvent("SlashEnd", whoosh, nameof(AttackSustainReleasePlayer.StopPlaying)),
            };
        });
        return savior;
    }

    static CharacterAnimationEvent.CharacterAnimationEventParameters ClipEvent(string reference, Object target, string method)
    {
        var p = new CharacterAnimationEvent.CharacterAnimationEventParameters { reference = reference, eventToTrigger = new UnityEngine.Events.UnityEvent() };
        EngineStandIn.AddPersistentListener(p.eventToTrigger, target, method);
        return p;
    }

    /// <summary>
    /// The attack clips and their animation events, raised at the character as the engine calls a clip's
    /// events: the hit (with its dust and the slash's sound), the combo window opening and closing, and the
    /// end, after which the controller goes back to idle.
    /// </summary>
    static void AddAttackClips(RuntimeAnimatorController controller, string[] clips)
    {
        void Raise(Animator a, AnimationGameEvent e, string parameter = "")
            => e.Raise(null, EventScope.Local, new AnimationEvent { stringParameter = parameter }, a.transform.root.gameObject);
        foreach (var clip in clips)
        {
            MediaStandIn.SetStateLength(controller, clip, AttackClipLength);
            MediaStandIn.AddStateEvent(controller, clip, 0.1f, a =>
            {
                Raise(a, HitTime);
                Raise(a, PlayerAnimationEffect, "SlashDust");
                Raise(a, PlayerAnimationEvent, "SlashStart");
            });
            MediaStandIn.AddStateEvent(controller, clip, 0.2f, a => Raise(a, HitContinuityStart));
            MediaStandIn.AddStateEvent(controller, clip, 0.4f, a =>
            {
                Raise(a, HitContinuityEnd);
                Raise(a, PlayerAnimationEvent, "SlashEnd");
            });
            MediaStandIn.AddStateEvent(controller, clip, AttackClipLength, a =>
            {
                Raise(a, HitFinished);
                a.Play("Idle");
            });
        }
    }
}
