using System;
using UnityEngine;

namespace DV.SpriteToolkit
{
    /// <summary>
    /// A range of floats, edited with <see cref="MinMaxSliderAttribute"/>.
    /// </summary>
    [Serializable]
    public struct MinMax
    {
        public float Min;
        public float Max;

        public MinMax(float min, float max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// A random value between Min and Max, both included.
        /// </summary>
        public float RandomValue
        {
            get { return UnityEngine.Random.Range(Min, Max); }
        }
    }
}
