/*
 * Drives a ground enemy that snaps onto the surface below it, patrols back and forth between two
 * limits and periodically stops to shoot. A coroutine started on enable alternates patrol time and
 * shooting, handing control to animation events: the shoot-moment event fires the shooter, and the
 * done-shooting event returns the state to patrolling, which ends the coroutine's wait.
 * FixedUpdate turns the current direction and speed multiplier into an eased velocity and reports
 * it to the sound player and animator. Die stops the cycle and halts movement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DV.Events;
using FMODUnity;
using UnityEngine.Events;
using Lightbug.Utilities;

public class GreenBug : MonoBehaviour
{
    public enum Direction
    {
        left,
        right,
        random
    }

    public enum State
    {
        Patroling,
        Shooting,
        Dead
    }

    [Header("Behaviour")]
    public float patrolTime = 5;

    public UnityEvent OnDead;
    public GameObjectGameEvent OnDeadEvent;

    [Header("Patrol")]
    public float patrolDistance = 4;
    public Direction startDirection = Direction.random;

    public float speed = 2;
    public float acceleration = 10;
    public float deceleration = 10;

    /// <summary>
    /// A negative value makes the first shot wait a random time between 0 and patrolTime; otherwise
    /// the first shot waits this many seconds.
    /// </summary>
    public float waitBeforeFirstShoot = -1;

    [Header("Sound")]
    public FMODMovementPlayer movementPlayer;
    public EventReference deathSound;

    [Header("References")]
    public ProjectileShooter shooter;
    public ParticleSystem shootParticles;
    public Rigidbody2D body;
    public Animator animator;
    public AnimationGameEvent DoneShooting;
    public AnimationGameEvent ShootMoment;

    // Animator
    private int planarSpeedParameter = Animator.StringToHash("PlanarSpeed");
    private int horizontalAxisParameter = Animator.StringToHash("HorizontalAxis");
    private int shootParameter = Animator.StringToHash("Shoot");
    private int dieParameter = Animator.StringToHash("Die");

    /// <summary>
    /// The limits are fixed in Awake at half of patrolDistance on each side of the snapped
    /// position, along its right axis; with patrolDistance 4 each lies 2 units out.
    /// </summary>
    private Vector3 patrolLimitLeft;
    private Vector3 patrolLimitRight;

    private Direction currentDirection;

    private State currentState;

    private Vector3 currentVelocity;

    private Vector3 currentMovementDirection;

    /// <summary>
    /// Set to 0 while shooting or dead so FixedUpdate decelerates to a stop, and back to 1 for
    /// patrolling.
    /// </summary>
    private float speedMultiplier = 1;

    protected void Awake()
    {
        findGroundPositionAndRotation();

        var initialPosition = transform.position;
        patrolLimitLeft = initialPosition - transform.right * this.patrolDistance / 2;
        patrolLimitRight = initialPosition + transform.right * this.patrolDistance / 2;

        currentDirection = Direction.right;

        currentState = State.Patroling;

        currentMovementDirection = Vector3.zero;

        DoneShooting.AddListener(gameObject, onDoneShooting);
        ShootMoment.AddListener(gameObject, onShootMoment);
    }

    private void OnEnable()
    {
        StartCoroutine(StateCycle());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    void Start()
    {
        
    }

    /// <summary>
    /// Called from the animation at the firing frame; it returns true in every case.
    /// </summary>
    private bool onShootMoment(DV.Events.Context ctx, AnimationEvent e)
    {
        if (currentState != State.Dead)
        {
            shooter.Shoot();
            shootParticles.Play();
        }

        return true;
    }

    /// <summary>
    /// Ends the shooting phase by leaving Shooting, which releases the coroutine's WaitUntil; a
    /// dead bug keeps its Dead state.
    /// </summary>
    private bool onDoneShooting(DV.Events.Context ctx, AnimationEvent e)
    {
        if (currentState != State.Dead) 
            currentState = State.Patroling;

        return true;
    }

    /// <summary>
    /// Tells which way to head once a limit has been passed. An angle above 175 degrees between the
    /// facing axis and the vector to a limit means that limit lies behind, so the bug turns back.
    /// Random means it is still between the limits.
    /// </summary>
    private Direction PatrolAreaDirection
    {
        get
        {
            var position = transform.position;

            if (Vector3.Angle(transform.right, (patrolLimitRight - position)) > 175)
            {
                return Direction.left;
            }

            if (Vector3.Angle(-transform.right, (patrolLimitLeft - position)) > 175)
            {
                return Direction.right;
            }

            return Direction.random;
        }
    }

    private static float groundReach = 2f;
    /// <summary>
    /// One buffer holding up to five hits is shared by all instances and read right after each
    /// raycast.
    /// </summary>
    private static RaycastHit2D[] resultBuffer = new RaycastHit2D[5];

    private bool ShootingFinished()
    {
        return !(currentState == State.Shooting);
    }

    private IEnumerator StateCycle()
    {
        // The wait objects are built once and reused on every loop iteration.
        var shootingFinished = new WaitUntil(ShootingFinished);
        var timePatrolling = new WaitForSeconds(patrolTime);

        currentState = State.Patroling;
        speedMultiplier = 1;

        // The start direction is resolved again on each enable, and random picks left or right
        // with equal odds.
        currentDirection = startDirection;
        if (currentDirection == Direction.random)
        {
            currentDirection = UnityEngine.Random.value > 0.5f ? Direction.left : Direction.right;
        }

        if (waitBeforeFirstShoot < 0)
            yield return new WaitForSeconds(UnityEngine.Random.value * patrolTime);
        else 
            yield return new WaitForSeconds(waitBeforeFirstShoot);

        // Each pass patrols for patrolTime, then stops, triggers the shoot animation and waits
        // until an animation event moves the state out of Shooting.
        while (currentState != State.Dead)
        { 
            currentState = State.Patroling;
            speedMultiplier = 1;
            yield return timePatrolling;
            speedMultiplier = 0;
            currentState = State.Shooting;
            animator.SetTrigger(shootParameter);
            yield return shootingFinished;
        }
    }

    /// <summary>
    /// Stopping the coroutines first keeps the cycle from resetting the state or speed after death.
    /// </summary>
    public void Die()
    {
        StopAllCoroutines();

        currentState = State.Dead;

        speedMultiplier = 0;

        currentVelocity = Vector3.zero;

        animator.SetTrigger(dieParameter);

        OnDead.Invoke();

        deathSound.PlayOneShot(transform);

        if (OnDeadEvent != null)
        {
            OnDeadEvent.Raise(this, DV.Events.EventScope.Object, gameObject, null);
        }
    }

    /// <summary>
    /// Casts along the object's down axis up to groundReach and takes the first hit farther than
    /// 0.01, which skips hits at the ray start such as colliders overlapping the origin. The object
    /// moves to that point and turns so its up axis matches the surface normal. With no qualifying
    /// hit nothing changes.
    /// </summary>
    private void findGroundPositionAndRotation()
    {
        // Use general raycasting method
        int numHits = Physics2D.RaycastNonAlloc(transform.position, -transform.up, resultBuffer, groundReach);

        for (int i = 0; i < numHits; i++)
        {
            if (resultBuffer[i].distance > 0.01f)
            {
                transform.position = resultBuffer[i].point;

                transform.rotation = Quaternion.Euler(0,0, Vector3.SignedAngle(Vector3.up, resultBuffer[i].normal,Vector3.forward));

                return;
            }
        }
    }

    void FixedUpdate()
    {
        // Only left and right set a heading; on crossing a limit the heading flips for the next
        // step.
        switch (currentDirection)
        {
            case Direction.left:
                currentMovementDirection = -transform.right;

                if (PatrolAreaDirection == Direction.right)
                    currentDirection = Direction.right;
                break;
            case Direction.right:
                currentMovementDirection = transform.right;

                if (PatrolAreaDirection == Direction.left)
                    currentDirection = Direction.left;
                break;
        }
        
        var desiredVelocity = currentMovementDirection * speed * speedMultiplier;

        bool isAccelerating = desiredVelocity.magnitude >= currentVelocity.magnitude;

        currentVelocity = Vector3.MoveTowards(currentVelocity, desiredVelocity, (isAccelerating ? acceleration : deceleration) * Time.deltaTime);

        // Without a rigidbody the transform is moved directly.
        if (body == null)
            transform.position += currentVelocity * Time.deltaTime;
        else
            body.MovePosition(body.position + (Vector2)currentVelocity * Time.deltaTime);

        UpdateAnimatorParamaters();
    }

    /// <summary>
    /// In play mode the arrows are centred between the stored limits, since the bug moves away from
    /// its start. The blue arrow shows the ground ray's reach.
    /// </summary>
    public void OnDrawGizmos()
    {
        var color = Color.red;

        var center = transform.position;

        if (Application.isPlaying)
        {
            center = (patrolLimitRight + patrolLimitLeft) * 0.5f;
        }

        CustomUtilities.DrawArrowGizmo(center, center + transform.right * this.patrolDistance / 2, color, 0.5f);

        CustomUtilities.DrawCross(center, 0.5f, color);

        CustomUtilities.DrawArrowGizmo(center, center - transform.right * this.patrolDistance / 2, color, 0.5f);

        CustomUtilities.DrawArrowGizmo(transform.position, transform.position - transform.up * groundReach, Color.blue, 0.1f);
    }

    public virtual void UpdateAnimatorParamaters()
    {
        movementPlayer.UpdateMovmement(currentVelocity);
        
        animator.SetFloat(planarSpeedParameter, currentVelocity.magnitude);
        // The axis comes from the last heading, which stays set while the bug is stopped.
        animator.SetFloat(horizontalAxisParameter, currentMovementDirection.x);
    }
}
