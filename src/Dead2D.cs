/*
 * Runs a character's death as a character state. It is entered when a crush is detected this
 * frame, when coming from RecieveHit2D, or when a harming Harm2D trigger's type is not in
 * inmuneTo. On entry it plays a sound, disables the collider now or after a delay, turns off body
 * harm and faces the character relative to the hit. The death effects then run either immediately
 * or when animationFinished is raised. They swap component enable states, fire the death events,
 * and can fade the sprites before returning the actor to its pool or deactivating it. While the
 * state is current, gravity applies and an impulse curve drives planar velocity; exit undoes the
 * component and collider changes.
 */
using System.Collections;
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

using DG.Tweening;
using UnityEngine.Events;

using FMODUnity;
using FMOD.Studio;
using System;
using DV.Utils;
using Lightbug.CharacterControllerPro.Demo;

[AddComponentMenu("Character/States/Dead 2D")]
public class Dead2D : CharacterState
{

    [SerializeField]
    protected NormalMovementParameters movementParameters;
    [SerializeField]
    protected bool alignWithGround = false;
    [SerializeField]
    protected Transform graphicsAnchor;

    /// <summary>
    /// Zero or below disables the collider on entry; a positive value waits that many seconds.
    /// </summary>
    [SerializeField]
    protected float DisableColliderComponentDelay = -1f;
    [SerializeField]
    protected bool DisableAfterDead = true;
    [SerializeField]
    protected float DisableAfterDeadDelay = 3f;
    /// <summary>
    /// Faded out over 0.35 seconds before the actor is removed.
    /// </summary>
    [SerializeField]
    protected List<SpriteRenderer> DeadFadeRenderers;

    /// <summary>
    /// Queued as the next state after this component has been disabled; null keeps the character in
    /// this state.
    /// </summary>
    [SerializeField]
    protected CharacterState whenDisabledGoTo;

    [Header("Reasons To Die")]
    public CrushDetector crushDetector;
    /// <summary>
    /// Only the trigger check below uses this list; crushes and hits arriving through RecieveHit2D
    /// ignore it.
    /// </summary>
    public List<Harm2D.HarmType> inmuneTo = new List<Harm2D.HarmType>() { 
        Harm2D.HarmType.Hit,
        Harm2D.HarmType.DeadlyHit,
        Harm2D.HarmType.Failure
    };

    [Serializable]
    public class Impulse
    {

        public enum Direction
        {
            PlayerForward,
            PlayerBackward,
            HitDriection
        }

        public float movementDuration;
        public AnimationCurve curve;

        /// <summary>
        /// Backward and forward come from the actor's Forward. HitDriection uses the last hit
        /// direction, which UpdateBehaviour passes as zero when there is no hit source, giving a
        /// zero vector and no impulse.
        /// </summary>
        public Vector3 getDirection(CharacterActor actor, Vector3 lastHitDirection)
        {
            switch (direction)
            {
                case Direction.PlayerBackward:
                    return -actor.Forward.normalized;
                case Direction.HitDriection:
                    return lastHitDirection.normalized;
                // Any unlisted value falls through to PlayerForward.
                default:
                case Direction.PlayerForward:
                    return actor.Forward.normalized;
            }
        }
        public float maxVelocity = 10f;
        public Direction direction = Direction.PlayerBackward;
    }


    [Header("On Dead")]
    [SerializeField]
    protected Impulse deadImpulse;

    [SerializeField]
    protected Harm2D harmBody;

    [SerializeField]
    protected DV.Events.AnimationGameEvent animationFinished;

    [SerializeField]
    protected List<Component> disableOnEnter;

    [SerializeField]
    protected List<Component> enableOnEnter;

    public PiecesSplitterDynamic DeadlyHitSplitter;

    /// <summary>
    /// When an animation event is assigned, the death effects wait for it instead of running on
    /// entry.
    /// </summary>
    protected bool waitForAnimation => animationFinished != null;


