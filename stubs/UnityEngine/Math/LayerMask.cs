// Stand-in for UnityEngine.LayerMask (the engine is not available here): the members the game calls.
using System;

namespace UnityEngine
{
    // A 32-bit set of physics layers, one bit per layer index.
    [Serializable]
    public struct LayerMask
    {
        [SerializeField]
        int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        // Unity's built-in layers plus the ones the game's scripts look up by name (at free indices 6+).
        // Writable from the stand-in assembly for anything that needs more names.
        internal static string[] names = BuildNames();

        static string[] BuildNames()
        {
            string[] n = new string[32];
            n[0] = "Default";
            n[1] = "TransparentFX";
            n[2] = "Ignore Raycast";
            n[4] = "Water";
            n[5] = "UI";
            n[6] = "Ground";
            n[7] = "GroundNotGrabbable";
            n[8] = "GroundOneWay";
            n[9] = "GroundGhost";
            n[10] = "PlayerOnly";
            return n;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // -1 for an unknown name.
        public static int NameToLayer(string layerName)
        {
            if (!string.IsNullOrEmpty(layerName))
            {
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i] == layerName)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException(nameof(layerNames));
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
