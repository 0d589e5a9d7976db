/*
 * ScriptableObject game event carrying a SceneLoad payload; addComponentTo attaches a
 * SceneLoadGameEventListener, and getComponentCache returns that listener type's shared static
 * cache.
 */
using DV.Events;
using DV.Utils;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "New Scene Load Event", menuName = "Game Events/Scene Load Event")]
public class SceneLoadGameEvent : GameEvent<SceneLoad>
{
    protected override IEventListener<GameEvent<SceneLoad>, SceneLoad> addComponentTo(GameObject go)
    {
        return go.AddComponent<SceneLoadGameEventListener>();
    }

    public override Dictionary<int, List<IEventListener<GameEvent<SceneLoad>, SceneLoad>>> getComponentCache()
    {
        return GameEventListener<SceneLoad, SceneLoadGameEvent>.MonoBehaviourCache;
    }
}
