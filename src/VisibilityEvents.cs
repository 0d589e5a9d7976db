using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Unity sends the visibility callbacks only to objects with a Renderer, hence the requirement.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class VisibilityEvents : MonoBehaviour
{
    public UnityEvent onVisible;
    public UnityEvent onHidden;

    /// <summary>
    /// Fires per camera change; the Scene view camera counts too in the editor.
    /// </summary>
    private void OnBecameVisible()
    {
        onVisible.Invoke();
    }
    private void OnBecameInvisible()
    {
        onHidden.Invoke();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }
}
