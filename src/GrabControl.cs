/*
 * Links a grabbable object to a list of TweenControl tweens: grabbing drives them forward, and
 * dropping sends them back, pauses them or does nothing, depending on type. The first entry in
 * Controlled is the main tween, and only its start and end notifications are relayed, both as
 * UnityEvents and as C# actions. Subscriptions are made in OnEnable and removed in OnDisable.
 * Whenever the component is enabled or disabled, grabbable must implement IGrabbable and
 * Controlled must hold at least one entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Core;

public class GrabControl : MonoBehaviour
{
    /// <summary>
    /// AlwaysFree follows every grab and drop, FreezeOnEnd ignores both once the main tween sits at
    /// End, and FreezeOnDrop pauses in place on drop.
    /// </summary>
    public enum Type { AlwaysFree, FreezeOnEnd, FreezeOnDrop }

    public Type          type        = Type.AlwaysFree;
    public MonoBehaviour grabbable;
    
    public List<TweenControl> Controlled;

    public UnityEvent onReachedEnd;
    public UnityEvent onReachedStart;

    public System.Action<GrabControl> OnReachedEnd;
    public System.Action<GrabControl> OnReachedStart;

    /// <summary>
    /// Throws if Controlled is empty, and OnEnable, OnDisable and the FreezeOnEnd checks depend on
    /// it.
    /// </summary>
    public TweenControl mainControl { get { return Controlled[0]; } }
    
    void OnEnable()
    {
        (grabbable as IGrabbable).onDropped += Dropped;
        (grabbable as IGrabbable).onGrabbed += Grabbed;

        mainControl.OnReachedStart += reachedStart;
        mainControl.OnReachedEnd += reachedEnd;
    }

    void OnDisable()
    {
        (grabbable as IGrabbable).onDropped -= Dropped;
        (grabbable as IGrabbable).onGrabbed -= Grabbed;

        mainControl.OnReachedStart -= reachedStart;
        mainControl.OnReachedEnd -= reachedEnd;
    }

    void reachedEnd()
    {
        // The UnityEvent is invoked without a null check, unlike the Action on the next line, so
        // it must be assigned.
        onReachedEnd.Invoke();
        OnReachedEnd?.Invoke(this);
    }

    void reachedStart()
    {
        onReachedStart.Invoke();
        OnReachedStart?.Invoke(this);
    }

    public void goForward()
    {
        // Iterates from last to first, so the main tween at index 0 receives each command last;
        // the other commands below use the same order.
        for (int i = Controlled.Count - 1; i >= 0; i--)
        {
            Controlled[i].GoForward();
        }
    }

    public void goForwardInstant()
    {
        for (int i = Controlled.Count - 1; i >= 0; i--)
        {
            Controlled[i].GoForwardInstant();
        }
    }

    public void ForceStartPosition()
    {
        for (int i = Controlled.Count - 1; i >= 0; i--)
        {
            Controlled[i].ForceStartPosition();
        }
    }

    public void goBackward()
    {
        for (int i = Controlled.Count - 1; i >= 0; i--)
        {
            Controlled[i].GoBackward();
        }
    }

    public void goBackwardInstant()
    {
        for (int i = Controlled.Count - 1; i >= 0; i--)
        {
            Controlled[i].GoBackwardInstant();
        }
    }

    void pause()
    {
        for (int i = Controlled.Count - 1; i >= 0; i--)
        {
            Controlled[i].Pause();
        }
    }

    void Grabbed(CharacterActor actor, IGrabbable grabbable)
    {
        switch (type)
        {
            case Type.AlwaysFree:
                goForward();
                break;

            case Type.FreezeOnDrop:
                goForward();
                break;

            case Type.FreezeOnEnd:
                // Once the main tween reports End, this branch skips the call, so the tweens stay
                // at the end for good.
                if (mainControl.currentState != TweenControl.State.End)
                {
                    goForward();
                }
                break;

            default:
                break;
        }
    }
    
    void Dropped(CharacterActor actor, IGrabbable grabbable)
    {
         switch (type)
        {
            case Type.AlwaysFree:
                goBackward();
                break;

            case Type.FreezeOnDrop:
                // Stops every tween where it is instead of reversing.
                pause();
                break;

            case Type.FreezeOnEnd:
                // Same freeze rule on drop: a handle that reached the end is not sent back.
                if (mainControl.currentState != TweenControl.State.End)
                {
                    goBackward();
                }
                break;

            default:
                break;
        }
    }
}
