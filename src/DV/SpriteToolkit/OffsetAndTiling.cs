using System;
using UnityEngine;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// Texture tiling and offset of a <see cref="SpriteToolkit"/>, with the speed at which the offset
    /// scrolls.
    /// </summary>
    [Serializable]
    public struct OffsetAndTiling
    {
        public Vector2 Tiling;
        public Vector2 Offset;
        public OffsetSpeed OffsetSpeed;
    }
}
