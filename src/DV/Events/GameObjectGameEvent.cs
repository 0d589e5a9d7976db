using System.Collections.Generic;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// Asset event carrying a GameObject; adds GameObjectGameEventListener components.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(menuName = "Game Events/GameObject Event", fileName = "New GameObject Event")]
    public class GameObjectGameEvent : GameEvent<GameObject>
    {
        protected override IEventListener<GameEvent<GameObject>, GameObject> addComponentTo(GameObject go)
        {
            return go.AddComponent<GameObjectGameEventListener>();
        }

        public override Dictionary<int, List<IEventListener<GameEvent<GameObject>, GameObject>>> getComponentCache()
        {
            return GameEventListener<GameObject, GameObjectGameEvent>.MonoBehaviourCache;
        }

        /// <summary>
        /// Raises the event with the context as it is; its target is the payload, as a Context made
        /// from a GameObject (src/Dead2D.cs) tells about that object, the way the enemies raise their
        /// own object when they die.
        /// </summary>
        public void Raise(Context context)
        {
            Deliver(context, context.target);
        }
    }
}
