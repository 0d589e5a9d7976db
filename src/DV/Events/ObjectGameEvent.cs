/*
 * Fits the generic event to payloads of any engine object: addComponentTo gives AddListener the
 * component to attach, and getComponentCache returns the cache that component's registration
 * fills.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// Asset event carrying any engine object (a Sprite for the flashback); adds
    /// ObjectGameEventListener components.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(menuName = "Game Events/Object Event", fileName = "New Object Event")]
    public class ObjectGameEvent : GameEvent<UnityEngine.Object>
    {
        protected override IEventListener<GameEvent<UnityEngine.Object>, UnityEngine.Object> addComponentTo(GameObject go)
        {
            return go.AddComponent<ObjectGameEventListener>();
        }

        public override Dictionary<int, List<IEventListener<GameEvent<UnityEngine.Object>, UnityEngine.Object>>> getComponentCache()
        {
            // This static cache is shared by every ObjectGameEvent asset, so lookups keep only
            // listeners whose Event is the asking asset.
            return GameEventListener<UnityEngine.Object, ObjectGameEvent>.MonoBehaviourCache;
        }
    }
}
