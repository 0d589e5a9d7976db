using System;
using UnityEngine;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// Shows a <see cref="MinMax"/> field as a two-handle slider between <see cref="min"/> and
    /// <see cref="max"/>, with <see cref="decimals"/> decimals.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MinMaxSliderAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;
        public readonly int decimals;

        public MinMaxSliderAttribute(float min, float max, int decimals)
        {
            this.min = min;
            this.max = max;
            this.decimals = decimals;
        }
    }
}
