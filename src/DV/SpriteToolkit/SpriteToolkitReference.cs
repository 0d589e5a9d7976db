using UnityEngine;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// Tells a sprite which effect values it shows: those of a <see cref="SpriteToolkit"/> component
    /// or those of a shared <see cref="SpriteToolkitProfile"/>, as <see cref="Source"/> says. A null
    /// profile or component means no effect from that source.
    /// </summary>
    public class SpriteToolkitReference : MonoBehaviour
    {
        [SerializeField]
        private ToolkitSource source;

        [SerializeField]
        private SpriteToolkit component;

        [SerializeField]
        private SpriteToolkitProfile profile;

        public ToolkitSource Source
        {
            get { return source; }
            set { source = value; }
        }

        public SpriteToolkit Component
        {
            get { return component; }
            set { component = value; }
        }

        public SpriteToolkitProfile ToolkitProfile
        {
            get { return profile; }
            set { profile = value; }
        }
    }
}
