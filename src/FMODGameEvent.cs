/*
 * A game event asset that carries an FMODEvent payload. addComponentTo adds an
 * FMODGameEventListener to a GameObject, and the listener cache is the static one of that listener
 * type, keyed by int.
 */
using UnityEngine;
using DV.Events;

[System.Serializable]
[CreateAssetMenu(menuName = "FMOD/FMOD Event", fileName = "New FMOD Event")]
public class FMODGameEvent : GameEvent<FMODEvent>
{
    protected override IEventListener<GameEvent<FMODEvent>, FMODEvent> addComponentTo(GameObject go) {
        return go.AddComponent<FMODGameEventListener>();
    }

    // using a dict instead of Dictionary<component-instance, List<...>> cause it's much faster;
    public override System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<IEventListener<GameEvent<FMODEvent>, FMODEvent>>> getComponentCache() {
        // Every FMODGameEvent asset returns this same static cache.
        return GameEventListener<FMODEvent, FMODGameEvent>.MonoBehaviourCache;
    }
}
