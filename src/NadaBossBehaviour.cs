/*
 * Boss that moves between the Up, Center and Down transforms and fires projectile patterns.
 * Coroutines steer it by setting nextObjective and currentWeight and then waiting on InObjective.
 * Update turns that into a smoothed velocity, and FixedUpdate applies it. A hit that doesn't kill
 * switches to RecievingHit, in which Update replaces steering with a curve-driven sideways
 * knockback and the detector stays off until the knockback ends. Start disables the detector, and
 * SaddenedLoop turns it on once the boss reaches Down.
 */
using DG.Tweening;
using DV.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NadaBossBehaviour : MonoBehaviour
{
    public enum State
    {
        Idle,
        Moving,
        RecievingHit,
        Attacking,
        Dead
    }

    #region INSPECTOR

    public float health = 3f;
    public UnityEvent OnDead;
    public UnityEvent ShootingDone;

    [Header("Positions")]
    public Transform Up;
    public Transform Center;
    public Transform Down;
    public AnimationCurve impulseCurve;

    [Header("Movement")]
    public float speed = 2f;
    public float acceleration = 10f;
    public float deceleration = 10f;

    [Header("Animations")]
    public float timeToAttack = 0.75f;
    public float timeToAttackFinished = 0.75f;

    [Header("Hit Impulse")]
    public float impulseDuration = 1f;
    public float impulseMaxVelocity = 10f;


    [Header("References")]
    public GameObjectGameEvent EnemyDeadEvent;
    public TimeBubblePack DieTimeBubbles;
    public Rigidbody2D body;
    public SpriteRenderer sprite;
    public HarmDetector harmDetector;
    public ShakeTransform shaker;
    public Animator animator;
    public FloatGameEvent HitFreeze;
    public HitVisualFeedback hitVisualFeedback;

    public CharacterActorRuntimeSet Players;
    public ProjectileShooter shooterDown;
    public ProjectileShooter shooterSides;
    public ProjectileShooter shooterDiagonals;
    public ProjectileShooter shooterDiagonals2;
    public ProjectileShooter shooterDiagonals3;

    #endregion

    #region PRIVATE
    private int planarSpeedParameter = Animator.StringToHash("PlanarSpeed");
    private int horizontalAxisParameter = Animator.StringToHash("HorizontalAxis");
    private int attackParameter = Animator.StringToHash("Attack");
    private int dieParameter = Animator.StringToHash("Die");
    private int sadParameter = Animator.StringToHash("Sad");
    private int hitRecievedParameter = Animator.StringToHash("HitRecieved");

    /// <summary>
    /// impulseDirection is the knockback direction of the last hit. impulseCursor is the progress
    /// through impulseCurve, running from 0 to 1.
    /// </summary>
    private Vector3 impulseDirection = default;
    private float impulseCursor = 0f;

    private float lastAttackTime;

    private State currentState = State.Idle;
    private Vector3 currentVelocity = default;

    private Transform nextObjective;

    /// <summary>
    /// Scales the target speed: 0 makes the target velocity zero, so the boss decelerates to rest,
    /// and 1 moves at full speed toward nextObjective.
    /// </summary>
    private float currentWeight;
    #endregion

    #region UNITY METHODS

    protected void Awake()
    {
        currentState = State.Idle;
        nextObjective = Up;
    }

    private void OnEnable()
    {
        harmDetector.onHarmed += onHarmed;
    }

    private void OnDisable()
    {
        harmDetector.onHarmed -= onHarmed;
    }

    void onHarmed(Harm2D harm, HarmDetector detector)
    {
        health -= harm.Damage;
        health = Mathf.Max(health, 0);
        // The direction is computed before the death check, so a killing hit also pushes the boss
        // through Update's Dead branch.
        impulseDirection = getImpulseDirection(harm);

        HitFreeze.Raise(this);

        hitVisualFeedback.RunFeedback();

        if (health <= 0f)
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
            impulseCursor = 0f;

            harmDetector.active = false;
            // Restarting the cursor with the detector off gives a full knockback during which
            // further hits are ignored; Update turns the detector back on when it ends.
            currentState = State.RecievingHit;
        }
    }

    public void Die()
    {
        impulseCursor = 0f;

        currentState = State.Dead;
        OnDead.Invoke();

        if (EnemyDeadEvent != null)
        {
            EnemyDeadEvent.Raise(this, gameObject);
        }
        animator.SetTrigger(dieParameter);
        harmDetector.active = false;
        shaker.enabled = false;
    }

    /// <summary>
    /// Points from the hit origin to the boss, flattened to x. Example: origin (-2,3) with the boss
    /// at (0,0) gives (0.55,-0.83), then (0.55,0) after zeroing y, then (1,0). An origin directly
    /// above or below gives a zero vector, so there is no push.
    /// </summary>
    Vector2 getImpulseDirection(Harm2D harm)
    {
        var dir = (-(harm.Origin.position-transform.position).normalized);
        dir.y = 0f;
        return dir.normalized;
    }

    void Start()
    {
        harmDetector.active = false;
    }

    #endregion

    #region PUBLIC CALLS

    /// <summary>
    /// Converting to Vector2 drops z, so distance and direction use x and y only.
    /// </summary>
    Vector2 ObjectiveDirection
    {
        get
        {
            
            return nextObjective.position - transform.position;
        }
    }

    /// <summary>
    /// WaitUntil on this holds a coroutine until the boss is within 0.01 units of nextObjective.
    /// </summary>
    bool InObjective()
    {
        return ObjectiveDirection.magnitude < 0.01f;
    }

    bool AttackFinished()
    {
        return !(currentState == State.Attacking);
    }


    public void DoShooting()
    {
        StartCoroutine(GameplayLoop());
    }

    public void DoSad()
    {
        StartCoroutine(SaddenedLoop());
    }
    IEnumerator SaddenedLoop()
    {
        animator.SetTrigger(sadParameter);

        nextObjective = Down;
        currentWeight = 1f;
        yield return new WaitUntil(InObjective);
        harmDetector.active = true;
        currentWeight = 0f;
    }

    /// <summary>
    /// Waits 3 s, moves to Center, then fires two rounds. Round 0 first fires shooterDown. Each
    /// round then fires the three diagonal shooters at indexes 2i and 2i+1, so round 0 uses 0 and 1
    /// and round 1 uses 2 and 3. Finally it invokes ShootingDone and returns to Up.
    /// </summary>
    IEnumerator GameplayLoop()
    {
        yield return new WaitForSeconds(3f);
        nextObjective = Center;
        currentWeight = 1f;
        yield return new WaitUntil(InObjective);
        currentWeight = 0f;
        for(int i=0; i<2;i++)
        {
            yield return new WaitForSeconds(0.1f);
            if (i==0)
            {
                animator.SetTrigger(attackParameter);
                yield return new WaitForSeconds(0.05f);
                yield return new WaitForSeconds(timeToAttack - 0.05f);
                shooterDown.Shoot();
                // With the defaults of 0.75 and 0.75 this wait is 0 s. The diagonal waits below
                // come to -0.05 s, so the volleys are spaced mostly by the 0.05 s and 0.1 s waits.
                yield return new WaitForSeconds(timeToAttackFinished - timeToAttack);
                yield return new WaitForSeconds(0.1f);
            }
            animator.SetTrigger(attackParameter);
            yield return new WaitForSeconds(0.05f);
            shooterDiagonals.ShootIndexes(new int[]{ i*2, 1+i*2 });
            yield return new WaitForSeconds(timeToAttackFinished - timeToAttack - 0.05f);
            yield return new WaitForSeconds(0.1f);
            animator.SetTrigger(attackParameter);
            yield return new WaitForSeconds(0.05f);
            shooterDiagonals2.ShootIndexes(new int[]{ i*2, 1+i*2 });
            yield return new WaitForSeconds(timeToAttackFinished - timeToAttack - 0.05f);
            yield return new WaitForSeconds(0.1f);
            animator.SetTrigger(attackParameter);
            yield return new WaitForSeconds(0.05f);
            shooterDiagonals3.ShootIndexes(new int[] { i * 2, 1 + i * 2 });
            yield return new WaitForSeconds(timeToAttackFinished - timeToAttack - 0.05f);
        }

        ShootingDone.Invoke();
        nextObjective = Up;
        currentWeight = 1f;
        yield return new WaitUntil(InObjective);
        currentWeight = 0f;
    }

    /// <summary>
    /// Uses the acceleration rate when the target speed is at least the current speed, and the
    /// deceleration rate otherwise. MoveTowards limits the change per frame to rate × deltaTime.
    /// Example: acceleration 10 at 60 fps changes velocity by about 0.167 per frame, so reaching
    /// speed 2 takes about 0.2 s.
    /// </summary>
    void updateVelocityTowardsDestination()
    {
        var dif = ObjectiveDirection.normalized * speed * currentWeight;
        bool accelerating = dif.magnitude >= currentVelocity.magnitude;

        currentVelocity = Vector3.MoveTowards(currentVelocity, dif, (accelerating ? acceleration : deceleration) * Time.deltaTime);
    }

    void Update()
    {
        switch (currentState)
        {
            case State.RecievingHit:
            case State.Dead:
                // The cursor advances by deltaTime / impulseDuration, so a duration of 1 runs the
                // curve over 1 s. When Dead, the cursor stays at or past 1, so velocity is set to
                // zero every frame after that.
                currentVelocity = impulseMaxVelocity * impulseCurve.Evaluate(impulseCursor) * impulseDirection;

                impulseCursor += Time.deltaTime / impulseDuration;
                if (impulseCursor >= 1f)
                {
                    if (currentState == State.RecievingHit)
                    {
                        currentState = State.Moving;
                        harmDetector.active = true;
                    }
                    else
                    {
                        currentVelocity = Vector2.zero;
                    }
                }
                break;
            case State.Moving:
            case State.Attacking:
            default:
                // Idle is handled by default and also steers toward the objective.
                updateVelocityTowardsDestination();
                break;
        }
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed step. y is clamped between Down and Up,
    /// and while heading to Center it is also kept at or above Center, so the boss can't dip below
    /// Center.
    /// </summary>
    void FixedUpdate()
    {
        if (body == null) {
            var pos = transform.position + currentVelocity * Time.deltaTime;
            if (nextObjective == Center)
            {
                pos.y = Mathf.Clamp(pos.y, Center.position.y, Up.position.y);
            }
            pos.y = Mathf.Clamp(pos.y, Down.position.y, Up.position.y);
            transform.position = pos;
        } else {

            var pos = body.position +
                (Vector2)(currentVelocity * Time.deltaTime);
            if(nextObjective == Center)
            {
                pos.y = Mathf.Clamp(pos.y, Center.position.y, Up.position.y);
            }
            pos.y = Mathf.Clamp(pos.y, Down.position.y, Up.position.y);
            // When either coordinate is NaN, MovePosition is skipped and the body stays where it
            // is for that step.
            if(!float.IsNaN(pos.x) && !float.IsNaN(pos.y))
            {
                body.MovePosition(pos);
            }
        }

        UpdateAnimatorParamaters();
    }

    public virtual void UpdateAnimatorParamaters()
    {
        animator.SetFloat(planarSpeedParameter, currentVelocity.magnitude);
    }

    #endregion




}
