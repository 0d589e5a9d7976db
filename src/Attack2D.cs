/*
 * Runs a melee attack state for a 2D character. On entry it picks a combo list from whether the
 * actor is grounded and whether the super-hit charge is full, then plays each hit's Animator state
 * by its cached hash. Animation events move a hit through Hitting, WaitingForContinuity, Returning
 * and Done; the hit-time event plays the sound, starts a velocity impulse and opens a timed harm
 * window on one of the Harm2D areas. The per-frame update handles jump and dash cancels, advances
 * the combo on attack presses and applies the impulse curve, while a coroutine drains the
 * super-hit charge shown by the blob sprites.
 */
using System.Collections;
using System.Collections.Generic;
using DV.Events;
using DV.SpriteToolkit;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using NaughtyAttributes;
using PowerTools;
using Rewired;
using UnityEngine;
/// <summary>
/// The state behaviours are implemented here.
/// </summary>
[AddComponentMenu("Character/States/Attack 2D")]
public class Attack2D : NormalMovement2D
{
    /// <summary>
    /// Phases of one hit: animation events move it from Hitting to WaitingForContinuity to
    /// Returning, and hitFinished, a cancel or exiting the state set Done, which is what lets
    /// CheckExitTransition leave.
    /// </summary>
    public enum State
    {
        Hitting,
        WaitingForContinuity,
        Returning,
        Done
    }

    /// <summary>
    /// One step of a combo: the Animator state to play and up to two slash animators started when
    /// its harm window opens.
    /// </summary>
    [System.Serializable]
    public class Hit
    {
        public string stateName;
        public SimpleSpriteAnimator slash;
        public SimpleSpriteAnimator additionalSlash;

        /// <summary>
        /// NonSerialized, so it is rebuilt from stateName by UpdateData rather than saved with the
        /// asset.
        /// </summary>
        [System.NonSerialized]
        public int hashName;

        public void UpdateData()
        {
            hashName = Animator.StringToHash(stateName);
        }
    }

    /// <summary>
    /// Velocity burst applied over duration seconds; each frame the velocity is maxVelocity times
    /// curve sampled at a cursor running from 0 to 1, along the chosen direction.
    /// </summary>
    [System.Serializable]
    public class Impulse
    {
        public enum Direction
        {
            PlayerForward,
            Up,
            Down
        }

        public float duration = 0.2f;
        public float maxVelocity = 10;
        public Direction direction;
        public bool setPlanar;
        /// <summary>
        /// Sampled over 0..1 of the impulse and multiplied into maxVelocity, so a curve falling
        /// from 1 to 0 starts at full speed and eases to rest.
        /// </summary>
        public AnimationCurve curve;
        public bool killPlanarVelocityOnEnd = true;

        public Vector3 getDirection(CharacterActor actor)
        {
            switch (direction)
            {
                case (Direction.PlayerForward):
                    return actor.Forward.normalized;
                case (Direction.Up):
                    return actor.Up.normalized;
                // Any value other than PlayerForward or Up falls through to Down and pushes along
                // the actor's negative up axis.
                default:
                case (Direction.Down):
                    return -(actor.Up.normalized);
            }

        }
    }

    /// <summary>
    /// When true a dash press during the attack ends it, and the exit transition then goes to
    /// Dash2D.
    /// </summary>
    public bool dashCancellsAttack = true;

    /// <summary>
    /// Seconds after a charge reset before the first removal; every later removal waits
    /// delayBetweenRemovals instead.
    /// </summary>
    public float delayBeforeRemoval = 3;
    public float delayBetweenRemovals = 0.6f;

    /// <summary>
    /// Combo lists are told apart by reference in hitTimeRecieved and
    /// AdditionalPostUpdateBehaviour, so each field needs its own list instance.
    /// </summary>
    [Header("Combos")]
    public List<Hit> groundCombo;
    public List<Hit> aerealCombo;
    public List<Hit> runingCombo;
    public List<Hit> groundUpCombo;
    public List<Hit> aerealUpCombo;

    /// <summary>
    /// Every slash animator that StopAllHarming rewinds, stops and blanks.
    /// </summary>
    [Header("Combos")]
    public List<SimpleSpriteAnimator> slashes;

