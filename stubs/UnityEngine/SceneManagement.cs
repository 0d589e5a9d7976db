// Stand-in for UnityEngine.SceneManagement (the engine is not available here). Scenes are not engine
// files: loading one destroys what is not DontDestroyOnLoad, runs the builder the host registered for its
// path or name (EngineStandIn.RegisterScene; none gives an empty scene) and raises sceneLoaded. A load
// happens at the start of the next frame; an async one a frame later.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int id;

        internal Scene(int handle) => id = handle;

        internal SceneManager.Info info => SceneManager.scenes.TryGetValue(id, out var i) ? i : null;

        public string name => info?.name;

        public string path => info?.path ?? "";

        /// <summary>
        /// Here this is the path's position among the scene builders the host registered, or -1 for
        /// a key none registered; in Unity it is the scene's index in the Build Settings.
        /// </summary>
        public int buildIndex => info?.buildIndex ?? -1;

        /// <summary>A loaded scene; an asset's objects belong to none.</summary>
        public bool IsValid() => info != null;

        public GameObject[] GetRootGameObjects()
        {
            int h = id;
            return GameObject.all.Where(g => g && g.transform.parent == null && g.sceneHandle == h).ToArray();
        }

        public bool Equals(Scene other) => id == other.id;

        public override bool Equals(object obj) => obj is Scene s && Equals(s);

        public override int GetHashCode() => id;

        public static bool operator ==(Scene a, Scene b) => a.id == b.id;

        public static bool operator !=(Scene a, Scene b) => a.id != b.id;
    }

    public static class SceneManager
    {
        internal sealed class Info
        {
            public string name, path;
            public int buildIndex;
        }

        internal const int DontDestroyOnLoadHandle = -1;
        internal static readonly Dictionary<int, Info> scenes = new Dictionary<int, Info>();
        internal static int activeHandle;
        static int nextHandle = 1;
        static readonly List<(string key, LoadSceneMode mode, AsyncOperation op, int frames)> pending = new List<(string, LoadSceneMode, AsyncOperation, int)>();

        static SceneManager()
        {
            scenes[DontDestroyOnLoadHandle] = new Info { name = "DontDestroyOnLoad", path = "", buildIndex = -1 };
            EngineStandIn.FrameBegun += ProcessPending;
        }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(activeHandle);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode, null, 0));

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op, 2));
            return op;
        }

        static void ProcessPending()
        {
            foreach (var p in pending.ToList())
            {
                pending.Remove(p);
                if (p.op != null && (p.frames > 1 || !p.op.allowSceneActivation))
                {
                    pending.Add((p.key, p.mode, p.op, p.frames - 1));
                    continue;
                }
                LoadNow(p.key, p.mode);
                p.op?.Complete();
            }
        }

        static void Unload(int handle)
        {
            var scene = new Scene(handle);
            // No sceneUnloaded event is raised here when a scene is unloaded, unlike Unity, which
            // raises it.
            foreach (var root in scene.GetRootGameObjects()) root.DestroyHierarchy();
            scenes.Remove(handle);
        }

        /// <summary>Loads at once: used by the boot and by the frame for the loads asked before it.</summary>
        internal static void LoadNow(string key, LoadSceneMode mode)
        {
            var builders = EngineStandIn.sceneBuilders;
            string path = builders.Keys.FirstOrDefault(k => k == key || Path.GetFileNameWithoutExtension(k) == key) ?? key;
            int index = builders.Keys.ToList().IndexOf(path);
            if (mode == LoadSceneMode.Single)
                foreach (var h in scenes.Keys.Where(h => h != DontDestroyOnLoadHandle).ToList()) Unload(h);
            int handle = nextHandle++;
            scenes[handle] = new Info { name = Path.GetFileNameWithoutExtension(path), path = path, buildIndex = index };
            int previous = activeHandle;
            activeHandle = handle;
            // A key with no registered builder still loads as an empty scene, after a Single load
            // has already unloaded the others; Unity refuses a scene that is not in the build
            // settings.
            if (builders.TryGetValue(path, out var build)) build();
            if (mode == LoadSceneMode.Additive && scenes.ContainsKey(previous)) activeHandle = previous;
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }

        internal static void Reset()
        {
            foreach (var h in scenes.Keys.Where(h => h != DontDestroyOnLoadHandle).ToList()) scenes.Remove(h);
            pending.Clear();
            activeHandle = 0;
            sceneLoaded = null;
        }
    }
}
