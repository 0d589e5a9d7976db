// Stand-in for UnityEngine.Resources (the engine is not available here): the assets of the Resources
// folders are registered by the host (EngineStandIn.AddResource).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var o) ? o as T : null;
    }
}
