/*
 * Ties the generic GameEvent base to ScriptableObject payloads by naming the listener component it
 * adds and the cache that listener type keeps.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// Asset event carrying a ScriptableObject (the game's items); adds
    /// ScriptableObjectGameEventListener components.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(menuName = "Game Events/Scriptable Object Event", fileName = "New Scriptable Object Event")]
    public class ScriptableObjectGameEvent : GameEvent<ScriptableObject>
    {
        protected override IEventListener<GameEvent<ScriptableObject>, ScriptableObject> addComponentTo(GameObject go)
        {
            return go.AddComponent<ScriptableObjectGameEventListener>();
        }

        public override Dictionary<int, List<IEventListener<GameEvent<ScriptableObject>, ScriptableObject>>> getComponentCache()
        {
            // This cache is static on GameEventListener<ScriptableObject,
            // ScriptableObjectGameEvent>, so every listener of that pair shares one dictionary.
            return GameEventListener<ScriptableObject, ScriptableObjectGameEvent>.MonoBehaviourCache;
        }
    }
}
