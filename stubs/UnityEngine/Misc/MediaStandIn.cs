// Host side of the stand-ins for the engine's rendering, animation, audio and video modules (the
// engine is not available here): what the project's settings and assets would give (sorting layers,
// animator states with their lengths, clip events and trigger transitions, clip lengths, mixers with
// exposed parameters, a video's length), and what a test reads back that the engine only makes audible.
using UnityEngine.Audio;
using UnityEngine.Video;

namespace UnityEngine
{
    public static class MediaStandIn
    {
        /// <summary>Adds a sorting layer of the project after the others (a known name keeps its id); its id.</summary>
        public static int AddSortingLayer(string name) => SortingLayer.Add(name);

        /// <summary>An animator controller whose animators start in `defaultState` (if given).</summary>
        public static RuntimeAnimatorController CreateAnimatorController(string name, string defaultState = null)
            => new RuntimeAnimatorController { name = name, defaultState = defaultState };

        /// <summary>The length in seconds of a state of the controller (states last 1 s otherwise).</summary>
        public static void SetStateLength(RuntimeAnimatorController controller, string stateName, float seconds)
            => controller.stateLengths[Animator.StringToHash(stateName)] = seconds;

        /// <summary>
        /// An event of the state's clip: `fire` runs when the state's time passes `seconds` (once each
        /// time the state is played), as the engine calls an animation event.
        /// </summary>
        public static void AddStateEvent(RuntimeAnimatorController controller, string stateName, float seconds, System.Action<Animator> fire)
        {
            int hash = Animator.StringToHash(stateName);
            if (!controller.stateEvents.TryGetValue(hash, out var events))
                controller.stateEvents[hash] = events = new System.Collections.Generic.List<(float, System.Action<Animator>)>();
            events.Add((seconds, fire));
        }

        /// <summary>A transition from any state to `stateName` taken when the trigger is set (which consumes it).</summary>
        public static void AddTriggerTransition(RuntimeAnimatorController controller, string trigger, string stateName)
            => controller.triggerStates[Animator.StringToHash(trigger)] = stateName;

        /// <summary>How many times SetTrigger was called for that trigger on the animator.</summary>
        public static int TriggerCount(Animator animator, string trigger)
            => animator.triggerCounts.TryGetValue(Animator.StringToHash(trigger), out int n) ? n : 0;

        /// <summary>The float parameter last set on the animator (0 if never set).</summary>
        public static float GetFloat(Animator animator, string name)
            => animator.floats.TryGetValue(Animator.StringToHash(name), out float v) ? v : 0f;

        /// <summary>An audio clip of that length.</summary>
        public static AudioClip CreateAudioClip(string name, float seconds, int frequency = 44100)
            => new AudioClip { name = name, m_Frequency = frequency, m_Samples = Mathf.RoundToInt(seconds * frequency) };

        public static AudioMixer CreateAudioMixer(string name) => new AudioMixer { name = name };

        /// <summary>Exposes a parameter of the mixer (SetFloat/GetFloat work only on exposed ones).</summary>
        public static void ExposeMixerParameter(AudioMixer mixer, string name, float defaultValue)
            => mixer.defaults[name] = defaultValue;

        public static AudioMixerGroup CreateMixerGroup(AudioMixer mixer, string name)
            => new AudioMixerGroup { name = name, mixer = mixer };

        /// <summary>Length in seconds of the video the player plays (5 s otherwise).</summary>
        public static void SetVideoLength(VideoPlayer player, double seconds) => player.videoLength = seconds;
    }
}
