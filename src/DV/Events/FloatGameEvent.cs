/*
 * Ties float payloads into the event system: GameEvent calls these overrides when it adds a
 * listener and when it finds listeners by object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// Asset event carrying a float; adds FloatGameEventListener components.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(menuName = "Game Events/Float Event", fileName = "New Float Event")]
    public class FloatGameEvent : GameEvent<float>
    {
        protected override IEventListener<GameEvent<float>, float> addComponentTo(GameObject go)
        {
            // Called only when the object has no listener of this asset yet; addHandler then calls
            // Listen on it, which registers it in the shared cache.
            return go.AddComponent<FloatGameEventListener>();
        }

        public override Dictionary<int, List<IEventListener<GameEvent<float>, float>>> getComponentCache()
        {
            return GameEventListener<float, FloatGameEvent>.MonoBehaviourCache;
        }
    }
}