    [Header("Sounds")]
    public EventReference dieSoundEvent;
    public PlaySound dieSound;

    [Space]
    public UnityEvent OnDead;
    public DV.Events.GameObjectGameEvent OnDeadEvent;
    public DV.Events.GameObjectGameEvent OnDeadEventLocal;


    GravityProcessor gravityProcessor;
    bool wasDisabled;

    /// <summary>
    /// Written by every trigger check in CheckEnterTransition; EnterBehaviour reads it for facing,
    /// and onDead passes it on.
    /// </summary>
    Harm2D currentHarm;
    public Action<Harm2D> onDead;
    /// <summary>
    /// Progress through the impulse curve, from 0 to 1.
    /// </summary>
    float impulseCursor;
    /// <summary>
    /// Set only when entering from RecieveHit2D and cleared on exit.
    /// </summary>
    RecieveHit2D hitSource;
    protected override void Start()
    {
        base.Start();

        gravityProcessor = new GravityProcessor(CharacterActor, movementParameters, this);

        if(waitForAnimation)
        {
            // The shared event is raised for any animation finish, so the death effects run only
            // if this state is current.
            animationFinished.AddListener(this, (c, e) =>
            {
                if (isCurrent)
                {
                    swipeEnableAndDisable();
                    return true;
                }
                return false;
            });
        }   
    }

    private void OnDisable()
    {
        wasDisabled = true;
    }


    public override void CheckExitTransition()
    {
        if (wasDisabled && whenDisabledGoTo != null)
        {
            // Queued every frame while wasDisabled stays true; entry and exit both clear it.
            CharacterStateController.EnqueueTransition(whenDisabledGoTo);
        }
    }

    public override bool CheckEnterTransition(CharacterState fromState)
    {
        if (crushDetector != null && crushDetector.wasCrushedThisFrame)
        {
            return true;
        }

        // Any transition out of the controller's RecieveHit2D state leads straight into death.
        if (fromState == CharacterStateController.GetState<RecieveHit2D>())
        {
            hitSource = fromState as RecieveHit2D;
            return true;
        }

        for (int i = 0; i < CharacterActor.Triggers.Count; i++)
        {
            // The loop returns at the first harming trigger, so later triggers are not checked
            // this frame even when that first one is immune.
            if (CharacterActor.Triggers[i].gameObject.TryGetMonoBehaviour(out currentHarm) && currentHarm.IsHarming())
            {
                var test = !inmuneTo.Contains(currentHarm.harmType);
                if (test)
                {
                    // Tells the harm it struck an enemy, and for DeadlyHit splits the body into
                    // pieces around the harming actor.
                    currentHarm.harmedOther(CharacterActor.ColliderComponent.collider, Harm2D.HarmedType.Enemy);
                    if (DeadlyHitSplitter != null && currentHarm.harmType == Harm2D.HarmType.DeadlyHit)
                        DeadlyHitSplitter.Split(currentHarm.harmingActor.transform);
                }
                return test;
            }
        }

        return false;
    }

    void swipeEnableAndDisable()
    {
        enableOnEnter.EnableAll();
        disableOnEnter.DisableAll();

        // StartCoroutine cannot run on an inactive object, hence the activeInHierarchy check.
        if (DisableAfterDead && gameObject.activeInHierarchy)
        {
            StartCoroutine(disableOnFinished(DisableAfterDeadDelay));
        }

        OnDead.Invoke();

        if (OnDeadEvent != null)
            OnDeadEvent.Raise((DV.Events.Context)gameObject);

        if (OnDeadEventLocal != null)
            OnDeadEventLocal.Raise((DV.Events.Context)gameObject);

        onDead?.Invoke(currentHarm);
    }

