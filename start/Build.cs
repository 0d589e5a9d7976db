// What the engine's scene and prefab files would hold, written as code: objects are made inactive, their
// serialized fields are set, then they are switched on, so Awake sees the fields as it does when the
// engine loads a scene.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Build
{
    static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>A root object of the scene being built; it wakes when the builder ends (see Scene).</summary>
    public static GameObject Root(string name, Vector3 position = default)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        roots.Add(go);
        return go;
    }

    /// <summary>A child object.</summary>
    public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>A component with its serialized fields set.</summary>
    public static T Add<T>(GameObject go, Action<T> fields = null) where T : Component
    {
        var c = go.AddComponent<T>();
        fields?.Invoke(c);
        return c;
    }

    /// <summary>A child object holding one component.</summary>
    public static T Child<T>(GameObject parent, string name, Action<T> fields = null) where T : Component
        => Add(Child(parent, name), fields);

    /// <summary>Runs a scene builder: the roots it makes wake together at its end, in the order made.</summary>
    public static Action Scene(Action build) => () =>
    {
        roots.Clear();
        build();
        foreach (var root in roots.ToArray()) root.SetActive(true);
        roots.Clear();
    };

    /// <summary>An asset of the given type, named, its fields set before it wakes.</summary>
    public static T Asset<T>(string name, Action<T> fields = null) where T : ScriptableObject
        => EngineStandIn.Asset(name, fields);
}
