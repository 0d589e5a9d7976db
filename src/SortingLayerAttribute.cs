/*
 * Data-free PropertyAttribute that only marks a serialized field for a property drawer.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SortingLayerAttribute : PropertyAttribute
{
    public SortingLayerAttribute()
    {
    }
}
