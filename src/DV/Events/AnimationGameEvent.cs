/*
 * Ties animation-event payloads into the event system: GameEvent calls these overrides to add this
 * event's listener component and to find listeners by object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// Asset event carrying an animation event; adds AnimationGameEventListener components.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(menuName = "Game Events/Animation Event", fileName = "New Animation Event")]
    public class AnimationGameEvent : GameEvent<AnimationEvent>
    {
        protected override IEventListener<GameEvent<AnimationEvent>, AnimationEvent> addComponentTo(GameObject go)
        {
            return go.AddComponent<AnimationGameEventListener>();
        }

        public override Dictionary<int, List<IEventListener<GameEvent<AnimationEvent>, AnimationEvent>>> getComponentCache()
        {
            // The cache is static per closed generic type, so all AnimationGameEvent assets share
            // one dictionary; lookups pick out this asset's entries by each listener's Event.
            return GameEventListener<AnimationEvent, AnimationGameEvent>.MonoBehaviourCache;
        }
    }
}
