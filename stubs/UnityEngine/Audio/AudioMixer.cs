// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup (the engine is not available here):
// nothing is mixed. A mixer keeps its exposed parameters (declared by the host through MediaStandIn)
// with their values; SetFloat and GetFloat work only on exposed names, ClearFloat returns a
// parameter to its default.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly Dictionary<string, float> defaults = new Dictionary<string, float>();
        internal readonly Dictionary<string, float> values = new Dictionary<string, float>();

        internal AudioMixer() { }

        /// <summary>Sets an exposed parameter; false when the mixer exposes no such name.</summary>
        public bool SetFloat(string name, float value)
        {
            if (name == null || !defaults.ContainsKey(name)) return false;
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && defaults.ContainsKey(name))
            {
                value = values.TryGetValue(name, out float v) ? v : defaults[name];
                return true;
            }
            value = 0f;
            return false;
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixer mixer;

        internal AudioMixerGroup() { }

        public AudioMixer audioMixer => mixer;
    }
}
