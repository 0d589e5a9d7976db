/*
 * Binds the generic GameEvent base to the visibility payload by naming the listener component it
 * adds and that listener type's cache.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// Asset event carrying whether a renderer is visible; adds RendererVisibilityGameEventListener
    /// components.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(menuName = "Game Events/Renderer Visibility Event", fileName = "New Renderer Visibility Event")]
    public class RendererVisibilityGameEvent : GameEvent<RendererVisibility>
    {
        protected override IEventListener<GameEvent<RendererVisibility>, RendererVisibility> addComponentTo(GameObject go)
        {
            return go.AddComponent<RendererVisibilityGameEventListener>();
        }

        public override Dictionary<int, List<IEventListener<GameEvent<RendererVisibility>, RendererVisibility>>> getComponentCache()
        {
            // Static fields exist once per closed generic type, so this cache belongs only to this
            // payload and event pair.
            return GameEventListener<RendererVisibility, RendererVisibilityGameEvent>.MonoBehaviourCache;
        }
    }
}
