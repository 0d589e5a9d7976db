/*
 * A component singleton for any subclass T: the first instance to Awake is stored. A later one
 * either destroys the stored component and takes its place, or destroys itself, depending on its
 * own replacePrevious. onInstanceCreated reports whether a replacement happened. OnDestroy clears
 * the static only for the current instance.
 */
using UnityEngine;

public class GlobalBehaviour<T> : MonoBehaviour where T : GlobalBehaviour<T>
{
    private static T instance;

    public bool replacePrevious = true;

    public static T Instance => instance;

    public static event System.Action<bool /*instance replaced*/> onInstanceCreated;

    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = GetComponent<T>();
            if (onInstanceCreated != null)
            {
                onInstanceCreated.Invoke(false);
            }
        }
        else if (replacePrevious)
        {
            // Destroys only the old component, not its GameObject.
            DestroyImmediate(instance);
            instance = GetComponent<T>();
            if (onInstanceCreated != null)
            {
                onInstanceCreated.Invoke(true);
            }
        }
        else
            DestroyImmediate(this);
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = default(T);
        }
    }
}
