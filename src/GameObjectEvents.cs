/*
 * Forwards Unity's Awake, Start, OnEnable and OnDisable calls to UnityEvents set in the inspector,
 * and can fire OnStart again on later enables.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectEvents : MonoBehaviour
{
    public UnityEvent OnEnableEvent;
    public UnityEvent OnAwake;
    public bool OnStartIncludesNextEnables;
    public UnityEvent OnStart;
    public UnityEvent OnDisableEvent;
    private bool started;

    private void Start()
    {
        OnStart.Invoke();
        started = true;
    }

    private void OnEnable()
    {
        OnEnableEvent.Invoke();
        // started is set only after the first Start, so the OnEnable that comes before it never
        // repeats OnStart.
        if (started && OnStartIncludesNextEnables)
        {
            OnStart.Invoke();
        }
    }

    private void Awake()
    {
        OnAwake.Invoke();
    }


    private void OnDisable()
    {
        OnDisableEvent.Invoke();
    }
}
