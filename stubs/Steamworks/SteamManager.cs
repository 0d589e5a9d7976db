// Stand-in for SteamManager, the sample script of Steamworks.NET (global namespace), not available
// here. One per game, kept across scenes: on Awake it initializes Steam (always succeeds here), each
// Update runs the Steam callbacks, and on destroy it shuts Steam down. DispatchedManager (a project
// addition) tells that the manager is gone, so callbacks need no unregistering.
using Steamworks;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    static SteamManager instance;

    bool initialized;

    static SteamManager()
    {
        EngineStandIn.ResetHooks += () =>
        {
            instance = null;
            DispatchedManager = false;
        };
    }

    /// <summary>True once a SteamManager has awoken and initialized Steam, until it is destroyed.</summary>
    public static bool Initialized => instance != null && instance.initialized;

    /// <summary>True once the manager has been destroyed and Steam shut down.</summary>
    public static bool DispatchedManager { get; private set; }

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(transform.root.gameObject);
        initialized = SteamAPI.Init();
        DispatchedManager = false;
    }

    void Update()
    {
        if (initialized) SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if (!ReferenceEquals(instance, this)) return;
        if (initialized) SteamAPI.Shutdown();
        initialized = false;
        instance = null;
        DispatchedManager = true;
    }
}
