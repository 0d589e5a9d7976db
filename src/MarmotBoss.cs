/*
 * Runs a two-stage boss fight as coroutines. StartGameplay starts GameplayLoop, which roars, rolls
 * the boss between inspector-placed transforms, and then opens a weak window. Hits come in through
 * the HarmDetector's onHarmed event, but they count toward the current Stage only while
 * affectHealth is true, and only EnterWeak sets that flag. When a stage's quota is met, all
 * coroutines are stopped. Then either the stage index advances and Harmed restarts the loop with
 * the next pattern, or the boss dies.
 */
using DG.Tweening;
using DV.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MarmotBoss : MonoBehaviour
{
    public enum State
    {
        Rolling,
        Idle,
        Tired,
        Dead
    }

    #region INSPECTOR
    [Header("Positions")]
    public Transform positionBottomRight;
    public Transform positionBottomLeft;
    public Transform positionTopRight;
    public Transform positionTopLeft;
    public Transform positionBottomCenter;

    [Header("Harms")]
    public Harm2D RollHarm;

    [Header("Events")]
    public UnityEvent onDeath;

    public AnimationCurve deathDisplacementEase;
    public float deathDisplacement = 5f;
    public float deathDisplacementTime = 0.52f;

    [Header("References")]
    public Color DeadColor;
    public CharacterActorRuntimeSet Players;
    public SpriteRenderer sprite;
    public HarmDetector harmDetector;
    public Animator animator;
    public FloatGameEvent HitFreeze;
    public HitVisualFeedback hitVisualFeedback;
    public TimeBubblePack HitTimeBubbles;
    public Sprite2DFlipper spriteFlipper;
    public ParticleSystem groundParticles;
    public ParticleSystem DashSmokeParticles;
    public ParticleSystem FallDeadSmokeParticles;
    public EventSequence shoutShake;

    #endregion

    #region PRIVATE
    /// <summary>
    /// Animator parameter hashes are computed once per instance, so SetTrigger calls don't hash the
    /// names each time.
    /// </summary>
    private int dieParameter = Animator.StringToHash("Die");
    private int enterRollParameter = Animator.StringToHash("Roll");
    private int exitRollParameter = Animator.StringToHash("RollDone");
    private int exitTiredParameter = Animator.StringToHash("TiredDone");
    private int shoutParameter = Animator.StringToHash("Shout");
    private int hitParameter = Animator.StringToHash("Hit");
    private int hitLocalParameter = Animator.StringToHash("HitLocal");

    /// <summary>
    /// onHarmed sets this to Idle when a stage advances and to Dead on the final stage; Harmed
    /// reads Dead to avoid restarting the loop.
    /// </summary>
    private State currentState = State.Idle;
    
    /// <summary>
    /// Decides whether a hit counts toward the current stage. EnterWeak sets it true for timeWeak
    /// seconds after its 0.83 s exit-roll wait, and RollTo, RoarCoroutine, EnterWeak and Die reset
    /// it to false.
    /// </summary>
    private bool affectHealth = false;
    #endregion

    #region PUBLIC GETTERS
    /// <summary>
    /// Hit quota for one phase. hitsToDoneSoFar is NonSerialized, so it is not taken from the
    /// inspector and starts at zero at runtime. Example: hitsToDone 10 with 7 so far gives
    /// hitsToDoneLeft 3 and isDone false.
    /// </summary>
    [System.Serializable]
    public class Stage
    {
        public int hitsToDone = 10;
        [System.NonSerialized] public int hitsToDoneSoFar;

        public bool isDone { get { return hitsToDoneSoFar >= hitsToDone; } }
        public int hitsToDoneLeft { get { return hitsToDone - hitsToDoneSoFar; } }
    }

    public List<Stage> Stages;

    public int currentStageIndex = 0;
    /// <summary>
    /// Indexes Stages directly. onHarmed only increments the index while it is below
    /// Stages.Count-1, so the index stays in range as long as Stages is not empty.
    /// </summary>
    public Stage currentStage
    {
        get { return Stages[currentStageIndex]; }
    }

    public Vector3 playerPosition { get { return Players.getOne().transform.position; } }

    #endregion

    #region UNITY METHODS

    private void Awake()
    {
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable ties hit handling to whether the
        // component is enabled.
        harmDetector.onHarmed += onHarmed;
    }

    private void OnDisable()
    {
        harmDetector.onHarmed -= onHarmed;
    }

    private void Start()
    {
        currentState = State.Idle;
    }

    #endregion

    #region PUBLIC CALLS

    public void StartGameplay()
    {
        StartCoroutine(GameplayLoop());
    }

    public void Roar()
    {
        StartCoroutine(RoarCoroutine());
    }

    #endregion

    #region PRIVATE ROUTINES
    /// <summary>
    /// Picks the attack pattern from currentStageIndex once, when the coroutine starts. Each case
    /// loops forever, so the pattern changes only when onHarmed stops all coroutines and Harmed
    /// starts a new loop. An index of 2 or more falls to default and ends with no attacks.
    /// </summary>
    IEnumerator GameplayLoop()
    {
        float speed = 18f;

        switch (currentStageIndex)
        {
            case 0:
                while (true)
                {
                    yield return RoarCoroutine();

                    // The detector is off while the boss rolls back and forth, and is turned on
                    // again only for the final roll to the center and the weak window after it.
                    harmDetector.active = false;
                    groundParticles.Play();
                    // Only the first roll of a cycle uses fromIdle, which plays the Roll trigger,
                    // waits out the windup and arms RollHarm late. Later rolls arm RollHarm before
                    // moving.
                    yield return RollTo(positionBottomLeft, speed, Ease.InQuad, fromIdle: true);
                    yield return RollTo(positionBottomRight, speed, Ease.InQuad);
                    yield return RollTo(positionBottomLeft, speed, Ease.InQuad);
                    yield return RollTo(positionBottomRight, speed, Ease.InQuad);
                    groundParticles.Stop();
                    harmDetector.active = true;
                    // toTired shortens the final wait by 0.83 s, so the RollDone animation in
                    // EnterWeak overlaps the end of the roll.
                    yield return RollTo(positionBottomCenter, speed, Ease.InOutQuad, toTired: true);

                    yield return EnterWeak(3f);
                }

            // Stage two adds rolls to the top corners with 0.3 s pauses between legs, and one
            // bottom leg at 1.5 × speed, which is 27 units per second.
            case 1:
                while (true)
                {
                    yield return RoarCoroutine();

                    harmDetector.active = false;
                    groundParticles.Play();
                    yield return RollTo(positionBottomLeft, speed, Ease.InQuad, fromIdle: true);
                    groundParticles.Stop();
                    yield return new WaitForSeconds(0.3f);

                    yield return RollTo(positionTopLeft, speed, Ease.InQuad);
                    yield return new WaitForSeconds(0.3f);
                    yield return RollTo(positionBottomCenter, speed, Ease.InQuad);
                    yield return new WaitForSeconds(0.3f);
                    yield return RollTo(positionTopRight, speed, Ease.InQuad);
                    yield return new WaitForSeconds(0.3f);
                    yield return RollTo(positionBottomRight, speed, Ease.InQuad);
                    yield return new WaitForSeconds(0.3f);
                    groundParticles.Play();
                    yield return RollTo(positionBottomLeft, speed * 1.5f, Ease.InQuad);
                    yield return new WaitForSeconds(0.3f);
                    groundParticles.Stop();
                    yield return new WaitForSeconds(0.3f);
                    yield return RollTo(positionTopLeft, speed, Ease.InQuad);
                    yield return new WaitForSeconds(0.3f);
                    yield return RollTo(positionBottomCenter, speed, Ease.InQuad);
                    yield return new WaitForSeconds(0.3f);
                    yield return RollTo(positionTopRight, speed, Ease.InQuad);
                    yield return new WaitForSeconds(0.3f);
                    yield return RollTo(positionBottomRight, speed, Ease.InQuad);
                    yield return new WaitForSeconds(0.3f);
                    harmDetector.active = true;
                    yield return RollTo(positionBottomCenter, speed, Ease.InOutQuad, toTired: true);

                    yield return EnterWeak(3f);
                }
            default:
                yield break;
        }
    }

    /// <summary>
    /// Passes true to SetFacing when the target's x is greater than the boss's; equal x passes
    /// false.
    /// </summary>
    void facePosition(Vector3 pos)
    {
        spriteFlipper.SetFacing(pos.x > transform.position.x);
    }

    const float anticipationBeforeRoll = 0.3f;
    /// <summary>
    /// Starts a speed-based DOTween move, then times the coroutine from a delay computed as
    /// distance over speed rather than from the tween. The delay is what paces the caller's
    /// sequence of rolls.
    /// </summary>
    IEnumerator RollTo(Transform positionT, float speed, Ease easing = Ease.InOutQuad, bool fromIdle = false, bool toTired= false)
    {
        var position = positionT.position;

        affectHealth = false;

        facePosition(position);

        if (fromIdle)
        {
            animator.SetTrigger(enterRollParameter);
            yield return new WaitForSeconds(0.5f);
            DashSmokeParticles.Play();
        } else
        {
            RollHarm.Harming = true;
        }

        // Example: a 18-unit roll at speed 18 gives a delay of 1 s. With fromIdle, 0.3 s of that
        // is spent in the anticipation wait below, leaving 0.7 s. The earlier 0.5 s windup happens
        // before the tween starts, so it is not part of the delay.
        var delay = Vector3.Distance(transform.position, position) / speed;
        // SetSpeedBased makes the second argument units per second rather than a duration.
        transform.DOMove(position, speed, false).SetSpeedBased(true).SetEase(easing).WaitForCompletion();
        if (fromIdle)
        {
            delay -= anticipationBeforeRoll;
            yield return new WaitForSeconds(anticipationBeforeRoll);
            // On a first roll, RollHarm starts harming only 0.3 s after the move begins.
            RollHarm.Harming = true;
        }


        if (toTired)
        {
            // Example: a delay of 1.2 s leaves a wait of 0.37 s, and EnterWeak's 0.83 s covers the
            // rest of the travel.
            yield return new WaitForSeconds(delay - 0.83f);
        }
        else
        {
            yield return new WaitForSeconds(delay);
            // When the target transform carries a SimpleEvent, it fires on arrival. This happens
            // only on rolls that are not toTired.
            var namedEvent = positionT.GetComponent<SimpleEvent>();
            if (namedEvent != null)
            {
                namedEvent.TriggerEvent();
            }
        }
    }

    /// <summary>
    /// Turns shoutShake on 0.65 s after the Shout trigger and off 1 s later, for 1.65 s in all.
    /// Roar runs this same coroutine outside the loop.
    /// </summary>
    IEnumerator RoarCoroutine()
    {
        affectHealth = false;
        animator.SetTrigger(shoutParameter);
        yield return new WaitForSeconds(0.65f);
        shoutShake.enabled = true;

        yield return new WaitForSeconds(1f);
        shoutShake.enabled = false;
    }

    /// <summary>
    /// Disarms the roll and plays RollDone. After 0.83 s, hits count for timeWeak seconds; then
    /// TiredDone plays, and 0.5 s later control returns to the loop. With timeWeak 3 the whole
    /// phase lasts 4.33 s.
    /// </summary>
    IEnumerator EnterWeak(float timeWeak)
    {
        affectHealth = false;
        RollHarm.Harming = false;
        animator.SetTrigger(exitRollParameter);
        yield return new WaitForSeconds(0.83f);
        affectHealth = true;
        yield return new WaitForSeconds(timeWeak);
        affectHealth = false;
        animator.SetTrigger(exitTiredParameter);
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// SetRelative pushes the boss along the hit direction from its current position. For example,
    /// direction (1,0,0) with deathDisplacement 5 moves it 5 units right over 0.52 s. onDeath is
    /// invoked 4 s later.
    /// </summary>
    IEnumerator Die(Harm2D harm)
    {
        facePosition(harm.Origin.position);

        harmDetector.active = false;

        affectHealth = false;
        animator.SetTrigger(dieParameter);

        transform.DOMove(harm.Direction * deathDisplacement, deathDisplacementTime, false)
            .SetEase(deathDisplacementEase).SetRelative();

        FallDeadSmokeParticles.Play();

        yield return new WaitForSeconds(4f);

        onDeath.Invoke();

        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Plays the hit reaction after a stage is cleared, then restarts GameplayLoop 1.2 s later. By
    /// then the stage index has advanced, so the loop takes the next stage's pattern. It returns at
    /// once if the boss is dead.
    /// </summary>
    IEnumerator Harmed()
    {
        if (currentState == State.Dead)
            yield break;

        affectHealth = false;

        animator.SetTrigger(hitParameter);
        yield return new WaitForSeconds(1.2f);

        StartCoroutine(GameplayLoop());
    }

    #endregion

    #region COLLISION DETECTION
    /// <summary>
    /// Hit freeze, time bubbles and visual feedback run for every reported hit; only the stage
    /// count is gated by affectHealth.
    /// </summary>
    void onHarmed(Harm2D harm, HarmDetector detector)
    {
        HitFreeze.Raise(this);

        if (HitTimeBubbles != null && harm.TimeDestination != null)
        {
            HitTimeBubbles.Trigger(harm.TimeDestination, transform, this, Vector3.zero);
        }

        hitVisualFeedback.RunFeedback();

        if (affectHealth)
        {
            currentStage.hitsToDoneSoFar += 1;

            if (currentStage.isDone)
            {
                affectHealth = false;
                // Ends GameplayLoop and any nested RollTo or EnterWeak, so the old pattern cannot
                // keep running beside the transition. DOMove tweens are not coroutines and are not
                // stopped by this.
                StopAllCoroutines();

                // Example: with two stages, clearing stage 0 moves to stage 1, and clearing stage
                // 1 (index equal to Count-1) kills the boss.
                if(currentStageIndex < Stages.Count-1)
                {
                    currentState = State.Idle;
                    currentStageIndex += 1;
                    StartCoroutine(Harmed());
                } else
                {
                    currentState = State.Dead;
                    StartCoroutine(Die(harm));
                }
            } else
            {
                animator.SetTrigger(hitLocalParameter);
            }
        }        
    }

    #endregion
}
