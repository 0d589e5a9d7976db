/*
 * Keeps one FMOD Studio event instance for each event GUID on this GameObject. Each instance is
 * positioned either once when it starts or every frame from a followed actor, a transform or this
 * object. Every public Play overload builds a RunningEvent and passes it to the private Play,
 * which creates, positions, sets parameters on and starts the instance. The runningEvents list is
 * shared state, and Update, AttachTo, SetParameters and Stop all search it by GUID. Disabling
 * stops and releases each instance but keeps the entries, and enabling plays them again with new
 * instances.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class FMODEventPlayer : MonoBehaviour {

    /// <summary>
    /// One playing event: its reference, its FMOD instance, and the source of its position when
    /// follow is set.
    /// </summary>
    [System.Serializable]
    class RunningEvent
    {
        public EventReference Reference;
        public FMOD.Studio.EventInstance Instance;
        public bool follow = false;
        public Transform targetTransform;
        public Lightbug.CharacterControllerPro.Core.CharacterActor targetActor;

        public FMODEvent.ParamReferece[] parameters;

        /// <summary>
        /// Picks the position source in a fixed order: the actor if set, else the target transform,
        /// else the transform passed in. Callers pass this component's own transform, and setting
        /// both actor and transform uses the actor.
        /// </summary>
        public FMOD.ATTRIBUTES_3D Get3DAttributes(Transform defaultTransform)
        {
            FMOD.ATTRIBUTES_3D attributes;
            if (targetActor != null)
            {
                attributes = targetActor.Get2DAttributes();
            }
            else
            {
                if(targetTransform != null)
                {
                    attributes = targetTransform.Get2DAttributes();
                }
                else
                {
                    attributes = defaultTransform.Get2DAttributes();
                }
            }

            return attributes;
        }
    }

    /// <summary>
    /// Created in Awake. It holds at most one entry per event GUID because the private Play refuses
    /// an event that is already listed.
    /// </summary>
    List<RunningEvent> runningEvents;
    public bool allowSkipSounds = false;

    /// <summary>
    /// Entries stopped by OnDisable, kept with their follow, target and parameter settings so
    /// OnEnable can start them again.
    /// </summary>
    List<RunningEvent> disabledEvents = new List<RunningEvent>();
    /// <summary>
    /// Each stored entry goes back through the private Play, which creates a new instance over the
    /// released one. The skip and duplicate rules still apply there, so an entry may not come back.
    /// </summary>
    public void OnEnable()
    {

        for(int i = 0; i < disabledEvents.Count;i++)
        {
            Play(disabledEvents[i]);
        }
        disabledEvents.Clear();

    }

    /// <summary>
    /// Each instance is stopped at once and released before its entry moves to disabledEvents. The
    /// list is then emptied, so isPlaying reports false for everything while disabled.
    /// </summary>
    private void OnDisable()
    {
        disabledEvents.Clear();

        for (int i = 0; i < runningEvents.Count; i++)
        {
            runningEvents[i].Instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            runningEvents[i].Instance.release();
            disabledEvents.Add(runningEvents[i]);

        }
        runningEvents.Clear();

    }

    private void Awake()
    {
        runningEvents = new List<RunningEvent>();
    }

    /// <summary>
    /// Only entries with follow set get their position and attenuation refreshed each frame; the
    /// others keep the position they had when they started.
    /// </summary>
    private void Update()
    {
        for (int i = 0; i < runningEvents.Count; i++)
        {
            if (runningEvents[i].follow)
            {
                runningEvents[i].Instance.set3DAttributes(runningEvents[i].Get3DAttributes(transform));
                runningEvents[i].Instance.setAttenuation();
            }
        }
    }

    /// <summary>
    /// A null transform with follow false leaves the event at this object's position from the
    /// moment it starts.
    /// </summary>
    public void Play(EventReference e, params FMODEvent.ParamReferece[] parameters)
    {
        Play(e, (Transform)null, false, parameters);
    }

    public void Play(FMODEvent e, Transform t, bool follow = true)
    {
        Play(new RunningEvent()
        {
            Reference = e.Event,
            follow = follow,
            targetTransform = t,
            parameters = e.Params,
        });
    }


    public void Play(EventReference e, Transform t, bool follow = true,params FMODEvent.ParamReferece[] parameters)
    {
        Play(new RunningEvent()
        {
            Reference = e,
            follow = follow,
            targetTransform = t,
            parameters = parameters,
        });
    }
    public void Play(EventReference e, Lightbug.CharacterControllerPro.Core.CharacterActor c, bool follow, params FMODEvent.ParamReferece[] parameters)
    {
        Play(new RunningEvent()
        {
            Reference = e,
            follow = follow,
            targetActor = c,
            parameters = parameters,
        });
    }

    /// <summary>
    /// Works only on an event that is already running. The actor replaces any target transform and
    /// follow is turned on, so Update starts tracking it on the next frame.
    /// </summary>
    public void AttachTo(EventReference e, Lightbug.CharacterControllerPro.Core.CharacterActor c)
    {
        int index = GetRunningIndex(e);
        if(index >= 0)
        {
            runningEvents[index].follow = true;
            runningEvents[index].targetActor = c;
            runningEvents[index].targetTransform = null;
        }
    }
    /// <summary>
    /// Checks only whether the event is listed, not FMOD's playback state.
    /// </summary>
    public bool isPlaying(EventReference e)
    {
        return GetRunningIndex(e) >= 0;
    }

    /// <summary>
    /// With follow off and both targets cleared, the instance stays where it last was.
    /// </summary>
    public void StopFollowingTarget(EventReference e)
    {
        int index = GetRunningIndex(e);
        if (index >= 0)
        {
            runningEvents[index].follow = false;

            runningEvents[index].targetActor = null;
            runningEvents[index].targetTransform = null;
        }
    }
    public void AttachTo(EventReference e, Transform t)
    {
        int index = GetRunningIndex(e);
        if (index >= 0)
        {
            runningEvents[index].follow = true;
            runningEvents[index].targetActor = null;
            runningEvents[index].targetTransform = t;
        }
    }

    /// <summary>
    /// Linear search by GUID; returns -1 when the event is absent.
    /// </summary>
    private int GetRunningIndex(EventReference e)
    {
        for (int i = 0; i < runningEvents.Count; i++)
        {
            if (runningEvents[i].Reference.Guid == e.Guid)
            {
                return i;
            }
        }

        return -1;
    }

    private void Play(RunningEvent runningEvent)
    {

        if (runningEvent.Reference.IsNull)
        {
            return;
        }

        if (allowSkipSounds && FMODExtensions.SkipSound())
        {
            return;
        }

        // A second Play of an event already listed is ignored, including its new parameters and
        // target. SetParameters or AttachTo change a running event instead.
        if (GetRunningIndex(runningEvent.Reference) < 0)
        {
            runningEvent.Instance = RuntimeManager.CreateInstance(runningEvent.Reference.Guid);

            runningEvent.Instance.set3DAttributes( runningEvent.Get3DAttributes(transform));
            runningEvent.Instance.setAttenuation();

            // Parameters are set before start so the event begins with those values.
            for (int i = 0; i < runningEvent.parameters.Length; i++)
            {
                runningEvent.parameters[i].setTo(runningEvent.Instance);
            }

            runningEvent.Instance.start();
            runningEvents.Add(runningEvent);
        }

    }
    public void Stop(FMODEvent e)
    {
        Stop(e.Event);
    }

    public void SetParameters(FMODEvent e, params FMODEvent.ParamReferece[] parameters)
    {
        SetParameters(e.Event, parameters);
    }
    /// <summary>
    /// Does nothing if the event is not running.
    /// </summary>
    public void SetParameters(EventReference e, params FMODEvent.ParamReferece[] parameters)
    {
        int index = GetRunningIndex(e);
        if (index >= 0)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i].setTo(runningEvents[index].Instance);
            }
        }
    }

    /// <summary>
    /// Removing the entry lets a later Play of the same event create a new instance.
    /// </summary>
    public void Stop(EventReference e)
    {
        int index = GetRunningIndex(e);
        if (index >= 0)
        {
            runningEvents[index].Instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            runningEvents[index].Instance.release();
            runningEvents.RemoveAt(index);
        }

    }
}
