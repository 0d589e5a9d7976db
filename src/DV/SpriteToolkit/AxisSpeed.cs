using System;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// The scrolling speed of the texture offset along one axis.
    /// </summary>
    [Serializable]
    public struct AxisSpeed
    {
        /// <summary>
        /// Offset units per second.
        /// </summary>
        public float Scale;
    }
}
