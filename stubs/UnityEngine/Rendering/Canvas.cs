// Stand-in for UnityEngine.Canvas and CanvasGroup (the engine is not available here): nothing is
// drawn; a canvas is switched on and off, a group keeps its alpha and its interactable and
// blocksRaycasts switches.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        /// <summary>Opacity, kept within 0..1.</summary>
        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }

        /// <summary>Whether groups higher up the hierarchy are ignored (for Selectable's interactable check).</summary>
        public bool ignoreParentGroups
        {
            get => m_IgnoreParentGroups;
            set => m_IgnoreParentGroups = value;
        }
    }
}
