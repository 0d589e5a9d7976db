/*
 * Spawns objects taken from a prefab pool and places them relative to this transform. Each spawn
 * draws one pooled object and, when claimAfter is positive, passes it to the pool's Claim with
 * that time. ApplyDetails then sets parent, position, rotation, scale, starting velocity and
 * colour from an InstantiationDetails entry. Entries are cycled by index, and an empty list falls
 * back to the shared defaultDetails. Spawning runs from OnEnable when instantiateOnEnable is set,
 * or through the public Instantiate overloads.
 */
using DV.Sets;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using NaughtyAttributes;
using System;
using UnityEngine;

public class PoolInstantiator : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Per-spawn settings. Fields the constructor does not set keep their initializers, so
    /// defaultDetails has setAIPatrolDirection true, but with setVelocity false that flag is not
    /// reached.
    /// </summary>
    [Serializable]
    public class InstantiationDetails
    {
        public Vector3 offset;
        public Vector3 rotationOffset;
        public Vector3 scale;
        [Space]
        public bool zeroZPosition = false;

        public bool setColor = false;

        public bool setVelocity = true;
        public bool setAIPatrolDirection = true;

        [Range(0, 360)]
        public float velocityAngle = 45;
        public float velocity = 1;

        public Color color = Color.white;

        public InstantiationDetails(Vector3 offset, Vector3 rotationOffset, Vector3 scale, bool setVelocity, float velocityAngle, float velocity, bool setColor, Color color, bool zeroZPosition)
        {
            this.offset = offset;
            this.scale = scale;
            this.rotationOffset = rotationOffset;
            this.setVelocity = setVelocity;
            this.velocityAngle = velocityAngle;
            this.velocity = velocity;
            this.setColor = setColor;
            this.color = color;
            this.zeroZPosition = zeroZPosition;
        }
    }

    public int amount = 1;
    public PrefabPoolReference pool;
    public bool instantiateOnEnable = false;
    public bool worldPositionStays = true;

    [Min(0)]
    public float instantiateRadius = 0;
    /// <summary>
    /// Values of zero or below skip the Claim call entirely.
    /// </summary>
    public float claimAfter = -1;

    public bool setAsChild = false;
    public GameObjectRuntimeSet customParent;

    public FMODEvent instantiateSound;

    public InstantiationDetails[] instantiationDetails;
    
    /// <summary>
    /// Fallback when no entries are configured: no offset, no rotation, unit scale, no velocity and
    /// no colour change; being static, every instance shares it.
    /// </summary>
    public static InstantiationDetails defaultDetails = new InstantiationDetails(
        Vector3.zero, 
        Vector3.zero, 
        Vector3.one, 
        false,
        0,
        0,
        false, 
        Color.white,
        false);


    /// <summary>
    /// Wraps the index with modulo, so any non-negative index maps to an entry: with 3 entries,
    /// index 7 gives entry 1. The spawning loop repeats this selection inline rather than calling
    /// it.
    /// </summary>
    public InstantiationDetails GetDetailIndex(int i)
    {
        if (instantiationDetails.Length == 0)
        {
            return defaultDetails;
        }

        return instantiationDetails[i % instantiationDetails.Length];
    }

    #endregion Fields

    #region Methods

    private void OnEnable()
    {
        if (instantiateOnEnable)
        {
            Instantiate();
        }
    }

    /// <summary>
    /// Uses the given count but still the configured entries, cycling them as the batch loop does.
    /// </summary>
    public void InstantiateAmount(int amount)
    {
        Instantiate(amount, instantiationDetails);
    }

    [NaughtyAttributes.Button(enabledMode: EButtonEnableMode.Playmode)]
    public void Instantiate()
    {
        Instantiate(amount, instantiationDetails);
    }

    void ApplyDetails(Transform newTrans, InstantiationDetails details)
    {
        // Parent order depends on worldPositionStays. With false, the object is parented first and
        // the world pose below is then set directly. With true, parenting waits until after
        // placement, so the computed world pose is kept and local values are derived from it.
        if (setAsChild && !worldPositionStays)
        {
            Transform t = transform;

            // If the runtime set yields null, this transform stays the parent.
            if (customParent != null && customParent.getOne() != null)
            {
                t = customParent.getOne().transform;
            }

            newTrans.SetParent(t, worldPositionStays);
        }

        // Set position and rotation
        Vector3 position = transform.position + details.offset + (Vector3)UnityEngine.Random.insideUnitCircle * instantiateRadius;

        // The random spread from insideUnitCircle lies in XY only, so z comes from this transform
        // and the offset unless zeroZPosition flattens it to 0.
        if (details.zeroZPosition)
        {
            position.z = 0;
        }

        // Rotation adds Euler angles, so a rotationOffset of (0,0,90) turns the spawn a further 90
        // degrees about z relative to this object.
        newTrans.SetPositionAndRotation(position, Quaternion.Euler(transform.rotation.eulerAngles + details.rotationOffset));
        
        // Set scale
        if(details.scale == Vector3.zero)
        {
            // A zero scale is treated as unset and replaced with one; the replacement is written
            // into the entry itself, so that entry stays at one for later spawns.
            details.scale = Vector3.one;
        }

        newTrans.localScale = details.scale;

        if (setAsChild && worldPositionStays)
        {
            Transform t = transform;

            if (customParent != null && customParent.getOne() != null)
            {
                t = customParent.getOne().transform;
            }

            newTrans.SetParent(t, worldPositionStays);
        }

        if (details.setVelocity)
        {
            // Builds the launch vector by turning Vector2.right by velocityAngle and scaling by
            // velocity, so a velocity of 0 yields a zero vector.
            Vector2 velocityVector = Vector2.right.Rotate(details.velocityAngle) * details.velocity;

            CharacterActor actor = newTrans.GetComponent<CharacterActor>();

            if (actor != null)
            {
                // Character actors get their velocity through the actor; only objects without one
                // fall through to the plain Rigidbody2D branch.
                actor.Velocity = velocityVector;
                actor.ForceNotGrounded(5);

                if (details.setAIPatrolDirection)
                {
                    AIPatrolBehaviour ai = actor.CharacterBrain.gameObject.GetComponent<AIPatrolBehaviour>();

                    if (ai != null)
                    {
                        // Patrol direction follows the sign of the launch's x: negative means
                        // left, zero or positive means right.
                        AIPatrolBehaviour.Direction newDirection =  AIPatrolBehaviour.Direction.right;

                        if(velocityVector.x < 0)
                        {
                            newDirection = AIPatrolBehaviour.Direction.left;
                        }

                        ai.startDirection = newDirection;
                        ai.setDirection(newDirection);
                    }
                }
            }
            else
            {
                Rigidbody2D body = newTrans.GetComponent<Rigidbody2D>();

                if (body != null)
                {
                    body.velocity = velocityVector;
                }
            }
        }

        if (details.setColor)
        {
            SpriteRenderer spriteRenderer = newTrans.GetComponent<SpriteRenderer>();

            if (spriteRenderer != null)
            {
                spriteRenderer.color = details.color;
            }
        }
    }

    /// <summary>
    /// Single-spawn path: uses the given entry as is and plays no sound, unlike the batch overload.
    /// </summary>
    public void Instantiate(InstantiationDetails details)
    {
        PrefabPool prefabPool = pool.getPrefabPool();
        Transform newTrans = prefabPool.GetPrefab(true).transform;

        if (claimAfter > 0)
        {
            prefabPool.Claim(newTrans.gameObject, claimAfter);
        }

        ApplyDetails(newTrans, details);
    }

    public void Instantiate(int amount,InstantiationDetails[] detailsList)
    {
        // The sound plays once per batch, even when amount is zero.
        FMODExtensions.PlayOneShot(instantiateSound.Event,transform, instantiateSound.Params);

        PrefabPool prefabPool = pool.getPrefabPool();

        for (int i = 0; i < amount; i++)
        {
            Transform newTrans = prefabPool.GetPrefab(true).transform;
            // Entries repeat in order: amount 5 with 2 entries uses 0, 1, 0, 1, 0.
            InstantiationDetails details = detailsList.Length > 0 ? detailsList[i % detailsList.Length] : defaultDetails;

            if (claimAfter > 0)
            {
                prefabPool.Claim(newTrans.gameObject, claimAfter);
            }

            ApplyDetails(newTrans, details);
        }
    }

    #endregion Methods
}
