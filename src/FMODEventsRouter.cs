/*
 * Plays FMOD events raised through an FMODGameEvent, keeping one instance per event GUID and
 * replacing it only once it has reached the stopped state. Start subscribes the handler and the
 * scene-load callback. Each raise either updates parameters on the running instance or creates,
 * positions and starts a new one. When FollowListener is set, Update moves every instance to the
 * main audio listener each frame, and loading any scene stops and releases them all.
 */
using System.Collections.Generic;
using DV.Events;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FMODEventsRouter : MonoBehaviour
{
    private class RunningEvent
    {
        public EventInstance Instance;
        public FMODEvent.ParamReferece[] parameters;
        public FMOD.GUID GUID;
    }
    
    public FMODGameEvent FMODEvent;
    public bool Attenuate;
    public bool FollowListener;
    
    private List<RunningEvent> activeFMODEvents;
    
    
    
    private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (activeFMODEvents == null)
            return;
        
        foreach (RunningEvent sound in activeFMODEvents)
        {
            sound.Instance.stop(STOP_MODE.IMMEDIATE);
            sound.Instance.release();
        }
        
        activeFMODEvents.Clear();
        
    }
    private void Awake()
    {
        activeFMODEvents = new List<RunningEvent>();
    }
    private void Update()
    {
        // Nothing is refreshed unless FollowListener is set, so Attenuate on its own only applies
        // when an event starts.
        if (!FollowListener) return;

        for (int i = 0; i < activeFMODEvents.Count; i++)
        {
            if (Attenuate) activeFMODEvents[i].Instance.setAttenuation();
            if (FollowListener) activeFMODEvents[i].Instance.set3DAttributes(FollowCameraAudioListener.MainListener.transform.Get2DAttributes());
        }
    }
    private void Start()
    {
        SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
        
        FMODEvent.AddListener(gameObject, OnFMODEvent);
    }

    /// <summary>
    /// Linear search by GUID; runningEvent is null when nothing matches.
    /// </summary>
    private bool TryGetRunning(FMOD.GUID guid, out RunningEvent runningEvent)
    {
        for (int i = 0; i < activeFMODEvents.Count; i++)
        {
            if (activeFMODEvents[i].GUID == guid)
            {
                runningEvent = activeFMODEvents[i];
                return true;
            }
        }

        runningEvent = null;
        return false;
    }
    private bool OnFMODEvent(Context ctx, FMODEvent payload)
    {
        
        
        if (payload.Event.IsNull)
        {
            return false;
        }

        // A repeated raise of a still-playing event only changes its parameters. A stopped one is
        // released and removed so that a new instance replaces it.
        bool isPlaying = TryGetRunning(payload.Event.Guid, out var runningEvent);
        if (isPlaying)
        {
            runningEvent.Instance.getPlaybackState(out PLAYBACK_STATE playbackState);
            if (playbackState == PLAYBACK_STATE.STOPPED)
            {
                runningEvent.Instance.release();
                activeFMODEvents.Remove(runningEvent);
                isPlaying = false;
            }
        }
        if (!isPlaying)
        {
            runningEvent = new RunningEvent()
            {
                Instance = RuntimeManager.CreateInstance(payload.Event),
                GUID = payload.Event.Guid,
            };
            
            activeFMODEvents.Add(runningEvent);
        }

        runningEvent.parameters = payload.Params;
        
        for (int i = 0; i < payload.Params.Length; i++)
        {
            payload.Params[i].setTo(runningEvent.Instance);
        }

        if (!isPlaying)
        {
            // The first position is this object's. From the next Update on, FollowListener moves
            // the instance to the listener.
            if (FollowListener) runningEvent.Instance.set3DAttributes(transform.Get2DAttributes());
            if (Attenuate) runningEvent.Instance.setAttenuation();
            runningEvent.Instance.start();    
        }
        
        return false;
    }
}
