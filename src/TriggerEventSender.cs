/*
 * Forwards the detector's enter and exit reports as a void game event in the chosen scope, passing
 * the collider's GameObject, with each direction gated by its flag.
 */
using UnityEngine;
using DV.Events;

public class TriggerEventSender : MonoBehaviour
{
    public TriggerDetector detector;
    public VoidGameEvent voidGameEvent;
    public bool triggerOnEnter = true;
    public bool triggerOnExit;
    public EventScope eventScope;

    /// <summary>
    /// Handlers are attached only while enabled and are removed in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        detector.OnEnterAction += OnEnter;
        detector.OnExitAction += OnExit;
    }

    private void OnDisable()
    {
        detector.OnEnterAction -= OnEnter;
        detector.OnExitAction -= OnExit;
    }

    private void OnEnter(Collider2D collider)
    {
        if (triggerOnEnter)
            voidGameEvent.Raise(this, eventScope, collider.gameObject);
    }

    private void OnExit(Collider2D collider)
    {
        if(triggerOnExit)
           voidGameEvent.Raise(this, eventScope, collider.gameObject);

    }
}
