using System;
using UnityEngine;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// Replacement of the sprite's colours, blended in by <see cref="Contribution"/> (0 none, 1 full).
    /// </summary>
    [Serializable]
    public struct ColorReplacement
    {
        [Range(0f, 1f)]
        public float Contribution;
    }
}
