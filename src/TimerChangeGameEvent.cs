/*
 * ScriptableObject game event carrying a TimerChange payload; addComponentTo attaches a
 * TimerChangeGameEventListener, and getComponentCache returns that listener type's shared static
 * cache.
 */
using DV.Events;
using DV.Utils;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "New Scene Load Event", menuName = "Game Events/Timer Change Event")]
public class TimerChangeGameEvent : GameEvent<TimerChange>
{
    protected override IEventListener<GameEvent<TimerChange>, TimerChange> addComponentTo(GameObject go)
    {
        return go.AddComponent<TimerChangeGameEventListener>();
    }

    public override Dictionary<int, List<IEventListener<GameEvent<TimerChange>, TimerChange>>> getComponentCache()
    {
        return GameEventListener<TimerChange, TimerChangeGameEvent>.MonoBehaviourCache;
    }
}