    [Header("SuperHit")]
    public List<Hit> superHitGround;
    public List<Hit> superHitAereal;

    /// <summary>
    /// One blob per charge step; their count is also the charge needed before a super hit is
    /// chosen.
    /// </summary>
    [Space]
    public List<SpriteRenderer> SuperHitBlobs;

    public Color SuperHitColor;

    public Harm2D horizontalHarm;
    public Harm2D arealHarm;
    public Harm2D upwardsHarm;

    [Header("Hit")]
    public bool canAttackOnAir = true;
    /// <summary>
    /// Length in seconds of each harm window opened by harmNow.
    /// </summary>
    public float timeHarming = 0.25f;

    [Header("Movement")]
    public Impulse groundImpulse;
    public Impulse groundRunImpulse;
    public Impulse aerealImpulse;

    public Impulse aerealUpImpulse;

    /// <summary>
    /// Used for both the ground and the aerial super combo.
    /// </summary>
    public Impulse superHitGroundImpulse;

    [Header("Events")]

    [SerializeField]
    protected AnimationGameEvent hitContinuityStart;
    [SerializeField]
    protected AnimationGameEvent hitContinuityEnd;
    [SerializeField]
    protected AnimationGameEvent hitTime;
    [SerializeField]
    protected AnimationGameEvent hitFinished;

    [Header("Sounds")]
    public FMODUnity.EventReference attackSoundEvent;

    State currentState = State.Done;
    List<Hit> currentCombo = null;
    int currentComboIndex = 0;
    /// <summary>
    /// The List indexer throws on an empty list, so every combo list that can be chosen must hold
    /// at least one Hit.
    /// </summary>
    Hit currentHit => currentCombo[currentComboIndex];
    Impulse currentImpulse;
    float impulseCursor = 0;

    /// <summary>
    /// Per-area generation counter; every harm window and every StopAllHarming call bumps it, so an
    /// older window's coroutine sees a newer value and leaves the area alone.
    /// </summary>
    Dictionary<Harm2D, int> harmCoroutineIndex = new Dictionary<Harm2D, int>();

    float hitStartTime;

    Vector3 forwardDirection;

    /// <summary>
    /// True while a later hit exists in the current combo; with three hits, indices 0 and 1 qualify
    /// but 2 does not.
    /// </summary>
    bool nextHitAvailable => currentComboIndex < currentCombo.Count - 1;

    /// <summary>
    /// Charge is full once accumulatedHits reaches the blob count, and with no blobs a super hit is
    /// never chosen. Example: 3 blobs and 3 hits gives true, 2 hits gives false.
    /// </summary>
    bool nextHitIsSuperHit => SuperHitBlobs.Count > 0 && !(accumulatedHits < SuperHitBlobs.Count);

    bool canStopInTheAir = false;

    bool exitDashing = false;

    /// <summary>
    /// Current super-hit charge; RemoveBlobCoroutine lowers it over time and resetAcumulatedHits
    /// zeroes it.
    /// </summary>
    int accumulatedHits = 0;

    /// <summary>
    /// Together with removalDelay, times the next charge removal, which happens once Time.time
    /// passes lastChangeTime plus removalDelay.
    /// </summary>
    float lastChangeTime = 0;

    float removalDelay = 0;

    bool currentHitIsSuper = false;

    bool lastHitWasEnemy = false;

    /// <summary>
    /// A jump pressed during Hitting is held here and honoured on the first frame the phase leaves
    /// Hitting.
    /// </summary>
    bool jumpAfterHitting = false;

    /// <summary>
    /// Opens one harm window: starts the current hit's slashes, turns the area on and, after
    /// timeHarming, turns it off only if no later window or StopAllHarming has bumped the counter.
    /// Example: hits at t=0 and t=0.1 get indices 1 and 2; at t=0.25 the first coroutine sees 2 and
    /// does nothing, so the area stays on until the second closes it at t=0.35.
    /// </summary>
    IEnumerator harmNow(Harm2D harm)
    {
        if (currentHit.slash != null)
        {
            currentHit.slash.PlayDefaultAnim();
        }
        if (currentHit.additionalSlash != null)
        {
            currentHit.additionalSlash.PlayDefaultAnim();
        }
        // First use of an area starts its counter at zero before the bump below.
        if (!harmCoroutineIndex.ContainsKey(harm))
        {
            harmCoroutineIndex[harm] = 0;
        }

        harmCoroutineIndex[harm]++;

        int index = harmCoroutineIndex[harm];

        harm.setHarming(true);

        yield return new WaitForSeconds(timeHarming);

        if (index == harmCoroutineIndex[harm])
            harm.setHarming(false);
    }

