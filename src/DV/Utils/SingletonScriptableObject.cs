using System.Linq;
using UnityEngine;

namespace DV.Utils
{
    /// <summary>
    /// A ScriptableObject of which the game holds one asset, reached through <see cref="Instance"/>.
    /// Each subclass builds itself before the first scene (its [RuntimeInitializeOnLoadMethod] calls
    /// <see cref="BuildInstance"/>): the asset is loaded from Resources under the type's name, or made
    /// empty when none ships, and a hidden behaviour object that survives scene loads gives it the
    /// Awake, OnEnable, OnDisable and Update a component would get.
    /// </summary>
    public abstract class SingletonScriptableObject<T> : ScriptableObject where T : SingletonScriptableObject<T>
    {
        private static T instance;

        /// <summary>
        /// The runner of this singleton's hooks. One per singleton type; coroutines of the asset run on it.
        /// </summary>
        public static MonoBehaviour BehaviourInstance { get; private set; }

        /// <summary>
        /// The singleton asset. Asked before its [RuntimeInitializeOnLoadMethod] ran (or after it was
        /// destroyed), it is built on the spot.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    BuildInstance();
                }
                return instance;
            }
        }

        /// <summary>
        /// Loads the asset (Resources, under the type's name) and starts its behaviour instance. Nothing
        /// happens when both are alive; when either was destroyed (for example by a new run of the
        /// game in the same process) the missing part is made again.
        /// </summary>
        public static void BuildInstance()
        {
            bool assetAlive = instance != null;
            if (assetAlive && IsRunning(BehaviourInstance))
            {
                return;
            }

            if (!assetAlive)
            {
                T asset = Resources.Load<T>(typeof(T).Name);
                if (asset == null)
                {
                    asset = CreateInstance<T>();
                    asset.name = typeof(T).Name;
                }
                instance = asset;
            }

            // A runner left from before belongs to the asset it was made for; it stops with its
            // OnDisable before the new one starts.
            if (BehaviourInstance != null)
            {
                DestroyImmediate(BehaviourInstance.gameObject);
            }

            var go = new GameObject(typeof(T).Name + " (Behaviour)");
            go.SetActive(false);
            DontDestroyOnLoad(go);
            var runner = go.AddComponent<SingletonBehaviour>();
            T owner = instance;
            runner.onAwake = owner.BehaviourInstanceAwake;
            runner.onEnable = owner.BehaviourInstanceOnEnable;
            runner.onDisable = owner.BehaviourInstanceOnDisable;
            runner.onUpdate = owner.BehaviourInstanceUpdate;
            BehaviourInstance = runner;
            go.SetActive(true);
        }

        /// <summary>
        /// True when the runner is alive and still one of the loaded objects of its scene (a runner
        /// made while the engine was being torn down is not).
        /// </summary>
        private static bool IsRunning(MonoBehaviour runner)
        {
            if (runner == null)
            {
                return false;
            }
            GameObject go = runner.gameObject;
            return go.scene.GetRootGameObjects().Contains(go.transform.root.gameObject);
        }

        /// <summary>
        /// Called from the behaviour instance's Awake.
        /// </summary>
        public virtual void BehaviourInstanceAwake()
        {
        }

        /// <summary>
        /// Called from the behaviour instance's OnEnable.
        /// </summary>
        public virtual void BehaviourInstanceOnEnable()
        {
        }

        /// <summary>
        /// Called from the behaviour instance's OnDisable.
        /// </summary>
        public virtual void BehaviourInstanceOnDisable()
        {
        }

        /// <summary>
        /// Called from the behaviour instance's Update, once per frame.
        /// </summary>
        public virtual void BehaviourInstanceUpdate()
        {
        }
    }
}
