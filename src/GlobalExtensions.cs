using System;
using System.Reflection;
using DV.Utils;
using UnityEngine;

/// <summary>
/// Extension methods used across the game, whatever namespaces a file imports.
/// </summary>
public static class GlobalExtensions
{
    /// <summary>
    /// The same colour with another alpha.
    /// </summary>
    public static Color withAlpha(this Color c, float alpha)
    {
        c.a = alpha;
        return c;
    }

    /// <summary>
    /// Finds the component <typeparamref name="T"/> on the GameObject: through the registry of
    /// <see cref="IndexedMonoBehaviour{T}"/> when <typeparamref name="T"/> is one (so, like that
    /// registry, only components that have woken count), otherwise with GetComponent.
    /// </summary>
    public static bool TryGetMonoBehaviour<T>(this GameObject go, out T found) where T : Component
    {
        found = null;
        if (go == null)
        {
            return false;
        }
        var lookup = IndexedLookup<T>.Find;
        if (lookup == null)
        {
            found = go.GetComponent<T>();
            return found != null;
        }
        found = lookup(go) as T;
        return found != null;
    }

    /// <summary>
    /// The registry lookup of the IndexedMonoBehaviour base of <typeparamref name="T"/>, or null when
    /// <typeparamref name="T"/> has none.
    /// </summary>
    private static class IndexedLookup<T>
    {
        public static readonly Func<GameObject, Component> Find = Build();

        private static Func<GameObject, Component> Build()
        {
            for (Type t = typeof(T); t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IndexedMonoBehaviour<>))
                {
                    MethodInfo method = typeof(GlobalExtensions)
                        .GetMethod(nameof(FindIndexed), BindingFlags.NonPublic | BindingFlags.Static)
                        .MakeGenericMethod(t.GetGenericArguments()[0]);
                    return (Func<GameObject, Component>)method.CreateDelegate(typeof(Func<GameObject, Component>));
                }
            }
            return null;
        }
    }

    private static Component FindIndexed<TIndexed>(GameObject go) where TIndexed : IndexedMonoBehaviour<TIndexed>
    {
        return IndexedMonoBehaviour<TIndexed>.TryGetMonoBehaviour(go, out TIndexed found) ? found : null;
    }
}
