/*
 * Keeps an overlay and a colour replacement as serialized asset fields behind get and set
 * properties, without the scrolling offset that the per-sprite component has.
 */
using UnityEngine;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// Effect values shared by several sprites through their <see cref="SpriteToolkitReference"/>.
    /// </summary>
    [CreateAssetMenu(fileName = "New Sprite Toolkit Profile", menuName = "Sprite Toolkit/Profile")]
    public class SpriteToolkitProfile : ScriptableObject
    {
        [SerializeField]
        private ColorOverlay overlay;

        [SerializeField]
        private ColorReplacement replacement;

        public ColorOverlay colorOverlay
        {
            // This returns a copy of the struct, so edits to its fields change the profile only
            // once the value is assigned back through the setter.
            get { return overlay; }
            set { overlay = value; }
        }

        public ColorReplacement colorReplacement
        {
            get { return replacement; }
            set { replacement = value; }
        }
    }
}
