using System;
using UnityEngine;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// A colour laid over the sprite; its alpha is how strongly it covers it.
    /// </summary>
    [Serializable]
    public struct ColorOverlay
    {
        public Color First;
    }
}
