/*
 * Casts a beam along the object's right axis each frame, stops it at the nearer of the first hits
 * of two edge rays, and sizes a trigger collider, sprites, masks and particle systems to that
 * length. When the hit object changes, it raises rayExitedEvent for the old object and
 * rayCollidedEvent for the new one. It plays impact particles with a looping hit sound unless the
 * new object is tagged RayReciever. Disabling collapses the beam, disables the collider and raises
 * the exit event; enabling only turns the collider back on, and the next Update rebuilds the rest.
 */
using DV.Events;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.Utilities;
using UnityEngine;

public class LighthouseRay : MonoBehaviour
{
    [SerializeField]
    protected LayerMask layerMask = 0;
    /// <summary>
    /// An alpha of 0 means no override, and Awake then uses the shared static color.
    /// </summary>
    public Color OverrideColor = new Color(0,0,0,0);
    public static Color color = new Color(1f, 0.89f, 0.35f, 0.67f);
    public bool hitTriggers = false;

    public float maxDistance = 2000;
    float height = 0.65f;

    public BoxCollider2D rayCollider;
    public VoidGameEvent rayCollidedEvent;
    public VoidGameEvent rayExitedEvent;
    public SpriteRenderer raySprite;
    public Transform raySpriteMask;
    public Transform raySpriteMask2;
    public ParticleSystem rayParticles;
    public ParticleSystem rayBodyElectricityParticles;
    public ParticleSystem rayBodyLinesParticles;

    /// <summary>
    /// This buffer is shared by both raycasts, so each first hit is copied out before the next cast
    /// overwrites it.
    /// </summary>
    private RaycastHit2D[] results = new RaycastHit2D[5];
    public EventReference hitSound;
    private FMODEventPlayer soundPlayer;
    private Lightbug.Utilities.HitInfoFilter obstacleHitInfoFilter;
    ContactFilter2D filter;

    GameObject lastObject = null;

    void Awake()
    {
        // The player must exist before the OnDisable call below, which stops hitSound on it.
        soundPlayer = this.gameObject.AddComponent<FMODEventPlayer>();
        // Reused here to start from the collapsed state: zero-length beam, disabled collider, and
        // stopped particles and sound.
        OnDisable();
        if (OverrideColor.a == 0f)
        {
            raySprite.color = color;
        } else
        {
            raySprite.color = OverrideColor;
        }

        filter = new ContactFilter2D
        {
            useTriggers = hitTriggers,
            layerMask = layerMask,
            useLayerMask = true
        };
    }

    void OnEnable()
    {
        rayCollider.enabled = true;
    }

    public void OnVisible()
    {
        if (RaySoundTracker.Instance != null)
        {
            RaySoundTracker.Instance.AddVisible(this);
        }
    }

    public void OnHidden()
    {
        if (RaySoundTracker.Instance != null)
        {
            RaySoundTracker.Instance.RemoveVisible(this);
        }
    }

    void OnDisable()
    {
        rayCollider.offset = new Vector2(rayCollider.size.x / 2, 0);

        SetupRayLength(0f);
        rayCollider.size = new Vector2(0.001f, height);
        rayCollider.enabled = false;

        if (lastObject != null)
        {
            rayExitedEvent.Raise(this, EventScope.CHAPTER, lastObject);
        }
        lastObject = null;

        rayParticles.Stop();
        soundPlayer.Stop(hitSound);
    }

