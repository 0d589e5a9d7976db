using System;
using UnityEngine;
using NaughtyAttributes;
using DV.Events;
using FMODUnity;
using DG.Tweening;

/// <summary>
/// Flying enemy that chases the player, attacks when the player is inside DetectionBox, recoils
/// when hit and dies at zero health.
/// </summary>
public class TwoFaceFly : MonoBehaviour
{
    public enum State
    {
        Idle,
        /// <summary>
        /// Enum names are used as they stand elsewhere; renaming them changes every reference.
        /// </summary>
        Chaisng,
        RecievingHit,
        Attacking,
        Dead
    }

    public enum DetectionZone
    { Down, None }


    //Animator hashes
    int planarSpeedParameter = Animator.StringToHash("PlanarSpeed");
    int horizontalAxisParameter = Animator.StringToHash("HorizontalAxis");
    int attackParameter = Animator.StringToHash("Attack");
    int dieParameter = Animator.StringToHash("Die");
    int hitRecievedParameter = Animator.StringToHash("HitRecieved");
    public bool SkipLimits;
    public Transform RightLimit;
    public Transform LeftLimit;
    public Collider2D DetectionBox;
    public UnityEngine.Events.UnityEvent OnDead;

    public float health = 3;

    [Header("Movement")]
    public float speed = 2;
    public float acceleration = 10;
    public float deceleration = 10;


    [Header("Hit Impulse")]
    public float impulseDuration = 1;
    public float impulseMaxVelocity = 10;
    public AnimationCurve impulseCurve;

    [Header("References")]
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
    public PiecesSplitterDynamic DeadSplitter;
    public PoolInstantiator HitSplash;

    [Header("Sounds")]
    public EventReference recieveHit;
    public EventReference deadSound;
    public EventReference flySound;
    public EventReference attackSound;
    private FMODEventPlayer soundPlayer;


    //Impulse variables
    Vector3 impulseDirection;
    float impulseCursor;

    //State variables
    State currentState;
    Vector3 currentVelocity;
    Vector3 currentMovementDirection;

    protected void Awake()
    {
        currentState = State.Idle;
        currentMovementDirection = Vector3.zero;
        DoneAttacking.AddListener(gameObject, onDoneAttacking);
        AtackMoment.AddListener(gameObject, onAttackMoment);
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();

   }

    private void OnEnable()
    {
        //Add the new OnHarmed method to the HarmDetector's events
        harmDetector.onHarmed += onHarmed;
    }

    private void OnDisable()
    {
        //Remove the harm method from the HarmDetector's events
        harmDetector.onHarmed -= onHarmed;

    }
    Harm2D lastHarm;

    private void onHarmed(Harm2D harm, HarmDetector detector)
    {
        lastHarm = harm;
        health -= harm.Damage;
        // Health is clamped to zero so a large hit still reads as exactly dead.
        health = Mathf.Max(health, 0);
        impulseDirection = getImpulseDirection(harm);
        // Negative freeze value is passed through to whatever handles HitFreeze.
        HitFreeze.Raise(this, EventScope.Scene, -1f);
        hitVisualFeedback.RunFeedback();
        if (HitSplash != null)
        {
            // Splash goes on the side away from the attacker; right means the attacker is left of
            // or level with us.
            var right = lastHarm.Origin.transform.position.x <= transform.position.x;
            var p = HitSplash.transform.localPosition;
            HitSplash.transform.localPosition = new Vector3(right ? 1 : -1, p.y, p.z);
            var deets = new PoolInstantiator.InstantiationDetails(Vector3.zero, Vector3.zero, new Vector3(right ? 1 : -1, 1, 1), false, 0, 0, false, Color.white, false);
            HitSplash.Instantiate(deets);
        }

        //If our health is 0, then die, else, just do the hit impulse
        if (health <= 0)
        {
            Die();
            // Die runs first, then the time bubbles spawn only when both the pack and the harm's
            // destination exist.
            if (DieTimeBubbles != null && harm.TimeDestination != null)
            {
                DieTimeBubbles.Trigger(harm.TimeDestination, transform, this, Vector2.zero);
            }
        }
        else
        {
            animator.SetTrigger(hitRecievedParameter);
            impulseCursor = 0;
            // Damage is turned back on in Update once the recoil is 30 percent through.
            harmDetector.active =false;//we shouldn't getHarmed while we are being harmed,because we can get harmed in this loop and this causes strange behaviors
            currentState = State.RecievingHit;
            recieveHit.PlayOneShot(transform);
        }
    }

    public void Die()
    {
        impulseCursor = 0;
        currentState = State.Dead;
        OnDead.Invoke();

        if (EnemyDeadEvent != null)
            EnemyDeadEvent.Raise(this, EventScope.Scene, gameObject);
        deadSound.PlayOneShot(transform);
        animator.SetTrigger(dieParameter);
        // Damage and our own harm are both switched off so a dead fly can neither be hit nor hurt.
        harmDetector.active = false;
        harm.setHarming(false);
        shaker.enabled = false;
        // The sprite fades out over half a second after a one second delay.
        sprite.DOFade(0, 0.5f).SetDelay(1);
    }

    Vector2 getImpulseDirection(Harm2D harm)
    {
        //Normalize the direction from us to the harm's origin as an initial direction
        Vector3 calculatedDirection = -(harm.Origin.position - transform.position).normalized;

        //If we have a harm direction, override the calculated direction
        if (harm.HasDirection)
            calculatedDirection = harm.Direction;

        //If our direction is significantly up or down, reduce it
        if (calculatedDirection.y > 0.25f || calculatedDirection.y < -0.25f)
        {
            // Steep recoils are flattened: y limited to ±0.25 and x forced to ±1, then normalised,
            // so e.g. (0,1) becomes about (0.97,0.24).
            calculatedDirection.y = Mathf.Clamp(calculatedDirection.y, -0.25f, 0.25f);
            calculatedDirection.x = calculatedDirection.x >= 0 ? 1 : -1;
        }
        return calculatedDirection.normalized;
    }



