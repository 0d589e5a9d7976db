/*
 * Flies a pooled 2D projectile once it is fired, lets it do harm while in flight, and sends it
 * back to the pool after its lifetime, after a collision, or when it loses floor contact. Shoot
 * turns on motion, harm and sounds, and schedules a return. FixedUpdate moves a kinematic body
 * along its up axis on each physics step. Hits on ground, player hits and harm reports all lead to
 * onCollision, which stops motion, plays the collision sound and schedules the return. OnEnable
 * and OnDisable reset the moving and collided flags and the harm state, so a reused instance does
 * not keep state from its last flight.
 */
using System;
using DV.Events;
using DV.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class Projectile : MonoBehaviour
{
    public float speed = 50f;
    /// <summary>
    /// With Physic the body is dynamic, and FixedUpdate never moves it; only Kinematic projectiles
    /// are stepped by this script.
    /// </summary>
    public Type type = Type.Kinematic;
    public float timeAlive = 10f;

    public bool playerHitBreaksIt;
    public bool harmedSomethingBreaksIt;
    public TimeBubblePack PlayerHitTimeBubbles;
    public float speedMultiplier = 1f;

    [Space]

    public GroundInteraction groundInteraction;
    /// <summary>
    /// Seconds between a collision and the projectile's return to the pool.
    /// </summary>
    public float collitionTimeAlive = 5f;


    [Header("Events")]
    public UnityEvent OnShoot;
    public UnityEvent OnCollided;

    public VoidGameEvent SendToCollidedObject;

    [Header("Sound")]
    public EventReference shootSound;
    public EventReference collideSound;
    public EventReference movementLoopSound;
    public bool allowSkipSounds;



    [Header("References")]
    public Harm2D harm;
    [System.NonSerialized]
    public Transform skipCollidingWith;

    public Rigidbody2D body;

    /// <summary>
    /// Optional; when set, the projectile is pooled as soon as no ground overlaps a small circle at
    /// this point.
    /// </summary>
    public Transform FloorDetector;
    public LayerMask groundLayerMask;

    public enum Type
    {
        Physic,
        Kinematic
    }

    public enum GroundInteraction
    {
        Nothing,
        Sticks,
        Breaks
    }

    [NonSerialized]
    private bool moving = false;
    [NonSerialized]
    private Transform keepYOffsetFrom = null;
    [NonSerialized]
    private float YOffset = 0f;
    private bool collided;
    private Vector3 initialScale;

    private FMODEventPlayer soundPlayer;

    private void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
        soundPlayer.allowSkipSounds = allowSkipSounds;
        // The layer indices live in static fields shared by every instance; each Awake writes the
        // same values again.
        groundLayer = LayerMask.NameToLayer("Ground");
        groundLayer2 = LayerMask.NameToLayer("GroundNotGrabbable");

        tag = "Projectile";
        // Kept so OnDisable can undo scale changes from the shooter's setOriginScale or from being
        // parented on Sticks.
        initialScale = transform.localScale;
        switch (type)
        {
            case Type.Physic: { body.isKinematic = false; body.bodyType = RigidbodyType2D.Dynamic; break; };
            case Type.Kinematic: { body.isKinematic = true; body.interpolation = RigidbodyInterpolation2D.Interpolate; body.bodyType = RigidbodyType2D.Kinematic; break; };
        }
    }

    private void OnEnable()
    {
        moving = false;
        collided = false;
        harm.setHarming(false);
        // The handler is added only while the flag is set, and OnDisable removes it under the same
        // test, so add and remove stay paired if the flag does not change while enabled.
        if (harmedSomethingBreaksIt)
        {
            harm.OnHarmedSomething += harmedSomething;
        }
    }

    /// <summary>
    /// A null argument stops vertical tracking. Otherwise the current vertical gap is stored, e.g.
    /// t at y=10 and the projectile's transform, where the shooter has just put it, at y=7 gives
    /// YOffset 3, so the projectile stays 3 below t. The body's own position lags until physics runs.
    /// </summary>
    public void SetYOffset(Transform t)
    {
        keepYOffsetFrom = t;
        if(keepYOffsetFrom != null)
        {
            YOffset = t.transform.position.y - body.transform.position.y;
        }

    }

    private void OnDisable()
    {
        moving = false;
        collided = false;
        harm.setHarming(false);
        transform.localScale = initialScale;
        if (harmedSomethingBreaksIt)
        {
            harm.OnHarmedSomething -= harmedSomething;
        }
    }


    private void harmedSomething(Collider2D other, Harm2D.HarmedType type)
    {
        if (harmedSomethingBreaksIt)
        {
            onCollision();
        }
    }

    private void FixedUpdate()
    {
        // Before Shoot and after a collision the body is held still; zeroing velocity also stops a
        // dynamic Physic body.
        if (!moving || collided)
        {
            body.velocity = Vector2.zero;
            return;
        }
        switch (type)
        {
            case Type.Kinematic:
                {
                    // Example: speed 50, multiplier 1 and a fixed step of 0.02 s move the body 1
                    // unit along its up axis per step.
                    Vector2 dest = body.position + speed * (Vector2)body.transform.up * speedMultiplier * Time.fixedDeltaTime;

                    if(keepYOffsetFrom != null)
                    {
                        // Only y is overridden, so the projectile keeps advancing in x while its
                        // height follows the tracked transform.
                        dest.y = keepYOffsetFrom.position.y - YOffset;
                    }
                    body.MovePosition(dest);
                    break;
                }

        }

        if (FloorDetector != null)
        {
            // A zero direction and zero distance make this a plain overlap test of a 0.2-radius
            // circle; losing ground pools the object at once, with no collision events or sounds.
            var collider = Physics2D.CircleCast(FloorDetector.position, 0.2f, Vector2.zero, 0f, groundLayerMask).collider;
            bool noTouchingGround = collider == null;
            if (noTouchingGround)
            {
                PrefabPool.CollectPrefab(body.gameObject);
            }
        }

    }


    public void Shoot()
    {
        moving = true;
        harm.setHarming(true);
        OnShoot.Invoke();
        shootSound.PlayOneShot(transform);
        soundPlayer.Play(movementLoopSound, transform, follow: true);
        // The lifetime return is scheduled at firing; onCollision schedules a second return using
        // collitionTimeAlive.
        ReturnToPool(timeAlive);
    }

    public void ReturnToPool(float delay = 0f)
    {
        PrefabPool.CollectPrefab(body.gameObject, delay);
    }

    /// <summary>
    /// Walks up the parent chain, starting with t itself; a null parent never matches, so this
    /// returns false.
    /// </summary>
    private bool isDescendant(Transform t, Transform parent)
    {
        if (t == null)
        {
            return false;
        }

        for (Transform iter = t; iter != null; iter = iter.parent)
        {
            if (iter == parent)
            {
                return true;
            }
        }

        return false;

    }

    private bool isPlayerHit(Collider2D other)
    {
        // The flag is tested first, so no Harm2D lookup happens when player hits are not meant to
        // break the projectile; time bubbles fire only when the hitter has a destination and a
        // pack is set.
        if (playerHitBreaksIt && IndexedMonoBehaviour<Harm2D>.TryGetMonoBehaviour(other.gameObject, out Harm2D h) && h.IsHarming() && h.harmType == Harm2D.HarmType.PlayerHit)
        {
            if (h != null && h.TimeDestination != null && PlayerHitTimeBubbles != null)
            {
                PlayerHitTimeBubbles.Trigger(h.TimeDestination, transform, this);
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Stay runs on every physics step while the colliders overlap, so a player hit that starts
    /// harming during an overlap is still caught.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        if (!collided)
        {
            if (isPlayerHit(other))
            {
                onCollision();
            }
        }
    }

    private static int groundLayer;
    private static int groundLayer2;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!collided)
        {
            if(groundInteraction != GroundInteraction.Nothing)
            {
                // Only the two ground layers count here; other triggers are left to the stay and
                // harm handlers.
                if(other.gameObject.layer == groundLayer || other.gameObject.layer == groundLayer2)
                {
                    if(!isDescendant(other.gameObject.transform, skipCollidingWith))
                    {
                        triggerCollition(other.gameObject);
                    }
                }
            }
            
        }
    }

    private void triggerCollition(GameObject collidedWith)
    {

        switch(groundInteraction)
        {
            case GroundInteraction.Sticks:
                {
                    // Keeping the world position makes the projectile stay where it hit and then
                    // follow the ground object.
                    transform.SetParent(collidedWith.transform, true);
                    break;
                }
            case GroundInteraction.Breaks:
                {
                    if(SendToCollidedObject != null)
                    {
                        SendToCollidedObject.Raise(this, EventScope.Scene, collidedWith);
                    }
                    break;
                }
        }

        onCollision();
    }

    /// <summary>
    /// While the object is active, harm stays on until the next fixed update through Harm2D's
    /// coroutine; StartCoroutine cannot run on an inactive object, so in that case harm is turned
    /// off directly.
    /// </summary>
    private void onCollision()
    {
        collided = true;
        moving = false;
        ReturnToPool(collitionTimeAlive);
        OnCollided.Invoke();


        collideSound.PlayOneShot(transform);
        soundPlayer.Stop(movementLoopSound);

        if (!gameObject.activeInHierarchy)
        {
            harm.setHarming(false);
        }
        else
        {
            StartCoroutine(harm.stopHarmingNextFixedUpdate());
        }
    }

    private void checkCollider(Collider2D other)
    {

    }
}
