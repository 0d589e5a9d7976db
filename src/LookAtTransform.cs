/*
 * Moves an eye within a circle of the given radius around its starting local position. The eye
 * looks toward a player taken from Players when that player is tracked, within minDefaultDistance
 * of referencePos and not crouched; otherwise it rests at the start position. Switching between
 * the two states plays or stops the looking loop and crossfades whiteEye and redVeins. A coroutine
 * adds a random jitter offset, the result is clamped to the circle, and SmoothDamp eases the eye
 * there using delay as the smoothing time.
 */
using System.Collections;
using DG.Tweening;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class LookAtTransform : MonoBehaviour
{   
    public float radius = 1f;
    public float delay = 1f;
    public Transform center;
    public Transform referencePos;
    public SpriteRenderer whiteEye;
    public SpriteRenderer redVeins;
    public CharacterActorRuntimeSet Players;
    public float minDefaultDistance;
    public Transform up;
    public Transform down;
    public Vector2 offsetRange = new Vector2(0.2f, 1f);
    public Vector2 offsetChangeInterval = new Vector2(0.1f, 0.4f);
    public EventReference lookingLoop;
    private FMODEventPlayer soundPlayer;
    private NormalMovement2D movementState;
    private CharacterActor lookAt;
    public bool allowSkipSounds;
    Vector2 startLocalPosition;
    Vector2 startWorldPosition;
    Vector2 refVelocity;
    public bool followingPlayer = false;
    Vector2 currentOffset = Vector2.zero;
    /// <summary>
    /// Stays zero until FollowPlayer copies offsetChangeInterval into it, so until then the flicker
    /// waits zero seconds and re-rolls the offset on every resume.
    /// </summary>
    Vector2 activeOffsetChangeInterval;

    int frame = 0;

    private bool playingSound = false;

    private void Awake()
    {
        startLocalPosition = transform.localPosition;
        soundPlayer = this.gameObject.AddComponent<FMODEventPlayer>();
        soundPlayer.allowSkipSounds = allowSkipSounds;
    }

    private void OnEnable()
    {
        currentOffset = Vector2.zero;
        StartCoroutine(offsetFlicker());
    }

    IEnumerator offsetFlicker()
    {
        while (enabled)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(activeOffsetChangeInterval.x, activeOffsetChangeInterval.y));
            // Gives a random direction with a length between offsetRange.x and offsetRange.y,
            // which is 0.2 to 1 by default.
            currentOffset = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(offsetRange.x, offsetRange.y);
        }
    }

    public void FollowPlayer()
    {
        activeOffsetChangeInterval = offsetChangeInterval;

        CharacterActor cha = Players.getOne();

        if (cha == null) 
        {
            followingPlayer = false;
        } else {
            // The movement state is looked up only when the player changes; Update reads its
            // isCrouched flag.
            if (cha != lookAt)
            {
                movementState = cha.CharacterStateController.GetState<NormalMovement2D>();
            }
            followingPlayer = true;
        }

        lookAt = cha;
    }

    void Update()
    {
        frame++;
        // The player is refreshed every 100 frames, first at frame 100, so until then lookAt is
        // null and the eye rests.
        if (frame % 100 == 0)
        {
            FollowPlayer();
        }
        Vector2 finalPosition = startLocalPosition;
        float finalDelta = delay;
        if (lookAt != null && (!followingPlayer || Vector2.Distance(lookAt.Position, referencePos.position) < minDefaultDistance) && !movementState.isCrouched)
        {
            // playingSound gates the transition, so the sound and fades start once per state
            // change rather than every frame.
            if (!playingSound)
            {
                soundPlayer.Play(lookingLoop);
                whiteEye.DOKill();
                redVeins.DOKill();
                whiteEye.DOFade(0, 0.5f);
                redVeins.DOFade(1, 0.5f);

                playingSound = true;
            }
            finalPosition = startLocalPosition + (Vector2)(lookAt.Position - center.position).normalized * radius;
            finalDelta = delay;
        } else {
            if (playingSound)
            {
                soundPlayer.Stop(lookingLoop);
                whiteEye.DOKill();
                redVeins.DOKill();
                whiteEye.DOFade(1, 0.5f);
                redVeins.DOFade(0.6f, 0.5f);

                playingSound = false;
            }
        }

        finalPosition += currentOffset;
        // Clamps the jittered target to the circle; for example, with radius 1, a look offset of
        // (1,0) plus jitter of (0.5,0) gives 1.5, which is pulled back to (1,0).
        if (Vector2.Distance(finalPosition, startLocalPosition) > radius)
        {
            finalPosition = startLocalPosition + (finalPosition - startLocalPosition).normalized * radius;
        }
        
        transform.localPosition = Vector2.SmoothDamp(transform.localPosition, finalPosition, ref refVelocity, finalDelta);
    }
}
