/*
 * Drives a burrowing worm hazard through waiting, detecting, anticipating and coming out, or
 * dying. Each change of state starts a new GoToState coroutine. After every wait, the coroutine
 * checks that currentState has not changed before moving on, so coroutines left over from earlier
 * states drop out quietly. Update does the per-frame work. In Detecting it waits for the actor
 * detector and may first move the exit point to the player's predicted position, clamped between
 * from and to. In Outside it dies on deadly harm unless inmortal is set. GoOut and GoIn let other
 * code force the worm out or back in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using FMODUnity;
using Cinemachine;
using static Cinemachine.CinemachineImpulseDefinition;

public class BigWorm : MonoBehaviour
{
    [Space]
    public bool goInAfterTimeOutside = true;
    public bool goOutUsingPlayerPosition = true;
    /// <summary>
    /// When false, Waiting never advances to Detecting by itself; only GoOut brings the worm out.
    /// </summary>
    public bool goOutOnPlayerDetected = true;

    public enum Direction
    {
        Horizontal,
        Vertical
    }
    public Direction direction;
    public Animator anim;
    public AIActorDetector actorDetector;
    public TriggerDetector harmDetector;
    public Harm2D harmArea;
    public bool inmortal = false;

    public Transform wormAnchor;
    public Transform feedbackAnchor;
    public SpriteRenderer exitPatch;
    public ParticleSystem anticipationParticles;
    public GameObject DragBlock;
    public CinemachineImpulseSource shake;

    [Header("Timmings")]
    [Range(0f, 10f)]
    public float predictExitAfter = 1f;
    [Range(0f, 10f)]
    public float anticipationTime = 1f;
    [Range(0f, 10f)]
    public float outsideTime = 5f;
    [Range(0f, 10f)]
    public float waitBetweenExits = 3f;

    [Header("Beahviour")]
    public EventReference preparingSound;
    public enum State
    {
        Detecting,
        Waiting,
        Anticipation,
        Outside,
        Die
    }

    /// <summary>
    /// Bounds of the exit point along the chosen axis; Awake swaps them if needed so that from
    /// holds the lower coordinate, which the clamps in Update take as their minimum.
    /// </summary>
    public Transform from;
    public Transform to;

    public UnityEvent OnExit;

    public State currentState;

    private FMODEventPlayer soundPlayer;

    private void Awake()
    {
        // Adds a new player component each time Awake runs.
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
        if ((direction == Direction.Horizontal && to.position.x < from.position.x) ||
            (direction == Direction.Vertical && to.position.y < from.position.y))
        {
            //Flip
            Transform t = to;
            to = from;
            from = t;
        }

        // The exit patch starts fully transparent; Outside shows it and GoIn fades it back out.
        exitPatch.color = new Color(1f, 1f, 1f, 0f);

        if(DragBlock != null)
        {
            DragBlock.gameObject.SetActive(false);
        }
    }

    protected void OnEnable()
    {
        // Every enable restarts the cycle in Waiting.
        StartCoroutine(GoToState(State.Waiting));
    }

    /// <summary>
    /// currentState is set before the first yield, so Update sees the new state in the same frame
    /// the coroutine is started.
    /// </summary>
    IEnumerator GoToState(State s)
    {
        currentState = s;

        switch (s)
        {
            case State.Waiting:
                harmArea.Harming = false;

                if (goOutOnPlayerDetected)
                {
                    // With waitBetweenExits 3, the wait lasts somewhere between 3 and 3.5 seconds.
                    yield return new WaitForSeconds(waitBetweenExits + Random.value * 0.5f);
                    if (currentState == State.Waiting)
                    {
                        StartCoroutine(GoToState(State.Detecting));
                    }
                }

                break;
            // Nothing to do here; Update polls the detector while in this state.
            case State.Detecting:
                harmArea.Harming = false;
                break;
            case State.Anticipation:
                harmArea.Harming = false;
                anticipationParticles.Play();
                soundPlayer.Play(preparingSound, wormAnchor);
                yield return new WaitForSeconds(anticipationTime);
                if (currentState == State.Anticipation)
                {
                    anticipationParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    StartCoroutine(GoToState(State.Outside));
                }
                break;
            case State.Outside:
                soundPlayer.Stop(preparingSound);
                harmArea.Harming = true;
                anim.SetTrigger("GoOut");
                OnExit.Invoke();

                exitPatch.DOKill();
                // Kills any fade still running from GoIn so the patch shows fully opaque.
                exitPatch.color = Color.white;

                if (DragBlock != null)
                {
                    DragBlock.gameObject.SetActive(true);
                }

                if(shake != null)
                {
                    shake.GenerateImpulse();
                }

                if (goInAfterTimeOutside)
                {
                    // After outsideTime the worm goes back in, unless the state changed during the
                    // wait, for example to Die.
                    yield return new WaitForSeconds(outsideTime);

                    if (currentState == State.Outside)
                    {
                        GoIn();
                    }
                }
                break;
            case State.Die:
                harmArea.Harming = false;
                anim.SetTrigger("Die");
                // The drag block stays active for 0.25 seconds after the death trigger. Nothing
                // moves the worm out of Die except OnEnable or GoOut.
                yield return new WaitForSeconds(0.25f);

                if (DragBlock != null)
                {
                    DragBlock.gameObject.SetActive(false);
                }

                break;
        }
    }

    /// <summary>
    /// Skips detection and position prediction and starts anticipation from whatever state the worm
    /// is in.
    /// </summary>
    public void GoOut()
    {
        StartCoroutine(GoToState(State.Anticipation));
    }

    public void GoIn()
    {
        // Ignored unless the worm is outside.
        if (currentState == State.Outside)
        {
            anim.SetTrigger("GoIn");
            if (DragBlock != null)
            {
                DragBlock.gameObject.SetActive(false);
            }
            // The patch stays visible for 1 second, then fades out over 0.5 seconds.
            exitPatch.DOFade(0f, 0.5f).SetDelay(1f);
            StartCoroutine(GoToState(State.Waiting));
        }
    }

    private void Update()
    {
        if(currentState == State.Detecting)
        {
            // Fires only once per detection, because starting Anticipation changes currentState in
            // this same frame.
            if (actorDetector.ActorDetected())
            {
                if (goOutUsingPlayerPosition)
                {
                    Vector2 newPos = wormAnchor.position;
                    float speedAddition;
                    switch (direction)
                    {
                        case Direction.Horizontal:
                            float xVel = actorDetector.lastDetected.Velocity.x;
                            // Example: player centre x = 4 moving at 2 with predictExitAfter 1
                            // gives 6; with from.x = 0 and to.x = 5 the clamp gives 5.
                            speedAddition = actorDetector.lastDetected.Center.x + xVel * predictExitAfter;
                            newPos = new Vector2(speedAddition, 0f);
                            newPos.x = Mathf.Clamp(newPos.x, from.position.x, to.position.x);
                            newPos.y = wormAnchor.position.y;
                            break;
                        case Direction.Vertical:
                            float yVel = actorDetector.lastDetected.Velocity.y;
                            speedAddition = actorDetector.lastDetected.Center.y + yVel * predictExitAfter;
                            newPos = new Vector2(0f, speedAddition);
                            newPos.y = Mathf.Clamp(newPos.y, from.position.y, to.position.y);
                            newPos.x = wormAnchor.position.x;
                            break;
                    }
                    
                    wormAnchor.position = newPos;
                    feedbackAnchor.position = newPos;
                }

                StartCoroutine(GoToState(State.Anticipation));
            }
        }
        else if (currentState == State.Outside && !inmortal)
        {
            // Walks the colliders inside the harm detector; any that are harming with DeadlyHit or
            // InfiniteFall send the worm to Die, which also ends this branch on later frames.
            for (int i = harmDetector.inside.Count - 1; i >= 0; i--)
            {
                if (harmDetector.inside[i].gameObject.TryGetMonoBehaviour(out Harm2D h))
                {
                    if (h.IsHarming())
                    {
                        var test = h.harmType;
                        if(test == Harm2D.HarmType.DeadlyHit || test == Harm2D.HarmType.InfiniteFall)
                        {
                            StartCoroutine(GoToState(State.Die));
                        }
                    }
                }
            }
        }
    }
}