    /// <summary>
    /// With a delay of 3, the fade starts at 3 seconds and the actor is removed at 3.35 seconds.
    /// </summary>
    IEnumerator disableOnFinished(float time)
    {
        yield return new WaitForSeconds(time);

        for (int i = 0; i < DeadFadeRenderers.Count; i++)
        {
            DeadFadeRenderers[i].DOFade(0f, 0.35f);
        }

        yield return new WaitForSeconds(0.35f);

        // A pooled actor is handed back through Claim; any other actor is deactivated.
        PooledPrefab pooled = CharacterActor.GetComponent<PooledPrefab>();
        if (pooled != null)
        {
            pooled.Claim();
        }
        else
        {
            CharacterActor.gameObject.SetActive(false);
        }
    }

    IEnumerator disableColliderComponentIn(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Skipped if the state was left during the delay.
        if (isCurrent)
            CharacterActor.CharacterBody.ColliderComponent.enabled = false;
    }

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        wasDisabled = false;
        impulseCursor = 0f;
        // Non-kinematic so that gravity and the impulse can move the body.
        CharacterActor.IsKinematic = false;
        dieSoundEvent.PlayOneShot(CharacterActor);
        if (DisableColliderComponentDelay <= 0f)
        {
            CharacterActor.CharacterBody.ColliderComponent.enabled = false;
        }
        else
        {
            StartCoroutine(disableColliderComponentIn(DisableColliderComponentDelay));
        }

        if(harmBody != null)
        {
            harmBody.Harming = false;
        }

        CharacterActor.Velocity = Vector3.zero;

        if (alignWithGround)
        {
            // Example: a ground normal of (0.707, 0.707) is 45 degrees counterclockwise from up,
            // so the graphics tilt -45 degrees to lie along that slope.
            graphicsAnchor.localRotation = Quaternion.Euler(0f, 0f, -Vector2.SignedAngle(CharacterActor.GroundContactNormal, Vector2.up));
        }

        if(hitSource != null)
        {
            // Faces against the hit's x direction: lastHitDirection.x = -1 gives Forward = right,
            // and the default PlayerBackward impulse then pushes left, along the hit.
            CharacterActor.Forward = hitSource.lastHitDirection.x < 0f ? Vector3.right : -Vector3.right;
        } else if (currentHarm != null)
        {
            // Faces toward the harm's origin.
            CharacterActor.Forward = currentHarm.Origin.position.x > CharacterActor.Position.x ? Vector3.right : -Vector3.right;

        }


        if(!waitForAnimation)
        {
            swipeEnableAndDisable();
        }
    }


    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        // Stops the delayed collider and removal coroutines.
        StopAllCoroutines();
        hitSource = null;
        graphicsAnchor.localRotation = Quaternion.identity;
        CharacterActor.IsKinematic = false;
        CharacterActor.CharacterBody.ColliderComponent.enabled = true;
        // Reverses the swap even if it never ran, restoring the original component states for the
        // next entry.
        enableOnEnter.DisableAll();
        disableOnEnter.EnableAll();
        wasDisabled = false;
    }


    public override void UpdateBehaviour(float dt)
    {
        gravityProcessor.UpdateGravity(dt);

        // Example: movementDuration 0.5 and dt 0.02 give a step of 0.04, so the curve runs over 25
        // frames at maxVelocity times curve(cursor) along the chosen direction.
        if (deadImpulse.movementDuration > 0f && impulseCursor < 1f)
        {
            var velocity = deadImpulse.maxVelocity * deadImpulse.curve.Evaluate(impulseCursor) * deadImpulse.getDirection(CharacterActor, hitSource == null? (Vector3)Vector2.zero : hitSource.lastHitDirection);
            CharacterActor.PlanarVelocity = velocity;
            float step = dt / deadImpulse.movementDuration;
            impulseCursor += step;

            if (impulseCursor >= 1f)
            {
                // Stops the body once the curve is finished.
                CharacterActor.PlanarVelocity = Vector2.zero;
                return;
            }
        }
        else
        {
            // With no impulse left, planar velocity is held at zero and only gravity moves the
            // body.
            CharacterActor.PlanarVelocity = Vector3.zero;
        }
    }

}
