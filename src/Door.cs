/*
 * Moves or rotates doorBody between a closed and an open pose with one reusable DOTween tween, and
 * tracks progress in currentState. Each public command first calls Start, which builds the tween
 * the first time, and then goes through GoToState. GoToState plays the tween forward or backward,
 * mirrors it on the alsoControl tweens, drives sound, particles and shake, and fires the
 * UnityEvents and Action callbacks. Opening runs through a coroutine that can wait openDelay
 * before moving. When the tween finishes a step, TweenCompleted turns the in-progress state into
 * Open or Closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Playables;
using DV;

public class Door : MonoBehaviour
{
    /// <summary>
    /// Paused is only entered while the door is moving, from Closing or Oppening, because Pause
    /// ignores Open and Closed.
    /// </summary>
    [Serializable]
    public enum State
    {
        Open,
        Closing,
        Closed,
        Oppening,
        Paused
    }

    /// <summary>
    /// startState is only read in Start (and in DoorAnimation's Start), so this affects the initial
    /// pose only if it is called before Start has run.
    /// </summary>
    public void SetStartStateOpen(bool open)
    {
        if (open)
        {
            startState = State.Open;
        }
        else
        {
            startState = State.Closed;
        }
    }

    public State startState = State.Closed;
    /// <summary>
    /// GoToState assigns this last, after its switch, so each case can still compare against the
    /// state being left.
    /// </summary>
    public State currentState { get; private set; }
    [Header("Open Movement")]
    public float duration = 1.5f;
    public float openDelay;
    public Ease easing = Ease.Linear;
    public bool differentCloseEasing;
    public Ease easingClose = Ease.Linear;
    public bool rotationDoor;
    /// <summary>
    /// Both the move and the rotation are relative, so (0, 4) opens the door 4 units up from
    /// wherever doorBody sits when Start builds the tween.
    /// </summary>
    public Vector2 displacement = new Vector2(0f, 4f);
    public float rotation = -90f;
    [Header("Sound")]
    public FMODUnity.EventReference movingSound;
    public bool allowSkipSounds;
    [Header("Visuals")]
    public ParticleSystem openingParticles;
    public ParticleSystem closedParticles;
    public ShakeTransform movingShake;
    public List<DOTweenAnimation> alsoControl;
    [Space]
    public float CloseSpeedMultiplier = 1;
    public float OpenSpeedMultiplier = 1;

    /// <summary>
    /// Added in Awake as a component on this GameObject, so every Door has its own player for
    /// movingSound.
    /// </summary>
    FMODEventPlayer soundPlayer;

    private void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
        soundPlayer.allowSkipSounds = allowSkipSounds;
    }

    /// <summary>
    /// From Closing or Paused this reverses or resumes the door. It is a no-op if the door is
    /// already open or opening.
    /// </summary>
    public void Open()
    {
        if (!started)
        {
            Start();
        }

        if (currentState != State.Open && currentState != State.Oppening)
        {
            GoToState(State.Oppening);
        }
    }

    public void Close()
    {
        if (!started)
        {
            Start();
        }
        if (currentState != State.Closed && currentState != State.Closing)
        {
            GoToState(State.Closing);
        }
    }

    /// <summary>
    /// Bypasses GoToState, so of the callbacks only onCloseInstant fires, and sound, particles and
    /// shake are left as they are.
    /// </summary>
    public void CloseInstant()
    {
        if (!started)
        {
            Start();
        }
        currentState = State.Closed;
        tween.Rewind();
        onCloseInstant.Invoke();
        for (int i = 0; i < alsoControl.Count; i++)
        {
            alsoControl[i].tween.Rewind();
        }
    }

    /// <summary>
    /// Mirror of CloseInstant. It completes the tween to the open pose and fires only
    /// onOpenInstant.
    /// </summary>
    public void OpenInstant()
    {
        if (!started)
        {
            Start();
        }
        currentState = State.Open;
        tween.Complete();
        onOpenInstant.Invoke();
        for (int i = 0; i < alsoControl.Count; i++)
        {
            alsoControl[i].tween.Complete();
        }
    }

    /// <summary>
    /// Paused and Oppening count as not closed, so a door that is paused or opening will close. A
    /// door that is Closed or Closing will open.
    /// </summary>
    public void Toggle()
    {
        if (!started)
        {
            Start();
        }
        if (currentState != State.Closed && currentState != State.Closing)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    /// <summary>
    /// Acts only on a door at rest, so calls made while the door is moving or paused are ignored.
    /// </summary>
    public void ToggleIfFinished()
    {
        if (!started)
        {
            Start();
        }

        if (currentState == State.Closed)
        {
            Open();
        }
        else if (currentState == State.Open)
        {
            Close();
        }
    }

    /// <summary>
    /// GoToState returns early on Paused to Paused, so this only has an effect while the door is
    /// Closing or Oppening.
    /// </summary>
    public void Pause()
    {
        if (!started)
        {
            Start();
        }
        if (currentState != State.Open && currentState != State.Closed)
        {
            GoToState(State.Paused);
        }
    }

    private void GoToState(State state)
    {
        if (!started)
        {
            Start();
        }
        // Repeated requests for the current state do nothing, so callbacks and sounds are not
        // fired twice.
        if (currentState == state)
        {
            return;
        }

        switch (state)
        {
            case State.Paused:
                {
                    tween.Pause();
                    for (int i = 0; i < alsoControl.Count; i++)
                    {
                        alsoControl[i].tween.Pause();
                    }
                    soundPlayer.Stop(movingSound);
                    // Cancels a StartOpenDelayed that is still waiting, so a door paused during
                    // openDelay does not begin moving later.
                    StopAllCoroutines();

                    if (openingParticles != null)
                    {
                        openingParticles.Stop();
                    }

                    if (movingShake != null)
                    {
                        movingShake.enabled = false;
                    }

                    break;
                }
            // Reached from TweenCompleted at the end of a close, or from Closing when the door had
            // not moved yet.
            case State.Closed:
                {
                    StopAllCoroutines();
                    tween.Rewind();
                    for (int i = 0; i < alsoControl.Count; i++)
                    {
                        alsoControl[i].tween.Rewind();
                    }
                    onClosed.Invoke();
                    soundPlayer.Stop(movingSound);
                    OnReachedClosed?.Invoke();

                    if (closedParticles != null)
                    {
                        closedParticles.Play();
                    }

                    if (openingParticles != null)
                    {
                        openingParticles.Stop();
                    }
                    if (movingShake != null)
                    {
                        movingShake.enabled = false;
                    }
                    break;
                }
            case State.Closing:
                {
                    // A closed door ignores Close. Without this check it would replay the backward
                    // tween and restart the moving sound.
                    if (currentState == State.Closed)
                    {
                        return;
                    }

                    StopAllCoroutines();

                    // A delayed open that has not moved the door yet leaves it closed.
                    if (tween != null && tween.Elapsed() <= 0f)
                    {
                        // The recursive call sets currentState to Closed, and the return skips the
                        // outer assignment, so the state stays Closed instead of Closing.
                        GoToState(State.Closed);
                        return;
                    }

                    if (tween != null)
                    {
                        for (int i = 0; i < alsoControl.Count; i++)
                        {
                            alsoControl[i].tween.timeScale = CloseSpeedMultiplier;
                            alsoControl[i].tween.PlayBackwards();
                        }
                        tween.timeScale = CloseSpeedMultiplier;
                        if (differentCloseEasing)
                        {
                            // easingClose stays on the tween until StartOpenDelayed sets easing
                            // again before the next open.
                            tween.SetEase(easingClose);
                        }
                        tween.PlayBackwards();
                        soundPlayer.Play(movingSound, transform);
                        if (movingShake != null)
                        {
                            movingShake.enabled = true;
                        }
                        if (openingParticles != null)
                        {
                            openingParticles.Stop();
                        }

                        // Start callbacks fire only when closing begins from rest or from a pause.
                        // Reversing a door that is still opening fires no OnCloseStart.
                        if (currentState == State.Open || currentState == State.Paused)
                        {
                            onClosingStart.Invoke();
                            OnCloseStart?.Invoke();
                        }
                    }

                    break;
                }
            case State.Open:
                {
                    tween.Complete();
                    for (int i = 0; i < alsoControl.Count; i++)
                    {
                        alsoControl[i].tween.Complete();
                    }
                    onOpen.Invoke();
                    OnReachedOpen?.Invoke();
                    soundPlayer.Stop(movingSound);
                    StopAllCoroutines();
                    if (movingShake != null)
                    {
                        movingShake.enabled = false;
                    }
                    if (openingParticles != null)
                    {
                        openingParticles.Stop();
                    }
                    break;
                }
            case State.Oppening:
                {
                    // From Closing the door reverses. Sound, shake and particles restart only once
                    // StartOpenDelayed runs.
                    if (currentState == State.Open)
                    {
                        return;
                    }

                    if (tween != null)
                    {
                        // As in Closing, the start callbacks fire only when opening begins from
                        // Closed or Paused. They fire immediately, even if openDelay holds the
                        // motion back.
                        if (currentState == State.Closed || currentState == State.Paused)
                        {
                            onOppeningStart.Invoke();
                            OnOpenStart?.Invoke();
                        }
                        StartCoroutine(StartOpenDelayed());
                    }
                    break;
                }
        }
        currentState = state;
    }

    /// <summary>
    /// When the door opens from Closed, the tween stays rewound during the wait. A Close that
    /// arrives in that window passes the Elapsed check and snaps straight to Closed.
    /// </summary>
    IEnumerator StartOpenDelayed()
    {
        if (openDelay > 0)
        {
            yield return new WaitForSeconds(openDelay);
        }
        soundPlayer.Play(movingSound, transform);
        for (int i = 0; i < alsoControl.Count; i++)
        {
            alsoControl[i].tween.timeScale = OpenSpeedMultiplier;
            alsoControl[i].tween.PlayForward();
        }
        tween.timeScale = OpenSpeedMultiplier;
        // Easing is set again on each open, because Closing may have swapped in easingClose.
        tween.SetEase(easing);
        tween.PlayForward();

        if (openingParticles != null)
        {
            openingParticles.Play();
        }

        if (movingShake != null)
        {
            movingShake.enabled = true;
        }
    }

    /// <summary>
    /// Built once in Start with SetAutoKill(false), so it survives reaching either end and can be
    /// played forward and backward repeatedly.
    /// </summary>
    Tween tween;
    [Space]
    [Button(typeof(Door), "Open", "")]
    [Button(typeof(Door), "Close", "")]
    public Rigidbody2D doorBody;

    public UnityEngine.Events.UnityEvent onClosingStart;
    public UnityEngine.Events.UnityEvent onClosed;
    public UnityEngine.Events.UnityEvent onCloseInstant;
    public UnityEngine.Events.UnityEvent onOppeningStart;
    public UnityEngine.Events.UnityEvent onOpen;
    public UnityEngine.Events.UnityEvent onOpenInstant;

    /// <summary>
    /// Plain C# counterparts of the UnityEvents, invoked with null checks. DoorAnimation subscribes
    /// to OnOpenStart and OnCloseStart.
    /// </summary>
    public Action OnReachedClosed;
    public Action OnReachedOpen;
    public Action OnCloseStart;
    public Action OnOpenStart;

    /// <summary>
    /// Guards the lazy setup, so the tween is created once whether Unity or a public command calls
    /// Start first.
    /// </summary>
    bool started;

    void Start()
    {
        if (started)
        {
            return;
        }
        started = true;
        

        if (rotationDoor)
        {
            // The rotation is relative to doorBody's current local Z rotation, so the pose the
            // door has at Start becomes the closed end of the tween.
            tween = doorBody.transform.DOLocalRotate(new Vector3(0, 0, rotation), duration, RotateMode.Fast).SetRelative(true).SetEase(easing).SetAutoKill(false);

        }
        else
        {
            tween = doorBody.transform.DOLocalMove(displacement, duration, false).SetRelative(true).SetEase(easing).SetAutoKill(false);
        }

        // The transient states are snapped to the nearest resting pose: Closing and Paused become
        // Closed, and Oppening becomes Open.
        switch (startState)
        {
            case State.Closing:
            case State.Closed:
            case State.Paused:
                tween.Rewind();
                for (int i = 0; i < alsoControl.Count; i++)
                {
                    // Each alsoControl tween is created here, before it is snapped, because the
                    // instant and GoToState paths use alsoControl[i].tween directly.
                    alsoControl[i].CreateTween(false, false);
                    alsoControl[i].tween.Rewind();
                }
                currentState = State.Closed;
                onCloseInstant.Invoke();
                break;
            case State.Open:
            case State.Oppening:
                tween.Complete();
                for (int i = 0; i < alsoControl.Count; i++)
                {
                    alsoControl[i].CreateTween(false, false);
                    alsoControl[i].tween.Complete();
                }
                currentState = State.Open;
                onOpenInstant.Invoke();
                break;
        }

        // Registered after the initial snap, so snapping to the start pose does not route through
        // TweenCompleted.
        tween.OnStepComplete(TweenCompleted);
    }

    /// <summary>
    /// Maps the state the door was moving in to its resting state. Paused has no case, so a
    /// completion while paused is ignored.
    /// </summary>
    void TweenCompleted()
    {
        switch (currentState)
        {
            case State.Closing:
            case State.Closed:
                GoToState(State.Closed);
                break;
            case State.Open:
            case State.Oppening:
                GoToState(State.Open);
                break;
        }
    }
}
