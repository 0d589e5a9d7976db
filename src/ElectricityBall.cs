/*
 * A pooled ball that travels along path waypoints at Speed and returns itself to PrefabPool after
 * the last one. When it comes within 0.3 units of its collidesWith partner, both are flagged as
 * collided, the partner is recycled, and this ball grows over growTime, fades out and is recycled.
 * OnEnable resets the waypoint index, size and visuals for each reuse, and OnDisable hides the
 * ball and stops its sound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Utils;
using UnityEngine;

public class ElectricityBall : MonoBehaviour
{
    public float Speed;
    public float growTime = 3f;
    public float maxSize = 3f;
    public float baseSize = 2f;
    public float spriteScale = 1f;
    public AnimationCurve ballGrowCurve;

    /// <summary>
    /// path and collidesWith are not serialized, so they must be assigned on each spawn. A null
    /// path leaves the ball standing still.
    /// </summary>
    [NonSerialized]
    public List<Transform> path;
    [NonSerialized]
    public ElectricityBall collidesWith;

    int pathIndex;
    bool collided;

    public CircleCollider2D CircleCollider;

    public ParticleSystem ballParticles;
    public PoolInstantiator splashes;
    public SpriteRenderer ballBaseSprite;
    public SpriteRenderer ballSecondarySprite;

    protected FMODEventPlayer soundPlayer;
    public FMODUnity.EventReference moving;
    public FMODUnity.EventReference grow;

    void Start()
    {

    }

    protected void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    void OnEnable()
    {
        pathIndex = 0;
        setBallTo(true);
        setBallSizeTo(baseSize);
        collided = false;
        soundPlayer.Play(moving, transform);
    }
    void OnDisable()
    {
        pathIndex = 0;
        setBallTo(false);
        soundPlayer.Stop(moving);
    }

    /// <summary>
    /// Size follows ballGrowCurve from baseSize toward maxSize. With rateScale 2, size 3 gives an
    /// emission of 17 × 3 × 2 = 102 particles per second.
    /// </summary>
    IEnumerator ballGrow()
    {
        float spent = 0f;
        grow.PlayOneShot(transform);
        // The loop exits only after spent exceeds growTime, so the last frame's percent can be
        // slightly above 1.
        while (spent <= growTime)
        {
            spent += Time.deltaTime;
            float percent = spent / growTime;
            setBallSizeTo(Mathf.Lerp(baseSize, maxSize, ballGrowCurve.Evaluate(percent)), 2f);

            yield return null;
        }
        ballParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        float destroyTime = 0.25f;
        ballSecondarySprite.DOFade(0, destroyTime);
        ballBaseSprite.DOFade(0, destroyTime);
        // The pool delay matches the 0.25 s fade, so the ball is recycled once it becomes
        // invisible.
        PrefabPool.CollectPrefab(gameObject, destroyTime);
    }

    void Update()
    {
        if (collided)
        {
            return;
        }

        // Setting the partner's collided flag stops it from detecting the same meeting, so only
        // one ball grows.
        if (collidesWith != null && Vector3.Distance(collidesWith.transform.position, transform.position) < 0.3f)
        {
            collided = true;
            collidesWith.collided = true;
            soundPlayer.Stop(moving);
            PrefabPool.CollectPrefab(collidesWith.gameObject);
            StartCoroutine(ballGrow());
            splashes.Instantiate();
        }
        if (path == null)
        {
            return;
        }
        // An empty path also lands here, so such a ball is recycled on its first Update.
        if (pathIndex >= path.Count)
        {
            PrefabPool.CollectPrefab(gameObject);
            return;
        }
        var goal = path[pathIndex];
        // Within 0.1 units the ball does not move this frame. It only advances the index, and the
        // next waypoint is chased on the following frame.
        if (Vector3.Distance(goal.position, transform.position) > 0.1f)
        {
            transform.position = Vector3.MoveTowards(transform.position, goal.position, Speed * Time.deltaTime);
        }
        else
        {
            pathIndex++;
        }
    }

    void setBallTo(bool enabled)
    {
        CircleCollider.enabled = enabled;
        ballBaseSprite.enabled = enabled;
        ballSecondarySprite.enabled = enabled;
        ballSecondarySprite.color = ballSecondarySprite.color.withAlpha(enabled ? 1 : 0);
        ballBaseSprite.color = ballBaseSprite.color.withAlpha(enabled ? 1 : 0);
        if (enabled)
        {
            ballParticles.Play();
        }
        else
        {
            ballParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    void setBallSizeTo(float size, float rateScale = 1f)
    {
        // size is the collider's diameter but the particle shape's radius, so the particles spread
        // twice as far as the collider reaches.
        CircleCollider.radius = size / 2f;
        ballBaseSprite.transform.localScale = Vector2.one * size * spriteScale;
        var emission = ballParticles.emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(17f * size * rateScale);
        var shape = ballParticles.shape;
        shape.radius = size;
    }
}