    void Update()
    {
        // Two rays run along the beam's top and bottom edges, each half of height from the centre,
        // so an object that clips only one edge still stops the beam.
        int topHitsCount = Physics2D.Raycast(transform.position + transform.up * height / 2, transform.right, filter, results, maxDistance);
        RaycastHit2D topHit1 = new RaycastHit2D();
        if (topHitsCount > 0)
        {
            topHit1 = results[0];
        }

        int lowHitsCount = Physics2D.Raycast(transform.position - transform.up * height / 2, transform.right, filter, results, maxDistance);
        RaycastHit2D lowHit1 = new RaycastHit2D();
        if (lowHitsCount > 0)
        {
            lowHit1 = results[0];
        }

        RaycastHit2D hit;
        // Picks the closer edge hit. If neither ray hits, topHit1 is still the default struct, and
        // its null collider is handled below.
        if (lowHitsCount > 0 && topHitsCount > 0)
        {
            hit = (lowHit1.distance < topHit1.distance) ? lowHit1 : topHit1;
        } 
        else if (lowHitsCount == 0)
        {
            hit = topHit1;
        } else
        {
            hit = lowHit1;
        }


        if (hit.collider != null)
        {
            // Events and particle changes happen only when the target changes; staying on the same
            // object raises nothing.
            if (lastObject != hit.collider.gameObject)
            {
                if (lastObject != null)
                {
                    rayExitedEvent.Raise(this, EventScope.CHAPTER, lastObject);
                }
                lastObject = hit.collider.gameObject;
                rayCollidedEvent.Raise(this, EventScope.CHAPTER, lastObject);


                if (!TagManager.isTaggedWith(hit.collider.gameObject, CustomTags.RayReciever))
                {
                    if (!rayParticles.isPlaying)
                    {
                        rayParticles.Play();
                        soundPlayer.Play(hitSound, rayParticles.transform, true);
                    }
                } else
                {
                    if (rayParticles.isPlaying)
                    {
                        rayParticles.Stop();
                        soundPlayer.Stop(hitSound);
                    }
                }
            }
        } else 
        {
            if (lastObject != null)
            {
                rayExitedEvent.Raise(this, EventScope.CHAPTER, lastObject);
            }
            lastObject = null;

            if (rayParticles.isPlaying)
            {
                rayParticles.Stop();
                soundPlayer.Stop(hitSound);
            }
        }

        if (lastObject == null)
        {
            rayCollider.size = new Vector2(maxDistance, height);

            rayParticles.transform.position = transform.position + transform.right * maxDistance;

            SetupRayLength(maxDistance);
        } else
        {
            // The collider reaches 0.3 past the hit point while the visuals stop at it; for
            // example, a hit at 10 gives a collider size of 10.3.
            rayCollider.size = new Vector2(hit.distance + .3f, height);

            rayParticles.transform.position = transform.position + transform.right * hit.distance;
            // Turns the impact particles to face back against the hit surface normal, with the
            // angle measured from the parent's right axis.
            rayParticles.transform.localRotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(rayParticles.transform.parent.right, -hit.normal));

            SetupRayLength(hit.distance);
        }

        // Using half the width as the offset makes the box start at the origin and extend forward;
        // for a size of 10.3, the centre sits at 5.15.
        rayCollider.offset = new Vector2(rayCollider.size.x / 2, 0);
    }

    public void SetupRayLength(float lenght)
    {
        // Scales the beam sprite and both masks along x to the length; the second mask uses a
        // fixed height of 1.3 instead of height.
        raySprite.transform.localScale = new Vector3(lenght, height, 1);
        raySpriteMask.transform.localScale = new Vector3(lenght, height, 1);
        raySpriteMask2.transform.localScale = new Vector3(lenght, 1.3f, 1);
        raySprite.enabled = (lenght > 0);

        if (lenght > 0)
        {
            if (!rayBodyElectricityParticles.isPlaying)
            {
                rayBodyElectricityParticles.Play();
            }
            if (!rayBodyLinesParticles.isPlaying)
            {
                rayBodyLinesParticles.Play();
            }

            {
                var main = rayBodyElectricityParticles.emission;
                // Emission scales with length at 2 particles per unit per second, so a 10-unit
                // beam emits 20.
                main.rateOverTime = new ParticleSystem.MinMaxCurve(2 * lenght);
            }
            {
                var main = rayBodyElectricityParticles.shape;
                main.position = new Vector3(lenght / 2, 0, 0);
                main.scale = new Vector3(lenght, 1, 1);
            }
            {
                var main = rayBodyLinesParticles.main;
                // Line particle lifetime grows with length: a 20-unit beam gives 0.425 s, and the
                // full 2000 gives 42.5 s.
                main.startLifetime = new ParticleSystem.MinMaxCurve(lenght / 20f * 0.425f);
            }
        }
        else
        {
            // At zero length the sprite is hidden above and both body particle systems stop.
            if (rayBodyElectricityParticles.isPlaying)
            {
                rayBodyElectricityParticles.Stop();
            }
            if (rayBodyLinesParticles.isPlaying)
            {
                rayBodyLinesParticles.Stop();
            }
        }
    }
}