    /// <summary>
    /// Hashes every combo's state names; startHit plays by hashName, so this must run before any
    /// hit starts and again whenever a stateName changes.
    /// </summary>
    public void UpdateAnimationData()
    {
        for (int i = 0; i < groundCombo.Count; i++)
        {
            groundCombo[i].UpdateData();
        }

        for (int i = 0; i < aerealCombo.Count; i++)
        {
            aerealCombo[i].UpdateData();
        }

        for (int i = 0; i < runingCombo.Count; i++)
        {
            runingCombo[i].UpdateData();
        }

        for (int i = 0; i < aerealUpCombo.Count; i++)
        {
            aerealUpCombo[i].UpdateData();
        }

        for (int i = 0; i < groundUpCombo.Count; i++)
        {
            groundUpCombo[i].UpdateData();
        }

        for (int i = 0; i < superHitAereal.Count; i++)
        {
            superHitAereal[i].UpdateData();
        }

        for (int i = 0; i < superHitGround.Count; i++)
        {
            superHitGround[i].UpdateData();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        UpdateAnimationData();
    }

    /// <summary>
    /// Harm areas begin switched off; upwardsHarm is optional and is null-checked here and wherever
    /// else it is used.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        horizontalHarm.Harming = false;
        arealHarm.Harming = false;
        if (upwardsHarm != null)
            upwardsHarm.Harming = false;
        hitContinuityStart.AddListener(this, HitContinuityStartRecieved);
        hitContinuityEnd.AddListener(this, hitContinuityEndRecieved);
        hitFinished.AddListener(this, hitFinishedRecieved);
        hitTime.AddListener(this, hitTimeRecieved);
    }

    /// <summary>
    /// Clears the charge, starts the decay coroutine and closes any harm windows left open, in
    /// addition to subscribing to the jump and harm callbacks.
    /// </summary>
    void OnEnable()
    {
        CharacterActor.CharacterStateController.GetComponent<NormalMovement2D>().OnJumpPerformed += OnPlayerJumped;
        horizontalHarm.OnHarmedSomething += HarmedSomething;
        arealHarm.OnHarmedSomething += HarmedSomething;
        if (upwardsHarm != null)
            upwardsHarm.OnHarmedSomething += HarmedSomething;
        resetAcumulatedHits();
        StartCoroutine(RemoveBlobCoroutine());
        StopAllHarming();
    }

    /// <summary>
    /// Removes the subscriptions made in OnEnable and closes any open harm windows.
    /// </summary>
    void OnDisable()
    {
        CharacterActor.CharacterStateController.GetComponent<NormalMovement2D>().OnJumpPerformed -= OnPlayerJumped;
        horizontalHarm.OnHarmedSomething -= HarmedSomething;
        arealHarm.OnHarmedSomething -= HarmedSomething;
        if (upwardsHarm != null)
            upwardsHarm.OnHarmedSomething -= HarmedSomething;

        StopAllHarming();
    }

    void HarmedSomething(Collider2D other, Harm2D.HarmedType hType)
    {
    }

    /// <summary>
    /// Loops for the component's life, checking once per frame; when the delay has passed it drops
    /// one charge step, switches to delayBetweenRemovals and refreshes the blobs. Example: charge 3
    /// with a 0.6 delay falls to 2, 1 and 0 at 0.6 s intervals, then stays at zero.
    /// </summary>
    public IEnumerator RemoveBlobCoroutine()
    {
        while (true)
        {
            yield return null;
            if (accumulatedHits > 0 && Time.time - lastChangeTime > removalDelay)
            {
                accumulatedHits--;
                if (accumulatedHits <= 0)
                    accumulatedHits = 0;
                removalDelay = delayBetweenRemovals;
                lastChangeTime = Time.time;
                UpdateHitAccumulation();


            }
        }

    }

