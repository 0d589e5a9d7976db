// Part of the engine stand-in for rendering (the engine is not available here): nothing is drawn,
// but after LateUpdate, where the engine renders, each enabled camera raises
// RenderPipelineManager.beginCameraRendering (in depth order), and every live renderer's visibility
// is computed against the cameras; renderers that come into or leave view send OnBecameVisible /
// OnBecameInvisible to the components of their object, as in the engine.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class RenderLoop
    {
        static bool hooked;
        static readonly List<Renderer> renderers = new List<Renderer>();
        static readonly HashSet<Renderer> renderersSet = new HashSet<Renderer>();

        internal static void Ensure()
        {
            if (hooked) return;
            hooked = true;
            EngineStandIn.LateUpdated += Render;
            EngineStandIn.ResetHooks += () =>
            {
                renderers.Clear();
                renderersSet.Clear();
                Camera.enabledCameras.Clear();
            };
        }

        internal static void Add(Renderer r)
        {
            Ensure();
            if (renderersSet.Add(r)) renderers.Add(r);
        }

        internal static void Remove(Renderer r)
        {
            r.visible = false;
            if (renderersSet.Remove(r)) renderers.Remove(r);
        }

        static void Render()
        {
            Camera.enabledCameras.RemoveAll(c => !c);
            var cameras = Camera.enabledCameras.Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToList();
            foreach (var cam in cameras)
            {
                if (!cam || !cam.isActiveAndEnabled) continue;
                Rendering.RenderPipelineManager.BeginCameraRendering(new Rendering.ScriptableRenderContext(), cam);
            }
            foreach (var r in renderers.ToList())
            {
                if (!r) { Remove(r); continue; }
                bool seen = r.enabled && r.gameObject.activeInHierarchy && r.HasContent && Seen(r, cameras);
                if (seen == r.visible) continue;
                r.visible = seen;
                string message = seen ? "OnBecameVisible" : "OnBecameInvisible";
                foreach (var c in r.gameObject.components.ToList())
                    if (c && !(c is Renderer)) Messages.Send(c, message);
            }
        }

        static bool Seen(Renderer r, List<Camera> cameras)
        {
            if (cameras.Count == 0) return false;
            int layerBit = 1 << r.gameObject.layer;
            Bounds b = r.bounds;
            foreach (var cam in cameras)
                if (cam && (cam.cullingMask & layerBit) != 0 && cam.Sees(b)) return true;
            return false;
        }
    }
}
