// Stand-in for the engine's UI package (UnityEngine.UI layout and scaling components), not available here:
// CanvasScaler, the layout groups and ContentSizeFitter as plain components keeping their settings;
// nothing is laid out.
namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        [SerializeField] float m_MatchWidthOrHeight;

        /// <summary>0 scales with the width of the screen, 1 with its height.</summary>
        public float matchWidthOrHeight
        {
            get => m_MatchWidthOrHeight;
            set => m_MatchWidthOrHeight = value;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : MonoBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;

        public float spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : MonoBehaviour
    {
    }
}
