// Stand-in for UnityEngine.Animator and AnimatorStateInfo (the engine is not available here): no
// state machine runs and nothing is animated. The animator keeps its bool, float and trigger parameters
// (by name hash; the host reads floats back with MediaStandIn.GetFloat), the state last played on each
// layer and that state's time, which advances each frame after Update (scaled time, times its speed)
// or by Update(deltaTime). A state lasts 1 s unless the host registers
// its length on the controller (MediaStandIn.SetStateLength). The host may also give a state's clip
// events (fired as the state's time passes them) and triggers that start a state.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_ShortNameHash, m_FullPathHash;
        internal float m_NormalizedTime;

        /// <summary>Whether this is the state of that name (short name or "Layer.name" path).</summary>
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h != 0 && (h == m_ShortNameHash || h == m_FullPathHash);
        }

        /// <summary>Time in the state over its length; the integer part counts the loops done.</summary>
        public float normalizedTime => m_NormalizedTime;
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> namesByHash = new Dictionary<int, string>();
        static readonly List<Animator> running = new List<Animator>();
        static bool hooked;
        static readonly uint[] crcTable = MakeCrcTable();

        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;
        [SerializeField] bool m_KeepAnimatorStateOnDisable;

        [NonSerialized] readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized] internal readonly Dictionary<int, int> triggerCounts = new Dictionary<int, int>();
        [NonSerialized] internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();

        class LayerState
        {
            public int shortHash, fullHash;
            public float time, length;
        }

        // ---------------------------------------------------------------- hashes

        /// <summary>A stable id for a state or parameter name (the CRC-32 of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int hash = unchecked((int)(crc ^ 0xFFFFFFFFu));
            namesByHash[hash] = name;
            return hash;
        }

        static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        // ---------------------------------------------------------------- settings

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set => m_Controller = value;
        }

        /// <summary>When false, disabling the animator forgets its state and parameters.</summary>
        public bool keepAnimatorStateOnDisable
        {
            get => m_KeepAnimatorStateOnDisable;
            set => m_KeepAnimatorStateOnDisable = value;
        }

        // ---------------------------------------------------------------- parameters

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value) => bools[id] = value;

        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out bool v) && v;

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);

        public void SetFloat(int id, float value) => floats[id] = value;

        /// <summary>
        /// Sets the trigger. A trigger the controller maps to a state is consumed and starts that state;
        /// any other stays set until ResetTrigger (no state machine consumes it).
        /// </summary>
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id)
        {
            bools[id] = true;
            triggerCounts[id] = (triggerCounts.TryGetValue(id, out int n) ? n : 0) + 1;
            if (m_Controller != null && m_Controller.triggerStates.TryGetValue(id, out string state))
            {
                bools[id] = false;
                Play(state, 0, 0f);
            }
        }

        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));

        public void ResetTrigger(int id) => bools[id] = false;

        // ---------------------------------------------------------------- states

        /// <summary>
        /// Plays the state on a layer (-1: the first layer). With the default normalizedTime a state
        /// that is already playing goes on; otherwise it starts at that normalized time (or 0).
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (layer < 0) layer = 0;
            string name = namesByHash.TryGetValue(stateNameHash, out var n) ? n : null;
            string prefix = LayerName(layer) + ".";
            int shortHash = stateNameHash, fullHash;
            if (name != null && name.StartsWith(prefix))
            {
                fullHash = stateNameHash;
                name = name.Substring(prefix.Length);
                shortHash = StringToHash(name);
            }
            else
                fullHash = name != null ? StringToHash(prefix + name) : stateNameHash;

            bool samePlaying = layers.TryGetValue(layer, out var current) && current.shortHash == shortHash;
            if (float.IsNegativeInfinity(normalizedTime) && samePlaying) return;
            float length = m_Controller != null ? m_Controller.LengthOf(shortHash) : 1f;
            layers[layer] = new LayerState
            {
                shortHash = shortHash,
                fullHash = fullHash,
                length = length,
                time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * length,
            };
        }

        static string LayerName(int layer) => layer == 0 ? "Base Layer" : "Layer " + layer;

        /// <summary>The state playing on the layer and how far it is.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!layers.TryGetValue(layerIndex, out var s)) return new AnimatorStateInfo();
            return new AnimatorStateInfo
            {
                m_ShortNameHash = s.shortHash,
                m_FullPathHash = s.fullHash,
                m_NormalizedTime = s.length > 0f ? s.time / s.length : 0f,
            };
        }

        /// <summary>Advances the states by deltaTime (times speed) now; fires the clip events passed (once per play).</summary>
        public void Update(float deltaTime)
        {
            List<Action<Animator>> due = null;
            foreach (var s in layers.Values)
            {
                float from = s.time;
                s.time += deltaTime * m_Speed;
                if (m_Controller == null || !m_Controller.stateEvents.TryGetValue(s.shortHash, out var events)) continue;
                foreach (var (time, fire) in events)
                    if (from < time && time <= s.time) (due ??= new List<Action<Animator>>()).Add(fire);
            }
            if (due != null) foreach (var fire in due) fire(this);
        }

        // ---------------------------------------------------------------- lifecycle

        void OnEnable()
        {
            if (!hooked)
            {
                hooked = true;
                EngineStandIn.Updated += AdvanceAll;
                EngineStandIn.ResetHooks += running.Clear;
            }
            if (!running.Contains(this)) running.Add(this);
            if (layers.Count == 0 && m_Controller != null && !string.IsNullOrEmpty(m_Controller.defaultState))
                Play(m_Controller.defaultState, 0, 0f);
        }

        void OnDisable()
        {
            running.Remove(this);
            if (m_KeepAnimatorStateOnDisable) return;
            layers.Clear();
            bools.Clear();
        }

        void OnDestroy() => running.Remove(this);

        /// <summary>The engine's animation step, after the scripts' Update.</summary>
        static void AdvanceAll()
        {
            foreach (var a in running.ToArray())
                if (a && a.isActiveAndEnabled) a.Update(Time.deltaTime);
        }
    }
}
