/*
 * Receives Timeline notifications and, for active FMOD signals, either raises the signal's
 * wrapping game event or plays its FMOD event as a one-shot at a resolved anchor. The director is
 * assigned or found on this object or its ancestors in Awake and Reset. It supplies the resolver
 * that turns the signal's exposed anchor reference into a transform; that resolver is fetched on
 * the first notification and then cached.
 */
using UnityEngine;
using UnityEngine.Playables;

public class FMODSignalRouter : MonoBehaviour, INotificationReceiver 
{
    public PlayableDirector director;
    IExposedPropertyTable table;

    void Awake()
    {
        if (director == null)
        {
            director = FindComponentInAncestors();
            if (director == null)
                Debug.LogWarning("The router wont be able to resolve the anchor of the signals because the director is null.");
        }
    }
    private void Reset()
    {
        if (director == null)
        {
            director = FindComponentInAncestors();
        }
    }

    /// <summary>
    /// Walks from this object up through its parents and returns the first PlayableDirector found,
    /// or null if none has one.
    /// </summary>
    public PlayableDirector FindComponentInAncestors()
    {
        PlayableDirector foundComponent = null;
        Transform currentTransform = gameObject.transform;
        bool foundOnce = false;
        while(!foundOnce && currentTransform != null)
        {
            foundComponent = currentTransform.gameObject.GetComponent<PlayableDirector>();
            foundOnce = (foundComponent != null);
            currentTransform = currentTransform.transform.parent;
            
        }
        return foundComponent;
    }
    
    public void OnNotify(Playable origin, INotification notification, object context)
    {
        FMODSignal signal;
        if ((signal = notification as FMODSignal) != null)
        {
            if (signal.active)
            {
                if (table == null && director != null)
                    table = director.playableGraph.GetResolver();
                // Without a resolver the anchor falls back to the director's transform, or to null
                // when there is no director either.
                Transform anchor = table == null ? director?.transform : signal.Anchor.Resolve(table);

                if (signal.WrapEventIn != null)
                {
                    signal.WrapEventIn.Raise(this, DV.Events.EventScope.Everywhere, signal.FMODEvent, anchor?.gameObject);
                }
                else
                {
                    // With no anchor the one-shot is played without a position transform.
                    if (anchor != null)
                        signal.FMODEvent.Event.PlayOneShot(anchor.transform);
                    else
                        signal.FMODEvent.Event.PlayOneShot();
                }
            }
        }
    }
}
