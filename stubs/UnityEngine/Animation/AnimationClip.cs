// Stand-in for UnityEngine.AnimationClip, AnimationEvent and RuntimeAnimatorController (the engine
// is not available here): a clip is a length (nothing is sampled); a controller holds the length of
// each state, the default state its animators start in, the events of each state's clip and the
// triggers that start a state (all set by the host through MediaStandIn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        [SerializeField] internal float m_Length = 1f;

        public AnimationClip() { }

        /// <summary>Length in seconds.</summary>
        public float length => m_Length;
    }

    /// <summary>An event fired by an animation at a time, with its parameters.</summary>
    [Serializable]
    public sealed class AnimationEvent
    {
        public string stringParameter = "";
        public int intParameter;
        public float floatParameter;
    }

    /// <summary>An animator's state machine, reduced to state lengths and a default state.</summary>
    public class RuntimeAnimatorController : Object
    {
        [NonSerialized] internal readonly Dictionary<int, float> stateLengths = new Dictionary<int, float>();
        [NonSerialized] internal string defaultState;
        /// <summary>The events of each state's clip (by short name hash): time in seconds, what the event does.</summary>
        [NonSerialized] internal readonly Dictionary<int, List<(float time, Action<Animator> fire)>> stateEvents = new Dictionary<int, List<(float, Action<Animator>)>>();
        /// <summary>Triggers that start a state from any state (trigger hash to state name).</summary>
        [NonSerialized] internal readonly Dictionary<int, string> triggerStates = new Dictionary<int, string>();

        internal RuntimeAnimatorController() { }

        /// <summary>Length in seconds of a state (by short name hash); 1 s unless registered.</summary>
        internal float LengthOf(int shortNameHash) => stateLengths.TryGetValue(shortNameHash, out float l) ? l : 1f;
    }
}
