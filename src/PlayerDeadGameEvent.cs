/*
 * A game event asset that carries a PlayerDead payload. addComponentTo adds a
 * PlayerDeadGameEventListener to a GameObject, and the listener cache is the static one of that
 * listener type, keyed by int.
 */
using UnityEngine;
using DV.Events;

[System.Serializable]
[CreateAssetMenu(menuName = "Game Events/Player Dead Event", fileName = "New Player Dead Event")]
public class PlayerDeadGameEvent : GameEvent<PlayerDead>
{
    protected override IEventListener<GameEvent<PlayerDead>, PlayerDead> addComponentTo(GameObject go) {
        return go.AddComponent<PlayerDeadGameEventListener>();
    }

    // using a dict instead of Dictionary<component-instance, List<...>> cause it's much faster;
    public override System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<IEventListener<GameEvent<PlayerDead>, PlayerDead>>> getComponentCache() {
        // Every PlayerDeadGameEvent asset returns this same static cache.
        return GameEventListener<PlayerDead, PlayerDeadGameEvent>.MonoBehaviourCache;
    }
}
