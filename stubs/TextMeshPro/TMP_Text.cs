// Stand-in for TextMeshPro (TMPro), not available here: text components as UI graphics keeping their
// text and color; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