    private void Start()
    {
        StartChase();
    }
    bool onAttackMoment(Context ctx, AnimationEvent e)
    {
        if (currentState == State.Attacking)
        {
            // Harm is active only briefly at the animation's attack frame and only while
            // attacking.
            harm.HarmFor(0.08f);
            attackSound.PlayOneShot(transform);
        }
        return false;
    }

    bool onDoneAttacking(Context ctx, AnimationEvent e)
    {
        if (currentState == State.Attacking)
        {
            currentState = State.Chaisng;
        }
        // Returned flags go back to the animation event system; this one returns true, the attack
        // moment false.
        return true;
    }


    //PLAYER Detectors

    /// <summary>
    /// The vector between our position and the player's position
    /// </summary>
    Vector2 PlayerDirection
    {
        get
        {
            Vector2 currentPosition = transform.position;
            // Aims half a unit above the player's top rather than at the player's centre.
            Vector2 playerCenter = (Vector2)Players.getOne().Top + Vector2.up*0.5f;

            return playerCenter - currentPosition;
        }
    }



    /// <summary>
    /// Calculates the detection zone we are currently in from the player
    /// </summary>
    DetectionZone PlayerDetection
    {
        get
        {
            if (DetectionBox.bounds.Contains(Players.getOne().Center))
                return DetectionZone.Down;
            return DetectionZone.None;
        }
    }



    //State transition conditions

    /// <summary>
    /// Returns true if our current state is not attacking.
    /// Used when are doing our attack animation and need to know when it finishes
    /// </summary>
    bool AttackFinished()
    {
        return currentState != State.Attacking;
    }

    /// <summary>
    /// Checks our player detection zone for whether or not the player has been detected
    /// </summary>
    bool PlayerDetected()
    {
        return PlayerDetection != DetectionZone.None;
    }



    //Motion Logic-related functions

    public void StartChase()
    {
        currentState = State.Chaisng;
    }


    void updateVelocityTowardsPlayer(float weight)
    {
        currentMovementDirection = PlayerDirection.normalized;
        Vector3 targetVelocity = currentMovementDirection * speed * weight;

        if (!SkipLimits)
        {
            // Limits only block motion past them; moving back toward the area is still allowed.
            if (targetVelocity.x > 0 && RightLimit != null && transform.position.x >= RightLimit.position.x)
            {
                targetVelocity.x = 0;
            }
            else if (targetVelocity.x < 0 && LeftLimit != null && transform.position.x <= LeftLimit.position.x)
            {
                targetVelocity.x = 0;
            }
        }

        // Deceleration is used whenever the target speed is lower, including when it is zero while
        // attacking.
        bool accelerating = targetVelocity.magnitude >= currentVelocity.magnitude;//So we can calculate deceleration

        currentVelocity = Vector3.MoveTowards(currentVelocity, targetVelocity, (accelerating ? acceleration : deceleration) * Time.deltaTime);
    }

    //Update & Physics
    private void Update()
    {
        switch (currentState)
        {
            //Chasing state
            case State.Chaisng:

                // Detection is checked only while chasing, so hits and attacks are never
                // interrupted by it.
                if (PlayerDetection != DetectionZone.None)
                {
                    currentState = State.Attacking;
                    animator.SetTrigger(attackParameter);
                }
                else
                    updateVelocityTowardsPlayer(1f);

                break;
            //Attacking state
            case State.Attacking:

                //Decelerate to zero
                updateVelocityTowardsPlayer(0f);

                break;

            //| Dead state works as recieveingHit state (both are non-movable states) | 
            case State.Dead:

            //Recieving Hit State
            case State.RecievingHit:

                //Velocity based on the animation curve
                Vector3 velocity = impulseMaxVelocity * impulseCurve.Evaluate(impulseCursor) * impulseDirection;
                // Velocity is set straight from the curve, ignoring acceleration and earlier
                // motion.
                currentVelocity = velocity;

                //The cursor always goes from 0 to 1
                float increaseAmount = Time.deltaTime / impulseDuration;
                impulseCursor += increaseAmount;

                if (impulseCursor >= 0.3f && currentState == State.RecievingHit)
                {
                    harmDetector.active = true;
                }
                // Dead flies keep this case forever and stop moving once the curve has run out.
                if (impulseCursor >= 1f)
                {
                    if (currentState == State.RecievingHit)
                    {
                        currentState = State.Chaisng;
                        harmDetector.active = true;
                    }
                    else
                    {
                        //Stop moving
                        currentVelocity = Vector2.zero;
                    }
                }

                break;
        }
    }

    private void FixedUpdate()
    {
        if (body == null)
            transform.position += currentVelocity * Time.deltaTime;
        else
            body.MovePosition(body.position + (Vector2)currentVelocity * Time.deltaTime);
        
        UpdateAnimatorParamaters();
    }


    /// <summary>
    /// Updates the Animator Controller's parameters. Override this to add more complex behaviors with the animator controller
    /// </summary>
    public virtual void UpdateAnimatorParamaters()
    {
        animator.SetFloat(planarSpeedParameter, currentVelocity.magnitude);
        animator.SetFloat(horizontalAxisParameter, currentMovementDirection.x);
    }

}
