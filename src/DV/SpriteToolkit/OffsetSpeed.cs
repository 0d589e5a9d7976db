using System;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// The scrolling speed of the texture offset, per axis.
    /// </summary>
    [Serializable]
    public struct OffsetSpeed
    {
        public AxisSpeed x;
        public AxisSpeed y;
    }
}
