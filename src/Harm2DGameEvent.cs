/*
 * A game event asset that carries a Harm2D payload. addComponentTo adds a Harm2DGameEventListener
 * to a GameObject, and the listener cache is the static one of that listener type, keyed by int.
 */
using UnityEngine;
using DV.Events;

[System.Serializable]
[CreateAssetMenu(menuName = "Game Events/Harm2D Event", fileName = "New Harm2D Event")]
public class Harm2DGameEvent : GameEvent<Harm2D>
{
    protected override IEventListener<GameEvent<Harm2D>, Harm2D> addComponentTo(GameObject go) {
        return go.AddComponent<Harm2DGameEventListener>();
    }

    // using a dict instead of Dictionary<component-instance, List<...>> cause it's much faster;
    public override System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<IEventListener<GameEvent<Harm2D>, Harm2D>>> getComponentCache() {
        // Every Harm2DGameEvent asset returns this same static cache.
        return GameEventListener<Harm2D, Harm2DGameEvent>.MonoBehaviourCache;
    }
}
