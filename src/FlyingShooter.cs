/*
 * Drives a flying enemy that moves sideways toward the player, attacks when the player is inside
 * its detection box, is knocked back by hits and fades out on death. Update runs the state machine
 * and sets currentVelocity. FixedUpdate moves the body or transform by that velocity and feeds the
 * animator. Animation events delivered through game events fire the projectile and end each
 * attack. Harm arrives through harmDetector while this component is enabled, and a hit disables
 * the detector until its knockback curve finishes.
 */
using UnityEngine;
using UnityEngine.Events;

using DV.Events;

using DG.Tweening;

public class FlyingShooter : MonoBehaviour
{
    public bool SkipLimits = false;
    public Transform RightLimit;
    public Transform LeftLimit;
    public Collider2D DetectionBox;

    public enum DetectionZone
    {
        Down = 0,
        None = 1,
    }

    public float health = 3.0f;

    [HeaderAttribute("References")]
    public GameObjectGameEvent EnemyDeadEvent;
    public TimeBubblePack DieTimeBubbles;
    public UnityEvent OnDead;

    public Rigidbody2D body;
    public SpriteRenderer sprite;

    public HarmDetector harmDetector;

    public ShakeTransform shaker;

    public Animator animator;
    public AnimationGameEvent DoneAttacking;
    public FloatGameEvent HitFreeze;
    public HitVisualFeedback hitVisualFeedback;
    public AnimationGameEvent AttackMoment;

    [Header("Movement")]
    public float speed = 2f;
    public float acceleration = 10f;
    public float deceleration = 10f;
    public float timeBetweenAttacks = 0.5f;

    [Header("Hit Impulse")]
    public AnimationCurve impulseCurve;
    public float impulseDuration = 1f;
    public float impulseMaxVelocity = 10f;
    private Vector3 impulseDirection;
    /// <summary>
    /// impulseCursor runs from 0 to 1 over impulseDuration and samples impulseCurve for the
    /// knockback speed.
    /// </summary>
    private float impulseCursor;

    /// <summary>
    /// Time the last attack finished. It starts at zero, so no attack can begin until
    /// timeBetweenAttacks has passed since the game started.
    /// </summary>
    private float lastAttackTime;

    public enum State
    {
        Idle,
        Chaisng,
        RecievingHit,
        Attacking,
        Dead,
    }
    private State currentState;

    private Vector3 currentVelocity;
    private Vector3 currentMovementDirection;

    public CharacterActorRuntimeSet Players;

    public ProjectileShooter shooter;

    #region Animation Parameter Hashes
    private int planarSpeedParameter = Animator.StringToHash("PlanarSpeed");
    private int horizontalAxisParameter = Animator.StringToHash("HorizontalAxis");


    private int attackParameter = Animator.StringToHash("Attack");
    private int dieParameter = Animator.StringToHash("Die");
    private int hitRecievedParameter = Animator.StringToHash("HitRecieved");

    #endregion


    protected void Awake()
    {
        currentState = State.Idle;
        currentMovementDirection = Vector3.zero;

        DoneAttacking.AddListener(gameObject, onDoneAttacking);
        AttackMoment.AddListener(gameObject, onAttackMoment);

    }
    private void OnEnable()
    {
        harmDetector.onHarmed += onHarmed;
    }
    private void OnDisable()
    {
        harmDetector.onHarmed -= onHarmed;
    }

    /// <summary>
    /// Health is clamped at zero. A lethal hit goes to Die; any other hit restarts the knockback
    /// and blocks further harm until it ends.
    /// </summary>
    private void onHarmed(Harm2D harm, HarmDetector detector)
    {
        health -= harm.Damage;
        health = Mathf.Max(health, 0);

        impulseDirection = getImpulseDirection(harm);
        HitFreeze.Raise(this, default(EventScope), -1f, null);

        hitVisualFeedback.RunFeedback();

        if (health <= 0)
        {
            Die();
            if (DieTimeBubbles != null && harm.TimeDestination != null)
            {
                DieTimeBubbles.Trigger(harm.TimeDestination, transform, this, Vector3.zero);
            }

        }
        else
        {
            animator.SetTrigger(hitRecievedParameter);
            impulseCursor = 0;
            harmDetector.active = false;
            currentState = State.RecievingHit;
        }
    }

    /// <summary>
    /// The Dead state still plays out the knockback in Update and then holds still. The sprite
    /// fades over 0.5 seconds after a 1 second delay.
    /// </summary>
    public void Die()
    {
        impulseCursor = 0;

        currentState = State.Dead;
        OnDead.Invoke();

        if (EnemyDeadEvent != null)
        {
            EnemyDeadEvent.Raise(this, default(EventScope), gameObject, null);
        }
        animator.SetTrigger(dieParameter);
        harmDetector.active = false;

        shaker.enabled = false;
        sprite.DOFade(0, 0.5f).SetDelay(1);
    }

    /// <summary>
    /// Points from the harm origin toward this enemy, flattened to the horizontal. For example, an
    /// origin at (2,1) with the enemy at (0,0) gives (-1,0). An origin straight above or below
    /// gives a zero vector, so there is no knockback.
    /// </summary>
    private Vector2 getImpulseDirection(Harm2D harm)
    {
        Vector3 diff = -(harm.Origin.position - transform.position).normalized;
        diff.y = 0;
        return diff.normalized;

    }

