using UnityEngine;

/// <summary>
/// This component turns the gameObject on when the component is enabled, and turns it off when the component is
/// disabled. Useful for when external objects can toggle this script on and off.
/// </summary>
public class ComponentGameObjectEnabler : MonoBehaviour
{
    private void OnEnable()
    {
        // Disabling this component deactivates its object, and activating the object re-enables
        // it, so the two states stay tied.
        gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        gameObject.SetActive(false);
    }
}
