using UnityEngine;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// Effect values of one sprite: a colour overlay, a colour replacement, and a texture offset that
    /// scrolls at its offset speed. The values are what the sprite shader reads.
    /// </summary>
    public class SpriteToolkit : MonoBehaviour
    {
        [SerializeField]
        private ColorOverlay overlay;

        [SerializeField]
        private ColorReplacement replacement;

        [SerializeField]
        private OffsetAndTiling offsetAndTiling = new OffsetAndTiling { Tiling = Vector2.one };

        public ColorOverlay colorOverlay
        {
            get { return overlay; }
            set { overlay = value; }
        }

        public ColorReplacement colorReplacement
        {
            get { return replacement; }
            set { replacement = value; }
        }

        /// <summary>
        /// A copy of the tiling, offset and offset speed; change it and give it back with
        /// <see cref="setOffsetAndTilingValues"/>.
        /// </summary>
        public OffsetAndTiling getOffsetAndTiling()
        {
            return offsetAndTiling;
        }

        public void setOffsetAndTilingValues(OffsetAndTiling values)
        {
            offsetAndTiling = values;
        }

        /// <summary>
        /// Scrolls the offset, wrapped to [0, 1).
        /// </summary>
        private void Update()
        {
            OffsetSpeed speed = offsetAndTiling.OffsetSpeed;
            if (speed.x.Scale == 0f && speed.y.Scale == 0f)
            {
                return;
            }
            Vector2 offset = offsetAndTiling.Offset + new Vector2(speed.x.Scale, speed.y.Scale) * Time.deltaTime;
            offsetAndTiling.Offset = new Vector2(Mathf.Repeat(offset.x, 1f), Mathf.Repeat(offset.y, 1f));
        }
    }
}