    /// <summary>
    /// Only the horizontal offset to half a unit above the player's Top remains, since y is zeroed,
    /// so the enemy never chases vertically.
    /// </summary>
    private Vector2 PlayerDirection
    {
        get
        {
            Vector2 cpos = transform.position;
            Vector2 target = (Vector2)Players.getOne().Top + Vector2.up * 0.5f;

            Vector2 dir = target - cpos;
            dir.y = 0;

            return dir;

        }
    }

    private DetectionZone PlayerDetection
    {
        get
        {
            if (DetectionBox.OverlapPoint(Players.getOne().Center))
            {
                return DetectionZone.Down;
            }
            return DetectionZone.None;

        }
    }

    private void Start()
    {
        StartChase();
    }


    #region events
    private bool onAttackMoment(Context ctx, AnimationEvent e)
    {
        if (currentState == State.Attacking)
        {
            shooter.Shoot();
        }
        return false;
    }
    private bool onDoneAttacking(Context ctx, AnimationEvent e)
    {
        if (currentState == State.Attacking)
        {
            currentState = State.Chaisng;
            lastAttackTime = Time.time;
        }
        return true;
    }
    #endregion

    private bool AttackFinished()
    {
        return !(currentState == State.Attacking);
    }
    private bool PlayerDetected()
    {
        return !(PlayerDetection == DetectionZone.None);
    }

    public void StartChase()
    {
        currentState = State.Chaisng;

    }

    /// <summary>
    /// A weight of 0 steers toward a standstill and a weight of 1 toward full speed. At a limit,
    /// moving outward zeroes both the target and the current x velocity, so the stop is immediate
    /// rather than decelerated.
    /// </summary>
    private void updateVelocityTowardsPlayer(float weight)
    {
        currentMovementDirection = PlayerDirection.normalized;

        Vector3 direction = currentMovementDirection * speed * weight;

        if (!SkipLimits)
        {
            if (direction.x > 0 && RightLimit != null && transform.position.x >= RightLimit.position.x)
            {
                direction.x = 0;
                currentVelocity.x = 0;
            }
            else if (direction.x < 0 && LeftLimit != null && transform.position.x <= LeftLimit.position.x)
            {
                direction.x = 0;
                currentVelocity.x = 0;
            }

        }

        // Acceleration is used when the target speed is at least the current speed, otherwise
        // deceleration. For example, going from 0 toward 2 with acceleration 10 and a 0.02 second
        // frame raises the velocity by 0.2.
        var isSpeedingUp = direction.magnitude >= currentVelocity.magnitude;

        currentVelocity = Vector3.MoveTowards(currentVelocity, direction, (isSpeedingUp ? acceleration : deceleration) * Time.deltaTime);
    }

    private void Update()
    {
        switch (currentState)
        {
            case State.Chaisng:

                // During the cooldown the enemy slows to a stop. After it, the enemy attacks if
                // the player is in the box and otherwise chases at full speed.
                if (Time.time - lastAttackTime < timeBetweenAttacks)
                {
                    updateVelocityTowardsPlayer(0);
                }
                else
                {
                    if (PlayerDetection != DetectionZone.None)
                    {
                        currentState = State.Attacking;
                        animator.SetTrigger("Attack");
                    }
                    else
                    {
                        updateVelocityTowardsPlayer(1);

                    }
                }

                break;
            case State.Attacking:
                updateVelocityTowardsPlayer(0);
                break;
            // Both states share the knockback: velocity follows the curve along impulseDirection.
            // With impulseDuration 1 at 60 frames per second, the cursor reaches 1 after about 60
            // frames.
            case State.RecievingHit:    
            case State.Dead:

                Vector3 impulse = impulseMaxVelocity * impulseCurve.Evaluate(impulseCursor) * impulseDirection;

                currentVelocity = impulse;

                float percentTime = Time.deltaTime / impulseDuration;

                impulseCursor += percentTime;

                // A hit then returns to chasing and re-arms the detector. A dead enemy is zeroed
                // instead, and since the cursor stays at or past 1, every later frame ends at zero
                // velocity.
                if (impulseCursor >= 1)
                {
                    if (currentState == State.RecievingHit)
                    {
                        currentState = State.Chaisng;
                        harmDetector.active =  true;
                    }
                    else
                    {
                        currentVelocity = Vector2.zero;
                    }
                    

                }

                break;

            default:break;

        }


    }

    /// <summary>
    /// Uses MovePosition when a Rigidbody2D is assigned. Time.deltaTime here equals the fixed step.
    /// </summary>
    private void FixedUpdate()
    {
        if (body == null)
        {
            transform.position += currentVelocity * Time.deltaTime;
        }
        else
        {
            body.MovePosition(body.position + (Vector2)(currentVelocity * Time.deltaTime));
        }


        UpdateAnimatorParamaters();
    }

    public virtual void UpdateAnimatorParamaters()
    {
        animator.SetFloat(planarSpeedParameter, currentVelocity.magnitude);
        animator.SetFloat(horizontalAxisParameter, currentMovementDirection.x);
    }
}
