/*
 * A game event asset that carries a PlaySound payload. addComponentTo adds a
 * PlaySoundGameEventListener to a GameObject, and the listener cache is the static one of that
 * listener type, keyed by int.
 */
using UnityEngine;
using DV.Events;

[System.Serializable]
[CreateAssetMenu(menuName = "Audio/Play Sound Event", fileName = "New Play Sound Event")]
public class PlaySoundGameEvent : GameEvent<PlaySound>
{
    protected override IEventListener<GameEvent<PlaySound>, PlaySound> addComponentTo(GameObject go) {
        return go.AddComponent<PlaySoundGameEventListener>();
    }

    // using a dict instead of Dictionary<component-instance, List<...>> cause it's much faster;
    public override System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<IEventListener<GameEvent<PlaySound>, PlaySound>>> getComponentCache() {
        // Every PlaySoundGameEvent asset returns this same static cache.
        return GameEventListener<PlaySound, PlaySoundGameEvent>.MonoBehaviourCache;
    }
}
