/*
 * Moves a body along the fixed direction vector, with speed picked from two tuning sets by the
 * chosen player's object name, and keeps it within a set distance of that player on one axis.
 * Update picks a target and eases currentVelocity toward a target velocity. FixedUpdate applies
 * that velocity to the rigidbody and clamps the result. StopChase switches to the harmed state,
 * where Update eases the velocity to zero. The player set's removal callback clears the target so
 * the next Update picks another.
 */
using UnityEngine;
using FMODUnity;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Core;

public class GreatJimFollower : MonoBehaviour
{
    public enum Status
    {
        Chasing,
        Harmed
    }

    /// <summary>
    /// When true, distances and clamping use the y axis; otherwise they use the x axis.
    /// </summary>
    public bool vertical = false;

    /// <summary>
    /// Motion always follows this vector scaled by speed; it is not recomputed from the player's
    /// position.
    /// </summary>
    public Vector3 direction;

    public EventReference moving;

    [Header("References")]
    public Animator spriteAnimator;
    public Rigidbody2D body;
    public CharacterActorRuntimeSet Players;
    public BladeShooterWall FrontWall;
    public BladeShooterWall BackWall;


    [Header("Movement Antar")]
    public float antarSpeed = 3.5f;
    public float antarFarSpeedMultiplier = 1.1f;

    [Header("Movement Savior")]
    public float saviorSpeed = 7.5f;
    public float saviorFarSpeedMultiplier = 1.3f;

    [Space]
    public float maxXDistance = 5;
    [Space]
    public float acceleration = 10;
    public float deceleration = 10;

    public float maxDistance = 4;

    private bool isAntar = true;

    private float speed = 1;
    private float farSpeedMultiplier = 1;

    public UnityEvent ChaseStopped;


    private FMODEventPlayer soundPlayer;

    private int harmedParameter = Animator.StringToHash("Harmed");

    private Vector3 currentVelocity;
    private Vector3 currentMovementDirection;

    private CharacterActor currentPlayer = null;

    private Status currentStatus;
    private float timeEnteredState;

    public void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    void Start()
    {
        StartChase();
    }

    private void StartChase()
    {
        soundPlayer.Play(moving, transform);

        moveTo(Status.Chasing);
    }

    /// <summary>
    /// The sound stops on every call, but the state change, harmed trigger and ChaseStopped event
    /// happen only on the first call.
    /// </summary>
    public void StopChase()
    {
        soundPlayer.Stop(moving);

        if (currentStatus == Status.Harmed)
            return;

        moveTo(Status.Harmed);
        spriteAnimator.SetTrigger(harmedParameter);
        ChaseStopped.Invoke();
    }


    private void OnEnable()
    {
        Players.OnObjectRemoved += OnPlayerRemoved;
    }

    void OnDisable()
    {
        Players.OnObjectRemoved -= OnPlayerRemoved;
    }

    private void OnPlayerRemoved(CharacterActor player)
    {
        if (player == currentPlayer) currentPlayer = null;
    }


    /// <summary>
    /// Eases toward direction * speed * weight, using acceleration when the target is at least as
    /// fast as now and deceleration otherwise. From 0 toward 3.5 with acceleration 10 and a 0.02 s
    /// step, speed grows by 0.2 per call. Weight 0 brings it to rest.
    /// </summary>
    private void updateVelocityTowardsPlayer(float weight)
    {
        currentMovementDirection = direction;


        Vector3 desiredVelocity = currentMovementDirection * speed * weight;

        bool isAccelerating = desiredVelocity.magnitude >= currentVelocity.magnitude;

        currentVelocity = Vector3.MoveTowards(currentVelocity, desiredVelocity, (isAccelerating ? acceleration : deceleration) * Time.deltaTime);
    }

    void FixedUpdate()
    {
        var newPosition = body.position + (Vector2)currentVelocity * Time.deltaTime;

        // With maxXDistance 5, direction.x 1 and the player at x 20, a step landing at x 14 is
        // moved to x 16, one unit inside the limit.
        if(currentStatus == Status.Chasing && currentPlayer != null && distanceToPlayer(newPosition) > maxXDistance)
        {
            if(vertical)
                newPosition.y = currentPlayer.Position.y - (maxXDistance - 1) * direction.y;
            else
                newPosition.x = currentPlayer.Position.x - (maxXDistance - 1) * direction.x;
        }

        body.MovePosition(newPosition);
    }

    private float distanceToPlayer(Vector2 pos)
    {
        if (!vertical)
        {
            return Mathf.Abs(currentPlayer.Position.x - pos.x);
        }

        return Mathf.Abs(currentPlayer.Position.y - pos.y);
    }

    private void moveTo(Status next)
    {
        timeEnteredState = Time.time;
        currentStatus = next;
    }

    void Update()
    {
        switch (currentStatus)
        {
            case Status.Chasing:

                if (currentPlayer == null)
                {
                    currentPlayer = Players.getOne();
                    if (currentPlayer == null)
                        return;

                    // A lower-cased object name containing antar selects the antar speed set, and
                    // any other player uses the savior set; this is checked only when a new player
                    // is picked.
                    isAntar = currentPlayer.gameObject.name.ToLower().Contains("antar");
                }

                speed = isAntar ? antarSpeed : saviorSpeed;
                farSpeedMultiplier = isAntar ? antarFarSpeedMultiplier : saviorFarSpeedMultiplier;

                // Beyond maxDistance on the tracked axis the far multiplier applies, e.g. savior
                // speed 7.5 × 1.3 = 9.75.
                if (distanceToPlayer(transform.position) > maxDistance)
                {
                    updateVelocityTowardsPlayer(farSpeedMultiplier);
                }
                else
                {
                    updateVelocityTowardsPlayer(1);
                }

                break;
            case Status.Harmed:
                updateVelocityTowardsPlayer(0);
                break;
        }
    }
}
