using System;
using UnityEngine;

/// <summary>
/// Shows an int field as a choice of physics layer.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LayerAttribute : PropertyAttribute
{
}
