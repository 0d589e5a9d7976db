/*
 * Runs a flying enemy as a state machine. Update picks a target velocity for the current state,
 * and FixedUpdate applies it either to the transform or through the Rigidbody2D. When the player
 * enters a detection circle, the enemy winds up and grows a harming ball, then goes back to
 * chasing after a cooldown. A hit triggers a knockback, then a dash along the sprite's facing. A
 * ringing bell in reach either pushes the enemy away or kills it. HarmDetector callbacks and
 * animation events change state from outside Update, so each state must re-check what the others
 * left behind.
 */
using DV.Events;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BrokenSaviorFly : MonoBehaviour
{
    public float health = 3;
    /// <summary>
    /// Holds the harmIndex of the last harm that counted. onHarmed ignores any harm with the same
    /// index, so one hit lowers health only once.
    /// </summary>
    private int lastHarmIndex = -855;

    /// <summary>
    /// When true, chasing ignores RightLimit and LeftLimit. These limits only zero the chase
    /// velocity and are separate from the SpecterLimits clamp in FixedUpdate.
    /// </summary>
    public bool SkipLimits;
    public Transform RightLimit;
    public Transform LeftLimit;

    [Header("Movement")]
    public float speed = 2;
    public float acceleration = 10;
    public float deceleration = 10;

    /// <summary>
    /// A head attack starts when the player's Center point lies inside this circle.
    /// </summary>
    public CircleCollider2D DetectionBox;

    public UnityEvent OnDead;

    public bool StartIdle;

    /// <summary>
    /// When set, the chase direction is straight up, a head attack never ends by timeout, and the
    /// ball stops growing at the halfway point of its curve.
    /// </summary>
    public bool SpecialSaviorEvent;

    [Header("Bell Parameters")]
    public float RejectionSpeed = 10;

    [Header("Impulses")]
    public Impulse harmedImpulse;
    public Impulse dashImpulse;

    [Header("Harm Ball")]
    public float HeadAttackMaxSize = 6;
    /// <summary>
    /// Seconds the ball takes to grow from zero to full size, counted after a 0.5 s wind-up.
    /// </summary>
    public float HeadAttackTime = 6;
    public AnimationCurve ballSizeCurve;
    [Space]
    public ParticleSystem ballParticles;
    public List<ParticleSystem> ballParticlesGroup;
    /// <summary>
    /// Starts true so that the setBallTo(false) call in Start is not skipped, and it really hides
    /// the ball and zeroes its size.
    /// </summary>
    private bool ballEnabled = true;
    public SpriteRenderer ballBase;
    public CircleCollider2D ballCollider;

    [Header("References")]
    public Transform bellHarmOrigin;
    public Sprite2DFlipper spriteFlipper;
    public GameObjectGameEvent EnemyDeadEvent;
    public TimeBubblePack DieTimeBubbles;

    public Rigidbody2D body;
    public SpriteRenderer sprite;
    public Harm2D harm;
    public HarmDetector harmDetector;
    public ShakeTransform shaker;

    public Animator animator;

    public AnimationGameEvent DoneAttacking;
    public FloatGameEvent HitFreeze;
    public HitVisualFeedback hitVisualFeedback;
    public AnimationGameEvent AtackMoment;

    public CharacterActorRuntimeSet Players;

    /// <summary>
    /// Animator parameter names are hashed once here so that per-frame calls avoid string lookups.
    /// </summary>
    private int planarSpeedParameter = Animator.StringToHash("PlanarSpeed");
    private int horizontalAxisParameter = Animator.StringToHash("HorizontalAxis");
    private int attackParameter = Animator.StringToHash("Attack");
    private int stopAttackParameter = Animator.StringToHash("StopAttack");
    private int dashAttackParameter = Animator.StringToHash("DashAttack");
    private int dieParameter = Animator.StringToHash("Die");
    private int hitRecievedParameter = Animator.StringToHash("HitRecieved");
    private int bellHarmedParameter = Animator.StringToHash("BellHarmed");
    private int stopBellHarmedParameter = Animator.StringToHash("StopBellHarmed");

    /// <summary>
    /// The knockback direction, away from the harm's origin and flattened to the horizontal. When a
    /// knockback ends, it is overwritten with the sprite's facing and reused as the dash direction.
    /// </summary>
    private Vector3 impulseDirection;
    /// <summary>
    /// Normalized progress, from 0 to 1, through the current impulse. Each frame it advances by
    /// deltaTime divided by the impulse's Duration.
    /// </summary>
    private float impulseCursor;
    /// <summary>
    /// Time spent in the current head attack. It starts at -0.5, so the first half second is a
    /// wind-up with no ball.
    /// </summary>
    private float timeHeadAttacking;
    /// <summary>
    /// Reference time for the chase cooldown: the enemy won't attack or move towards the player
    /// until 1 s after it.
    /// </summary>
    private float timeLastHeadAttack;
    /// <summary>
    /// Found on the parent object. It clamps x in FixedUpdate only during knockback, dash and
    /// death. If it is null, there is no clamp.
    /// </summary>
    private SpecterLimits harmLimits;

    public enum DetectionZone
    {
        Near, None
    }

    public enum State
    {
        Idle, Chaisng, RecievingHit, AttackingHead, AttackingDash, BellHarmed, Dead
    }

    /// <summary>
    /// Selects the branch in Update. It is also written by onHarmed, Die, StartChase and the
    /// DoneAttacking animation event.
    /// </summary>
    private State currentState;

    /// <summary>
    /// Written by Update and applied as a displacement in FixedUpdate, so the two stay in step
    /// through this field.
    /// </summary>
    private Vector3 currentVelocity;
    /// <summary>
    /// The last normalized direction towards the player. It feeds the HorizontalAxis animator
    /// parameter.
    /// </summary>
    private Vector3 currentMovementDirection;

    protected void Awake()
    {
        currentState = State.Idle;
        currentMovementDirection = Vector3.zero;
        // The animation events are the only way the dash gets its short harm window and one of the
        // ways it ends.
        DoneAttacking.AddListener(gameObject, onDoneAttacking);
        AtackMoment.AddListener(gameObject, onAttackMoment);

        if (transform.parent != null)
        {
            // harmLimits stays null if the parent has no SpecterLimits.
            transform.parent.gameObject.TryGetComponent<SpecterLimits>(out harmLimits);
        }
    }

    private void OnEnable()
    {
        // The subscription matches the one in OnDisable, so a disabled enemy stops taking hits.
        harmDetector.onHarmed += onHarmed;
    }

    private void OnDisable()
    {
        harmDetector.onHarmed -= onHarmed;
    }

    private void OnValidate()
    {
        if (ballBase != null)
            ballBase.transform.localScale = Vector3.one * HeadAttackMaxSize;
    }

    private void onHarmed(Harm2D harm, HarmDetector detector)
    {

        if (harm.harmIndex == lastHarmIndex)
        { return; }

        Debug.Log("Enemy Harmed");

        health = health - harm.Damage;

        lastHarmIndex = harm.harmIndex;
        spriteFlipper.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.Manual;
        spriteFlipper.faceObjective = Players.getOne().transform;
        // Health is clamped after subtracting. For example, health 1 and Damage 3 gives -2, which
        // becomes 0, and the enemy dies.
        health = Mathf.Max(health, 0);

        // If the origin is straight above or below, the flattened vector is zero and normalizing
        // keeps it zero, so there is no knockback.
        impulseDirection = getImpulseDirection(harm);
        HitFreeze.Raise(this);

        hitVisualFeedback.RunFeedback();

        if (health <= 0)
        {
            Die();
            // The time bubbles fire only when both the pack and the harm's TimeDestination are
            // set.
            if (DieTimeBubbles != null && harm.TimeDestination != null)
            {
                DieTimeBubbles.Trigger(harm.TimeDestination, transform, this, Vector3.zero);
                return;
            }
        }
        else
        {
            animator.SetTrigger(hitRecievedParameter);

            // The knockback curve restarts from 0, and the detector stays off until the
            // RecievingHit branch turns it back on after 10% of the knockback.
            impulseCursor = 0;
            currentState = State.RecievingHit;

            harmDetector.active = false;

        }
    }

    /// <summary>
    /// Can be reached from a hit or from a killing bell. Setting the state to Dead stops every
    /// other Update branch, including bell checks.
    /// </summary>
    public void Die()
    {

        // Resetting the cursor makes the Dead branch replay the harmed knockback curve from its
        // start before stopping.
        impulseCursor = 0;

        currentState = State.Dead;
        OnDead.Invoke();


        if (EnemyDeadEvent != null)
        {
            EnemyDeadEvent.Raise(this, gameObject);
        }

        animator.SetTrigger(dieParameter);
        harmDetector.active = false;
        harm.setHarming(false);
        shaker.enabled = false;
    }

    /// <summary>
    /// Moves away from the harm origin along x only. For example, an origin at x=3 with the enemy
    /// at x=5 gives (1,0).
    /// </summary>
    private Vector2 getImpulseDirection(Harm2D harm)
    {
        Vector3 direction = -(harm.Origin.position - transform.position).normalized;
        direction.y = 0;

        return direction.normalized;
    }

    void Start()
    {
        setBallTo(false);
        spriteFlipper.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.FaceObjective;
        spriteFlipper.faceObjective = Players.getOne().transform;

        // Without StartIdle the enemy chases at once. Otherwise it stays Idle and only reacts to
        // bells until StartChase is called.
        if (!StartIdle)
            StartChase();
    }

    /// <summary>
    /// Harm is applied only while dashing, for 0.08 s around the animation's hit frame.
    /// </summary>
    private bool onAttackMoment(Context ctx, AnimationEvent e)
    {
        if (currentState == State.AttackingDash)
        {
            harm.HarmFor(0.08f);
        }

        return false;
    }

    /// <summary>
    /// Ends a dash early when its animation finishes. The dash can also end when its impulse cursor
    /// reaches 1.
    /// </summary>
    private bool onDoneAttacking(Context ctx, AnimationEvent e)
    {
        if (currentState == State.AttackingDash)
        {
            currentState = State.Chaisng;
        }

        return true;
    }

    /// <summary>
    /// This vector is not normalized, so its length is the distance to the player's Center.
    /// </summary>
    private Vector2 PlayerDirection
    {
        get
        {
            if (SpecialSaviorEvent)
                return Vector2.up;

            Vector2 myPosition = transform.position;
            return (Vector2)Players.getOne().Center - myPosition;
        }
    }

    private DetectionZone PlayerDetection
    {
        get
        {
            if (DetectionBox.OverlapPoint(Players.getOne().Center))
            {
                return DetectionZone.Near;
            }

            return DetectionZone.None;
        }
    }

    public void StartChase()
    {
        currentState = State.Chaisng;
    }

    /// <summary>
    /// weight scales the target speed: 1 chases at full speed, 0.5 drifts during a head attack, and
    /// 0 brakes to a stop. For example, with speed 2, weight 0.5, acceleration 10 and 0.02 s
    /// frames, the velocity rises by 0.2 per frame and reaches 1 after 5 frames.
    /// </summary>
    private void updateVelocityTowardsPlayer(float weight)
    {
        currentMovementDirection = PlayerDirection.normalized;
        Vector3 objectiveVelocity = currentMovementDirection * speed * weight;

        // A limit zeroes x only when the enemy is moving outward past it, so the enemy can always
        // move back inside.
        if (!SkipLimits)
        {
            if (objectiveVelocity.x > 0 && RightLimit != null && transform.position.x >= RightLimit.position.x)
                objectiveVelocity.x = 0;
            else if (objectiveVelocity.x < 0 && LeftLimit != null && transform.position.x <= LeftLimit.position.x)
                objectiveVelocity.x = 0;
        }

        // Acceleration applies when the target is at least as fast as the current velocity.
        // Otherwise deceleration sets the step size.
        bool isAccelerating = objectiveVelocity.magnitude >= currentVelocity.magnitude;
        currentVelocity = Vector3.MoveTowards(currentVelocity, objectiveVelocity, (isAccelerating ? acceleration : deceleration) * Time.deltaTime);
    }

    /// <summary>
    /// Returns the first bell in the shared ringingBells list whose EffectReach covers
    /// bellHarmOrigin, or null if none does.
    /// </summary>
    private EnemyBell anyBellsRinging()
    {
        for (int i = 0; i < EnemyBell.ringingBells.Count; i++)
        {
            EnemyBell bell = EnemyBell.ringingBells[i];

            if (Vector3.Distance(bell.transform.position, bellHarmOrigin.position) < bell.EffectReach)
            {
                return bell;
            }
        }

        return null;
    }

    private EnemyBell affectedBell;
    /// <summary>
    /// Returns true whenever a bell is in reach, even if that bell killed the enemy. Callers use
    /// this to abandon the rest of their branch for the frame.
    /// </summary>
    private bool moveToBellReaction()
    {
        affectedBell = anyBellsRinging();

        if (affectedBell != null)
        {
            if (!affectedBell.KillBell)
            {
                currentState = State.BellHarmed;
                animator.SetTrigger(bellHarmedParameter);

                spriteFlipper.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.FaceObjective;
                spriteFlipper.faceObjective = affectedBell.transform;
            }
            else
            {
                Die();
            }

            return true;
        }

        return false;

    }

    void Update()
    {
        switch (currentState)
        {
            default:
                break;

            case State.Idle:
                moveToBellReaction();

                break;

            case State.Chaisng:
                if (!moveToBellReaction())
                {
                    //Dont chase or attack if cooldown not done
                    if (Time.time - timeLastHeadAttack < 1)
                    {
                        // Braking with weight 0 keeps the enemy sliding to a stop instead of
                        // freezing during the 1 s cooldown.
                        updateVelocityTowardsPlayer(0);
                        return;
                    }

                    if (PlayerDetection == DetectionZone.Near)
                    {
                        currentState = State.AttackingHead;

                        animator.SetTrigger(attackParameter);

                        timeHeadAttacking = -0.5f;

                        // The ball is switched on at size zero. The AttackingHead branch hides it
                        // again during the wind-up.
                        setBallTo(true);
                    }
                    else
                    {
                        updateVelocityTowardsPlayer(1);
                        spriteFlipper.faceObjective = Players.getOne().transform;
                    }
                }
                break;

            case State.BellHarmed:
                // The reaction lasts while the same bell keeps ringing. On exit,
                // timeLastHeadAttack is set so the enemy waits 1 s before it chases or attacks
                // again.
                if (!EnemyBell.ringingBells.Contains(affectedBell))
                {
                    animator.SetTrigger(stopBellHarmedParameter);
                    currentState = State.Chaisng;
                    spriteFlipper.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.FaceObjective;
                    spriteFlipper.faceObjective = Players.getOne().transform;
                    timeLastHeadAttack = Time.time;
                    affectedBell = null;
                }
                else
                {
                    // The enemy is pushed straight away from the bell until it is
                    // EffectRepelDistance from bellHarmOrigin, then held still.
                    bool haveNotReachedObjective = Vector3.Distance(affectedBell.transform.position, bellHarmOrigin.position) < affectedBell.EffectRepelDistance;

                    if (haveNotReachedObjective)
                    {
                        Vector3 direction = (transform.position - affectedBell.transform.position).normalized;
                        currentVelocity = direction * RejectionSpeed;
                    }
                    else
                    {
                        currentVelocity = Vector3.zero;
                    }

                }

                break;

            case State.AttackingHead:
                {
                    if (moveToBellReaction())
                    {
                        setBallTo(false);
                        // A killing bell leaves the detector off, while a repelling bell makes the
                        // enemy hittable again.
                        harmDetector.active = currentState != State.Dead;
                        return;
                    }

                    timeHeadAttacking += Time.deltaTime;
                    updateVelocityTowardsPlayer(0.5f);

                    // During the 0.5 s wind-up the ball stays hidden and the enemy can be hit.
                    if (timeHeadAttacking < 0)
                    {
                        setBallTo(false);
                        harmDetector.active = true;
                        return;
                    }

                    // With SpecialSaviorEvent the attack never times out here. It ends only
                    // through a bell or a hit.
                    if (timeHeadAttacking >= HeadAttackTime && !SpecialSaviorEvent)
                    {
                        setBallTo(false);
                        animator.SetTrigger(stopAttackParameter);
                        currentState = State.Chaisng;

                        timeLastHeadAttack = Time.time;

                        harmDetector.active = true;
                    }
                    else
                    {
                        setBallTo(true);

                        // For example, with HeadAttackTime 6 and 3 s elapsed, the ratio is 0.5,
                        // giving a diameter of ballSizeCurve(0.5) × 6.
                        var ballSizeRatio = Mathf.Clamp01(timeHeadAttacking / HeadAttackTime);
                        if (SpecialSaviorEvent && ballSizeRatio > 0.5f)
                        {
                            ballSizeRatio = 0.5f;
                        }

                        setBallSizeTo(ballSizeCurve.Evaluate(ballSizeRatio) * HeadAttackMaxSize);
                        // The enemy can't be harmed while the ball is out.
                        harmDetector.active = false;
                    }
                    break;
                }

            case State.AttackingDash:
                Vector3 dashVelocity = dashImpulse.MaxVelocity * dashImpulse.Curve.Evaluate(impulseCursor) * impulseDirection;
                currentVelocity = dashVelocity;

                // Leaving the screen ends the dash on this frame by forcing the cursor to 1.
                if (!sprite.isVisible)
                {
                    currentVelocity = Vector3.zero;
                    impulseCursor = 1;
                }

                float dashCursorDelta = Time.deltaTime / dashImpulse.Duration;
                impulseCursor += dashCursorDelta;

                // Contact harm stays on for the whole dash, alongside the short HarmFor window
                // from the animation event.
                harm.setHarming(true);

                if (impulseCursor >= 1)
                {
                    harm.setHarming(false);
                    currentState = State.Chaisng;
                    harmDetector.active = true;
                    spriteFlipper.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.FaceObjective;
                    spriteFlipper.faceObjective = Players.getOne().transform;
                    // Back-dating by 0.5 s shortens the post-dash cooldown to 0.5 s instead of 1
                    // s.
                    timeLastHeadAttack = Time.time - 0.5f;
                }

                break;

            case State.RecievingHit:
                setBallTo(false);

                // For the first 10% of the knockback the enemy ignores further hits. With Duration
                // 0.5, that is 0.05 s.
                harmDetector.active = impulseCursor > 0.1f;

                Vector3 velocity = harmedImpulse.MaxVelocity * harmedImpulse.Curve.Evaluate(impulseCursor) * impulseDirection;
                currentVelocity = velocity;

                if (!sprite.isVisible)
                {
                    currentVelocity = Vector3.zero;
                    impulseCursor = 1;
                }

                float cursorDelta = Time.deltaTime / harmedImpulse.Duration;
                impulseCursor += cursorDelta;

                if (impulseCursor >= 1)
                {
                    spriteFlipper.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.Manual;
                    // A knockback always flows straight into a dash along the direction the sprite
                    // faces at that moment.
                    impulseDirection = spriteFlipper.Facing;

                    currentState = State.AttackingDash;
                    harmDetector.active = false;

                    animator.SetTrigger(dashAttackParameter);
                    impulseCursor = 0;
                }

                break;


            case State.Dead:
                // This replays the harmed curve from the cursor that Die reset to 0, then holds
                // still once the cursor reaches 1. Unlike the knockback, it does not cut short
                // when off screen.
                velocity = harmedImpulse.MaxVelocity * harmedImpulse.Curve.Evaluate(impulseCursor) * impulseDirection;
                currentVelocity = velocity;

                cursorDelta = Time.deltaTime / harmedImpulse.Duration;
                impulseCursor += cursorDelta;

                setBallTo(false);

                if (impulseCursor >= 1)
                {
                    currentVelocity = Vector2.zero;
                }

                break;

        }

    }

    /// <summary>
    /// size is a diameter, so both radii are halved. Emission scales at 1.2 particles per second
    /// per unit: size 6 gives radius 3 and 7.2 per second.
    /// </summary>
    private void setBallSizeTo(float size)
    {
        ballCollider.radius = size / 2;
        ballBase.transform.localScale = Vector2.one  * size;

        for (int i = 0; i < ballParticlesGroup.Count; i++)
        {
            ParticleSystem.EmissionModule emisson = ballParticlesGroup[i].emission;
            emisson.rateOverTime = new ParticleSystem.MinMaxCurve(1.2f * size);

            ParticleSystem.ShapeModule shape = ballParticlesGroup[i].shape;
            shape.radius = size / 2;
        }
    }

    /// <summary>
    /// Repeated calls with the same value do nothing. Each real toggle resets the size to 0, so
    /// every attack grows its ball from nothing.
    /// </summary>
    private void setBallTo(bool enabled)
    {
        if (ballEnabled == enabled) { return; }
        ballEnabled = enabled;

        setBallSizeTo(0);

        ballCollider.enabled = enabled;
        ballBase.enabled = enabled;

        for (int i = 0; i < ballParticlesGroup.Count; i++)
        {
            if (enabled)
                ballParticlesGroup[i].Play();
            else
                ballParticlesGroup[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the velocity set in Update
    /// becomes a per-step displacement.
    /// </summary>
    private void FixedUpdate()
    {

        Vector3 velocity;
        if (body == null)
        {
            velocity = transform.position + currentVelocity * Time.deltaTime;

            // The SpecterLimits clamp applies only to impulse-driven motion (knockback, dash,
            // death). Chasing relies on the Right and Left limits in updateVelocityTowardsPlayer.
            if (currentState == State.RecievingHit || currentState == State.AttackingDash || currentState == State.Dead)
            {
                if (harmLimits != null)
                {
                    velocity.x = Mathf.Clamp(velocity.x, harmLimits.leftLimit.position.x, harmLimits.rightLimit.position.x);
                }
            }

            transform.position = velocity;
        }
        else
        {
            velocity = body.position + (Vector2)(currentVelocity * Time.deltaTime);

            if (currentState == State.RecievingHit || currentState == State.AttackingDash || currentState == State.Dead)
            {
                if (harmLimits != null)
                {
                    velocity.x = Mathf.Clamp(velocity.x, harmLimits.leftLimit.position.x, harmLimits.rightLimit.position.x);
                }
            }

            body.MovePosition(velocity);
        }

        
        UpdateAnimatorParamaters();
    }

    /// <summary>
    /// The speed comes from the current velocity magnitude, and the horizontal axis from the last
    /// direction towards the player.
    /// </summary>
    public virtual void UpdateAnimatorParamaters()
    {
        animator.SetFloat(planarSpeedParameter, currentVelocity.magnitude);
        animator.SetFloat(horizontalAxisParameter, currentMovementDirection.x);
    }

    /// <summary>
    /// Describes a timed push. The Curve is sampled over a cursor from 0 to 1, which covers
    /// Duration seconds, and its value scales MaxVelocity along impulseDirection.
    /// </summary>
    [System.Serializable]
    public struct Impulse
    {
        public float Duration;
        public float MaxVelocity;
        public AnimationCurve Curve;
    }

}
