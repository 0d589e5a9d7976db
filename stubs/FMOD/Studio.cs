// Stand-in for the FMOD Studio API (namespace FMOD.Studio) of FMOD for Unity, not available here: an
// EventInstance is a handle into the table of instances kept by FMODUnity.FMODStandIn, so copies of
// the struct refer to the same instance, which keeps its playback state, parameters, properties
// (its distance range), volume and 3D attributes; buses keep their volume, banks their sample data
// state. Nothing is heard, so what nothing reads back (global parameters) is not kept.
using System;
using FMODUnity;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum PLAYBACK_STATE
    {
        PLAYING = 0,
        STOPPED = 2,
        STOPPING = 4,
    }

    public enum EVENT_PROPERTY
    {
        MINIMUM_DISTANCE,
        MAXIMUM_DISTANCE,
    }

    public enum LOADING_STATE
    {
        UNLOADED = 1,
        LOADING = 2,
        LOADED = 3,
    }

    /// <summary>The id of an event parameter; src only keeps one in a field (the stand-in sets parameters by name).</summary>
    [Serializable]
    public struct PARAMETER_ID
    {
    }

    /// <summary>A playing (or playable) copy of an event. default(EventInstance) is not valid.</summary>
    public struct EventInstance
    {
        public IntPtr handle;

        FMODStandIn.InstanceRecord Live => FMODStandIn.Live(handle);

        public bool isValid() => Live != null;

        public RESULT start()
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.Start();
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.Stop(mode == STOP_MODE.IMMEDIATE);
            return RESULT.OK;
        }

        /// <summary>Marks the instance for release: it is destroyed (the handle becomes invalid) once it is stopped, at once if it is not playing.</summary>
        public RESULT release()
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.Release();
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var r = Live;
            state = r?.State ?? PLAYBACK_STATE.STOPPED;
            return r == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.Volume = volume;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            r.parameters[name] = value;
            r.labels.Remove(name);
            return RESULT.OK;
        }

        public RESULT setParameterByNameWithLabel(string name, string label, bool ignoreseekspeed = false)
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name) || label == null) return RESULT.ERR_INVALID_PARAM;
            r.labels[name] = label;
            r.parameters.Remove(name);
            return RESULT.OK;
        }

        public RESULT setProperty(EVENT_PROPERTY index, float value)
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.properties[index] = value;
            return RESULT.OK;
        }
    }

    /// <summary>The Studio system: global parameters (not kept: nothing reads them back).</summary>
    public struct System
    {
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
            => string.IsNullOrEmpty(name) ? RESULT.ERR_INVALID_PARAM : RESULT.OK;
    }

    /// <summary>A mixer bus named by its path ("bus:/", "bus:/Music" ...), keeping its volume.</summary>
    public struct Bus
    {
        internal string path;

        public RESULT setVolume(float volume)
        {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            FMODStandIn.busVolumes[path] = volume;
            return RESULT.OK;
        }
    }

    /// <summary>A bank named by its name, with the loading state of its sample data.</summary>
    public struct Bank
    {
        internal string name;

        /// <summary>Starts loading; the data is in memory on the next frame (or at WaitForAllSampleLoading).</summary>
        public RESULT loadSampleData()
        {
            if (name == null) return RESULT.ERR_INVALID_HANDLE;
            if (FMODStandIn.GetSampleDataState(name) != LOADING_STATE.LOADED) FMODStandIn.sampleData[name] = LOADING_STATE.LOADING;
            return RESULT.OK;
        }

        public RESULT unloadSampleData()
        {
            if (name == null) return RESULT.ERR_INVALID_HANDLE;
            FMODStandIn.sampleData[name] = LOADING_STATE.UNLOADED;
            return RESULT.OK;
        }
    }
}
