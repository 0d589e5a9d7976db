using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This component allows for the turn on and the turning off of multiple other components.
/// </summary>
public class ComponentEnabler : MonoBehaviour
{
    /// <summary>
    /// The list of components to turn on/off.
    /// </summary>
    public List<Component> components;

    /// <summary>
    /// This function sets the enable status of all components to the given value.
    /// </summary>
    public void SetEnableTo(bool enabled)
    {
        // A null entry is logged and skipped; a null list throws.
        components.SetEnableTo(enabled);
    }

    /// <summary>
    /// Enables all components.
    /// </summary>
    public void EnableAll()
    {
        components.EnableAll();
    }

    /// <summary>
    /// Disables all components.
    /// </summary>
    public void DisableAll()
    {
        components.DisableAll();
    }
}
