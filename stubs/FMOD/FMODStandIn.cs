// The host side of the FMOD for Unity stand-in (FMOD is not available here): the table of event
// instances behind EventInstance handles, bus volumes and bank sample data, and
// the few host calls a test or start program needs to read them. Nothing is heard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class FMODStandIn
    {
        /// <summary>One event instance as the stand-in keeps it.</summary>
        public sealed class InstanceRecord
        {
            internal readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
            internal readonly Dictionary<string, string> labels = new Dictionary<string, string>();
            internal readonly Dictionary<EVENT_PROPERTY, float> properties = new Dictionary<EVENT_PROPERTY, float>();

            public IntPtr Handle { get; internal set; }
            public GUID Guid { get; internal set; }
            /// <summary>The event's path when known (from the EventReference or FMODStandIn.Event), else null.</summary>
            public string Path { get; internal set; }
            public PLAYBACK_STATE State { get; internal set; } = PLAYBACK_STATE.STOPPED;
            /// <summary>How many times start() was called.</summary>
            public int StartCount { get; internal set; }
            /// <summary>Marked for release: destroyed once stopped.</summary>
            public bool Released { get; internal set; }
            public float Volume { get; internal set; } = 1f;
            public ATTRIBUTES_3D Attributes { get; internal set; }

            public bool IsPlaying => State == PLAYBACK_STATE.PLAYING || State == PLAYBACK_STATE.STOPPING;
            public Vector3 Position => new Vector3(Attributes.position.x, Attributes.position.y, Attributes.position.z);
            /// <summary>Numeric parameters set by name.</summary>
            public IReadOnlyDictionary<string, float> Parameters => parameters;
            /// <summary>Event properties set on the instance (its distance range).</summary>
            public IReadOnlyDictionary<EVENT_PROPERTY, float> Properties => properties;

            internal void Start()
            {
                State = PLAYBACK_STATE.PLAYING;
                StartCount++;
            }

            internal void Stop(bool immediate)
            {
                if (State == PLAYBACK_STATE.STOPPED) return;
                if (immediate) Stopped();
                else State = PLAYBACK_STATE.STOPPING;
            }

            internal void Stopped()
            {
                State = PLAYBACK_STATE.STOPPED;
                if (Released) Destroy();
            }

            internal void Release()
            {
                Released = true;
                if (State == PLAYBACK_STATE.STOPPED) Destroy();
            }

            /// <summary>Destroyed: the handle is no longer valid.</summary>
            void Destroy() => live.Remove(Handle);

            public override string ToString()
                => $"{Path ?? Guid.ToString()} {State} starts={StartCount} volume={Volume} pos={Position}"
                   + string.Concat(parameters.Select(p => $" {p.Key}={p.Value}"))
                   + string.Concat(labels.Select(p => $" {p.Key}='{p.Value}'"))
                   + (Released ? " released" : "");
        }

        static readonly List<InstanceRecord> instances = new List<InstanceRecord>();
        static readonly Dictionary<IntPtr, InstanceRecord> live = new Dictionary<IntPtr, InstanceRecord>();
        static readonly Dictionary<GUID, string> paths = new Dictionary<GUID, string>();
        internal static readonly Dictionary<string, float> busVolumes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, LOADING_STATE> sampleData = new Dictionary<string, LOADING_STATE>();
        static long nextHandle = 1;

        static FMODStandIn()
        {
            EngineStandIn.FrameBegun += OnFrameBegun;
            EngineStandIn.ResetHooks += Clear;
        }

        // ---------------------------------------------------------------- host API

        /// <summary>An event reference for an event path, with a GUID derived from the path (the same path always gives the same GUID).</summary>
        public static EventReference Event(string path)
        {
            using (var md5 = MD5.Create())
            {
                var guid = new GUID(new System.Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path))));
                paths[guid] = path;
                return new EventReference { Guid = guid, Path = path };
            }
        }

        /// <summary>Every instance created since the start (or the last Clear), oldest first, destroyed ones included.</summary>
        public static IReadOnlyList<InstanceRecord> Instances => instances;

        /// <summary>The newest instance of the event with this path, or null.</summary>
        public static InstanceRecord Last(string path) => instances.LastOrDefault(i => i.Path == path);

        /// <summary>The volume of a bus ("bus:/Music" ...); 1 until the game sets it.</summary>
        public static float GetBusVolume(string path) => busVolumes.TryGetValue(path, out float v) ? v : 1f;

        /// <summary>The state of a bank's sample data; UNLOADED until the game loads it.</summary>
        public static LOADING_STATE GetSampleDataState(string bank)
            => sampleData.TryGetValue(bank, out var s) ? s : LOADING_STATE.UNLOADED;

        /// <summary>Forgets every instance, parameter, bus volume and bank state (EngineStandIn.Reset does this too).</summary>
        public static void Clear()
        {
            instances.Clear();
            live.Clear();
            busVolumes.Clear();
            sampleData.Clear();
        }

        // ---------------------------------------------------------------- the device

        internal static EventInstance Create(GUID guid, string path)
        {
            if (!string.IsNullOrEmpty(path)) paths[guid] = path;
            else paths.TryGetValue(guid, out path);
            var record = new InstanceRecord
            {
                Handle = new IntPtr(nextHandle++),
                Guid = guid,
                Path = path,
            };
            instances.Add(record);
            live[record.Handle] = record;
            return new EventInstance { handle = record.Handle };
        }

        internal static InstanceRecord Live(IntPtr handle)
            => handle != IntPtr.Zero && live.TryGetValue(handle, out var r) ? r : null;

        internal static bool AnyLoading() => sampleData.Values.Any(s => s == LOADING_STATE.LOADING);

        internal static void FinishLoading()
        {
            foreach (var bank in sampleData.Where(b => b.Value == LOADING_STATE.LOADING).Select(b => b.Key).ToList())
                sampleData[bank] = LOADING_STATE.LOADED;
        }

        /// <summary>Fade-outs end and sample data finishes loading one frame after they began.</summary>
        static void OnFrameBegun()
        {
            foreach (var r in live.Values.Where(r => r.State == PLAYBACK_STATE.STOPPING).ToList()) r.Stopped();
            FinishLoading();
        }
    }
}