    /// <summary>
    /// Shows the first accumulatedHits blobs and hides the rest; all take SuperHitColor once the
    /// charge is full and white otherwise. Example: 3 blobs at charge 2 shows two white blobs.
    /// </summary>
    private void UpdateHitAccumulation()
    {
        Color color = nextHitIsSuperHit ? SuperHitColor : Color.white;
        for (int i = 0; i < SuperHitBlobs.Count; i++)
        {

            SuperHitBlobs[i].enabled = i < accumulatedHits;
            SuperHitBlobs[i].color = color;
        }
    }

    /// <summary>
    /// Set by a jump and cleared by the next aerial hit time.
    /// </summary>
    private void OnPlayerJumped()
    {
        canStopInTheAir = true;
    }

    /// <summary>
    /// Each animation handler acts only while this state is current, returning true then and false
    /// otherwise. The Done check keeps a hit cancelled by jump or dash from being revived by a late
    /// event.
    /// </summary>
    public bool HitContinuityStartRecieved(Context ctx, AnimationEvent e)
    {
        if (isCurrent)
        {
            if (currentState == State.Done)
                return true;

            currentState = State.WaitingForContinuity;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Movement and facing are freed again here, but a follow-up attack press is still accepted
    /// until hitFinished arrives.
    /// </summary>
    public bool hitContinuityEndRecieved(Context ctx, AnimationEvent e)
    {
        if (isCurrent)
        {
            if (currentState == State.Done)
                return true;

            currentState = State.Returning;
            movementBlock = MovementBlock.allAllowed;
            ignoreLookToInput = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// No Done check here, so the end of the animation always lets the exit transition fire.
    /// </summary>
    public bool hitFinishedRecieved(Context ctx, AnimationEvent e)
    {
        if (isCurrent)
        {
            currentState = State.Done;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The hit's impact frame: plays the sound, then picks the impulse and harm area by which list
    /// is playing; a list matching none of the fields starts neither.
    /// </summary>
    public bool hitTimeRecieved(Context ctx, AnimationEvent e)
    {
        if (isCurrent)
        {
            if (currentState == State.Done)
                return true;

            this.attackSoundEvent.PlayOneShot(this.CharacterActor);

            // Both super lists share superHitGroundImpulse and the horizontal area.
            if (currentCombo == superHitGround || currentCombo == superHitAereal)
            {
                movementBlock = MovementBlock.allBlocked;
                startImpulse(superHitGroundImpulse);
                StartCoroutine(harmNow(horizontalHarm));
            }
            else if (currentCombo == groundCombo)
            {
                movementBlock = MovementBlock.allBlocked;
                // A ground hit lunges only when horizontal input exceeds 0.01 and lastHitWasEnemy
                // is clear; the flag is cleared right after, so it suppresses at most one lunge.
                if (!lastHitWasEnemy && Mathf.Abs(CharacterStateController.InputMovementReference.x) > 0.01f)
                {
                    startImpulse(groundImpulse);
                }

                lastHitWasEnemy = false;

                StartCoroutine(harmNow(horizontalHarm));
            }
            else if (currentCombo == aerealCombo)
            {
                if (canStopInTheAir)
                {
                    canStopInTheAir = false;
                }
                StartCoroutine(harmNow(arealHarm));
            }
            else if (currentCombo == runingCombo)
            {
                StartCoroutine(harmNow(horizontalHarm));
            }
            else if (upwardsHarm != null && (currentCombo == groundUpCombo || currentCombo == aerealUpCombo))
            {
                StartCoroutine(harmNow(upwardsHarm));
            }



            return true;
        }
        return false;
    }

    /// <summary>
    /// Turns every assigned area off and bumps its counter so pending harmNow coroutines skip their
    /// own turn-off; an area never used has no counter and no pending coroutine. Slash animators
    /// are forced to their last frame, stopped and emptied so no slash sprite lingers.
    /// </summary>
    void StopAllHarming()
    {
        if (horizontalHarm != null)
        {
            horizontalHarm.setHarming(false);
            if (harmCoroutineIndex.ContainsKey(horizontalHarm))
                harmCoroutineIndex[horizontalHarm]++;
        }
        if (upwardsHarm != null)
        {
            upwardsHarm.setHarming(false);
            if (harmCoroutineIndex.ContainsKey(upwardsHarm))
                harmCoroutineIndex[upwardsHarm]++;
        }

        if (arealHarm != null)
        {

            arealHarm.setHarming(false);
            if (harmCoroutineIndex.ContainsKey(arealHarm))
            {

                harmCoroutineIndex[arealHarm]++;
            }
        }

        for (int i = 0; i < slashes.Count; i++)
        {
            slashes[i].SetNormalizedTime(1);
            slashes[i].Stop();
            slashes[i].gameObject.GetComponent<SpriteRenderer>().sprite = null;
        }
    }

    /// <summary>
    /// Harmed2D is always queued so taking damage can interrupt the attack; the other exits are
    /// queued only once the hit is Done, with Dash2D ahead of NormalMovement2D after a dash cancel.
    /// </summary>
    public override void CheckExitTransition()
    {
        CharacterStateController.EnqueueTransition<Harmed2D>();
        if (currentState == State.Done)
        {
            if (exitDashing)
                CharacterStateController.EnqueueTransition<Dash2D>();

            CharacterStateController.EnqueueTransition<NormalMovement2D>();
        }
    }


    /// <summary>
    /// Entry is always allowed on the ground, and in the air only with canAttackOnAir.
    /// </summary>
    public override bool CheckEnterTransition(CharacterState fromState)
    {
        return canAttackOnAir || CharacterActor.IsGrounded;
    }

    /// <summary>
    /// Replaces any running impulse and restarts its cursor; AdditionalPostUpdateBehaviour then
    /// drives it.
    /// </summary>
    private void startImpulse(Impulse i)
    {
        currentImpulse = i;
        impulseCursor = 0;
    }

    /// <summary>
    /// Every attack starts at the first hit of a list chosen from grounding and charge; choosing a
    /// super list consumes the charge by resetting it. ignoreLookToInput stays set until continuity
    /// ends or the state exits.
    /// </summary>
    protected override void PostEnterBehaviour(float dt, CharacterState fromState)
    {
        currentComboIndex = 0;

        if (!CharacterActor.IsGrounded)
        {
            if (nextHitIsSuperHit)
            {
                currentCombo = superHitAereal;
                movementBlock = MovementBlock.allAllowed;
                resetAcumulatedHits();
            }
            else
            {
                currentCombo = aerealCombo;
                movementBlock = MovementBlock.allAllowed;
            }
        }
        else
        {
            if (nextHitIsSuperHit)
            {
                movementBlock = MovementBlock.allBlocked;
                currentCombo = superHitGround;
                resetAcumulatedHits();
            }
            else
            {
                movementBlock = new MovementBlock(true, false, false, true, -CharacterActor.Forward);
                movementBlock = MovementBlock.allBlocked;
                currentCombo = groundCombo;
            }
        }

        startHit();


        ignoreLookToInput = true;
    }

    /// <summary>
    /// Records whether a super list is playing, restarts the phase at Hitting, plays the hit by its
    /// cached hash and turns the actor toward the current input.
    /// </summary>
    void startHit()
    {
        currentHitIsSuper = currentCombo == superHitAereal || currentCombo == superHitGround;
        currentState = State.Hitting;
        CharacterActor.CharacterStateController.Animator.Play(currentHit.hashName);
        hitStartTime = Time.time;
        CharacterActor.Forward = CharacterStateController.InputMovementReference;
    }

    /// <summary>
    /// Cancels are handled first and return early, so a cancelled frame neither advances the combo
    /// nor applies the impulse.
    /// </summary>
    protected override void AdditionalPostUpdateBehaviour(float dt)
    {
        var jumpPressed = CharacterActions.jump.Started;

        var dashPressed = dashCancellsAttack ? CharacterActions.dash.Started : false;

        var canJump = false;

        if (currentState == State.Hitting && jumpPressed)
        {
            jumpAfterHitting = true;
        }
        // The buffered jump is read here before it is cleared below. Example: jump pressed in
        // Hitting sets the flag, and on the next frame in WaitingForContinuity canJump becomes
        // true.
        if (currentState == State.Returning || currentState == State.Done || currentState == State.WaitingForContinuity)
        {
            if (jumpPressed || jumpAfterHitting)
            {
                canJump = true;
            }
        }

        if (currentState != State.Hitting)
        {
            jumpAfterHitting = false;
        }

        if (canJump || dashPressed)
        {
            CharacterActor.Forward = CharacterStateController.InputMovementReference;
            currentState = State.Done;
            jumpAfterHitting = false;
            // Jump wins when both are pressed; exitDashing records only a dash-only cancel for
            // CheckExitTransition.
            exitDashing = !canJump && dashPressed;

            // Done makes CheckExitTransition queue NormalMovement2D, whose enterJumping flag is
            // set so the jump happens there.
            if (canJump)
                GetComponent<NormalMovement2D>().enterJumping = true;
            return;
        }

        switch (currentState)
        {
            case (State.WaitingForContinuity):
            case (State.Returning):
                // Landing during an aerial combo ends it instead of waiting for another press.
                if (currentCombo == aerealCombo && CharacterActor.IsGrounded)
                {
                    currentState = State.Done;
                }
                else if (CharacterActions.attack.Started)
                {
                    // A full charge turns the next press into the first hit of the super list that
                    // matches the current grounding.
                    if (nextHitIsSuperHit)
                    {
                        currentCombo = CharacterActor.IsGrounded ? superHitGround : superHitAereal;
                        currentComboIndex = 0;
                        startHit();
                        resetAcumulatedHits();
                    }
                    else if (nextHitAvailable)
                    {
                        currentComboIndex = currentComboIndex + 1;
                        startHit();
                    }
                    else if (currentCombo == aerealCombo || currentCombo == groundCombo)
                    {
                        // At the end of a ground or aerial combo the chain wraps to index 1,
                        // skipping the opener; with 3 hits the order runs 0, 1, 2, 1, 2. These two
                        // lists therefore need at least two hits, while other lists simply stop at
                        // their last hit.
                        currentComboIndex = 1;
                        startHit();
                    }
                }
                else
                {
                    // Without a press, the actor keeps turning toward input while the follow-up
                    // window is open.
                    CharacterActor.Forward = CharacterStateController.InputMovementReference;
                }
                break;
            default:
            case (State.Hitting):
            case (State.Done):
                break;
        }

        // The impulse runs only while the hit is not Done, and a non-positive duration skips it
        // before the division below.
        if (currentImpulse != null && currentState != State.Done && currentImpulse.duration > 0)
        {

            // setPlanar writes only the planar part of the velocity; otherwise the whole velocity
            // is replaced.
            var newVel = currentImpulse.maxVelocity * currentImpulse.curve.Evaluate(impulseCursor) * currentImpulse.getDirection(CharacterActor);

            if (currentImpulse.setPlanar)
                CharacterActor.PlanarVelocity = newVel;
            else CharacterActor.Velocity = newVel;


            // The cursor advances by dt/duration, so duration 0.2 and dt 0.02 give ten frames
            // before it reaches 1 and the impulse is dropped.
            float ts = dt / currentImpulse.duration;
            impulseCursor += (ts);
            if (impulseCursor >= 1)
            {
                if (currentImpulse.killPlanarVelocityOnEnd)
                    CharacterActor.PlanarVelocity = Vector2.zero;
                currentImpulse = null;
            }
        }

    }

    /// <summary>
    /// Empties the charge, restarts the removal clock with delayBeforeRemoval and refreshes the
    /// blobs.
    /// </summary>
    void resetAcumulatedHits()
    {
        accumulatedHits = 0;
        lastChangeTime = Time.time;
        removalDelay = delayBeforeRemoval;
        UpdateHitAccumulation();
    }

    /// <summary>
    /// Clears per-attack state so the next entry starts fresh; accumulated charge and any running
    /// harm window are left as they are.
    /// </summary>
    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        currentState = State.Done;
        movementBlock = MovementBlock.allAllowed;
        ignoreLookToInput = false;
        lastHitWasEnemy = false;
        currentImpulse = null;
        exitDashing = false;
    }

    public override void UpdateAnimatorParamaters()
    {

    }
}
