using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class EnemyBell : MonoBehaviour
{
    public float ringTime = 5f;
    public float EffectReach = 7.5f;
    public float EffectRepelDistance = 6.5f;
    public UnityEvent OnStartRing;
    public UnityEvent OnStopRing;
    public GameObjectGameEvent startRingEvent;
    public GameObjectGameEvent stopRingEvent;
    public bool ringing;
    public bool KillBell;
    public bool isHitEnabled;
    public GrabControl grabControl;

    public TweenControl YawControl;
    int coroutineIndex;
    bool forever;
    
    public static List<EnemyBell> ringingBells = new List<EnemyBell>();

        
    void Awake()
    {
        SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
    }

    private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ringingBells = new List<EnemyBell>();
    }

    public void GrabbedStart()
    {
        if (ringing)
        {
            ReachedEnd();
        }
    }

    public void ReachedEnd()
    {
        forever = true;
        StartRinging();
    }

    public void GrabbedStop()
    {
        if (ringing)
        {
            forever = false;
            StartRinging();
        }
    }

    public void StartRinging()
    {
        StartCoroutine(StartRingingCoroutine());
    }

    protected void OnDisable()
    {
        OnStopRing.Invoke();
        if (!isHitEnabled)
        {
            grabControl?.goBackwardInstant();
            grabControl?.ForceStartPosition();
        }

        if (isHitEnabled)
        {
            YawControl?.GoBackwardInstant();
            YawControl?.ForceStartPosition();
        }
        stopRingEvent.Raise(this, default(EventScope), gameObject);
        ringingBells.Remove(this);
        ringing = false;
    }

    public IEnumerator StartRingingCoroutine()
    {
        if (!ringingBells.Contains(this))
        {
            ringingBells.Add(this);
        }
        coroutineIndex++;
        var index = coroutineIndex;
        if (!ringing)
        {
            OnStartRing.Invoke();
            startRingEvent.Raise(this, default(EventScope), gameObject);
            if (isHitEnabled)
            {
                YawControl.GoForward();
            }
        }
        ringing = true;
        do
        {
            yield return new WaitForSeconds(ringTime);
        }
        while (!isHitEnabled && forever && index == coroutineIndex);
        if (index == coroutineIndex)
        {
            OnStopRing.Invoke();
            if (!isHitEnabled)
            {
                grabControl.goBackward();
            }

            if (isHitEnabled)
            {
                YawControl.GoBackward();
            }
            stopRingEvent.Raise(this, default(EventScope), gameObject);
            ringingBells.Remove(this);
            ringing = false;
        }
    }
}
