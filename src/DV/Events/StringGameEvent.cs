/*
 * Ties the generic GameEvent base to string payloads by naming the listener component it adds and
 * that listener type's static cache.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// Asset event carrying a string; adds StringGameEventListener components.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(menuName = "Game Events/String Event", fileName = "New String Event")]
    public class StringGameEvent : GameEvent<string>
    {
        protected override IEventListener<GameEvent<string>, string> addComponentTo(GameObject go)
        {
            return go.AddComponent<StringGameEventListener>();
        }

        public override Dictionary<int, List<IEventListener<GameEvent<string>, string>>> getComponentCache()
        {
            // The cache is static on the closed generic listener type, so only string listeners of
            // StringGameEvent share it.
            return GameEventListener<string, StringGameEvent>.MonoBehaviourCache;
        }
    }
}
