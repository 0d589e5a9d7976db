using System.Collections.Generic;
using UnityEngine;
using PowerTools;

/// <summary>
/// This static class allows for the quick toggling of multi-type component list.
/// </summary>
public static class ComponentListExtensions
{
    /// <summary>
    /// This function allows the toggling of the enable variable of any component.
    /// </summary>
    public static void SetEnableTo(this Component c, bool enabled)
    {
        // Order matters: specific types are checked before the general Behaviour and Renderer
        // branches, which would otherwise catch them.
        if (c == null)
        {
            Debug.LogError("There is a null component on the list");
            return;
        }
        else if (c is Transform)
        {
            // A Transform entry stands for its whole GameObject and toggles its active state.
            c.gameObject.SetActive(enabled);
        }
        else if (c is Harm2D) //Custom
        {
            (c as Harm2D).Harming = enabled;
        }
        else if (c is SimpleSpriteAnimator)
        {
            // Enabling restarts the default animation rather than resuming where it stopped.
            if (enabled)
            {
                (c as SimpleSpriteAnimator).PlayDefaultAnim();
            }
            else
            {
                (c as SimpleSpriteAnimator).Stop();
            }
        }
        else if (c is SimpleEvent) //Custom
        {
            var evnt = c as SimpleEvent;

            // Enabling also fires the event immediately, every time it is enabled.
            if (enabled)
            {
                evnt.enabled = true;
                evnt.TriggerEvent();
            }
            else
            {
                evnt.enabled = false;
            }
        }
        else if (c is Rigidbody2D)
        {
            (c as Rigidbody2D).simulated = enabled;
        }
        else if (enabled && c is PoolInstantiator)//Custom
        {
            (c as PoolInstantiator).Instantiate();
        }
        else if (enabled && c is PiecesSplitterDynamic) //Custom
        {
            (c as PiecesSplitterDynamic).Split();
        }
        else if (c is Behaviour)
        {
            (c as Behaviour).enabled = enabled;
        }
        else if (c is Renderer)
        {
            (c as Renderer).enabled = enabled;
        }
        else if (c is ParticleSystem)
        {
            // Disabling only stops new emission, so existing particles finish their lifetime; true
            // also covers child systems.
            if (enabled)
            {
                (c as ParticleSystem).Play(true);
            }
            else
            {
                (c as ParticleSystem).Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }

    /// <summary>
    /// This function sets the enable status of all components to the given value.
    /// </summary>
    public static void SetEnableTo(this List<Component> components, bool enabled)
    {
        // Entries are handled in list order, and one null entry does not stop the rest.
        for (int i = 0; i < components.Count; i++)
        {
            components[i].SetEnableTo(enabled);
        }
    }

    /// <summary>
    /// Enables all of the component objects.
    /// </summary>
    public static void EnableAll(this List<Component> components)
    {
        components.SetEnableTo(true);
    }

    /// <summary>
    /// Disables all of the component objects.
    /// </summary>
    public static void DisableAll(this List<Component> components)
    {
        components.SetEnableTo(false);
    }
}
