/*
 * Holds build and platform settings in a ScriptableObject singleton built before the first scene
 * loads. At that point Platform is set to Windows, which replaces the Switch initializer and any
 * serialized value. MouseAndKeyboard is derived from Platform, and the Unity environment name or
 * ID follows ForcedEnvironment and falls back to production. BuildLocations groups output paths
 * per store.
 */
using DV.Utils;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BuildGameManager", menuName = "Singletons/Build Game Manager", order = 0)]
public class BuildGameManager : SingletonScriptableObject<BuildGameManager>
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void BeforeSceneLoad()
    {
        BuildInstance();
        // Runs on every start, so the hidden Platform field always reads Windows at runtime unless
        // other code changes it later.
        Instance.Platform = PlatformTypes.Windows;
    }

    public ZTestMode ZTest = ZTestMode.Transparent;

    [HideInInspector]
    public PlatformTypes Platform = PlatformTypes.Switch;
    public bool MouseAndKeyboard
    {
        get
        {
            // True only for the three desktop platforms; PlayStation and Switch return false.
            return Platform == PlatformTypes.Windows || Platform == PlatformTypes.Linux || Platform == PlatformTypes.OSX;
        }
    }

    public StoreIntegration Store;

    [HeaderAttribute("Batch Build")]
    public bool CopyToBuildLocations = true;
    public bool ClearAddressablesCache = true;

    public bool TrailerMode;

    [HeaderAttribute("Unity Cloud")]
    public UnityEnvironment ForcedEnvironment;

    public bool Analytics = false;
    public bool RemoteConfig = false;
    public bool RebuildAddressables = false;

    public static string GetCurrentUnityEnvironmentID()
    {
        return GetCurrentUnityEnvironment(false);
    }

    public static string GetCurrentUnityEnvironmentName()
    {
        return GetCurrentUnityEnvironment(true);
    }

    /// <summary>
    /// ForcedEnvironment None leaves production. For example, development_editor with useName true
    /// returns "development-editor", and with false returns that environment's ID string. Any value
    /// without its own case, production included, takes the production strings.
    /// </summary>
    private static string GetCurrentUnityEnvironment(bool useName)
    {
        UnityEnvironment env = UnityEnvironment.production;
        // Forced Build environment in Scriptable Object
        if (Instance.ForcedEnvironment != UnityEnvironment.None)
        {
            env = Instance.ForcedEnvironment;
        }

        switch (env)
        {
            case UnityEnvironment.development_builds:
                return (useName ? "development-builds" : "YOUR_DEVELOPMENT_BUILDS_ENVIRONMENT_ID");
            case UnityEnvironment.development_editor:
                return (useName ? "development-editor" : "YOUR_DEVELOPMENT_EDITOR_ENVIRONMENT_ID");
            case UnityEnvironment.production:
            default:
                return (useName ? "production" : "YOUR_PRODUCTION_ENVIRONMENT_ID");
        }
    }

    public List<BuildLocation> BuildLocations;

    [System.Serializable]
    public enum PlatformTypes
    {
        Windows,
        Linux,
        OSX,
        PlayStation,
        Switch
    }

    [System.Serializable]
    public enum StoreIntegration
    {
        None,
        Steamworks,
        GOG,
        EpicStore,
        PlayStation4,
        PlayStation5,
        Switch,
        XBox
    }

    [System.Serializable]
    public enum ZTestMode
    {
        Transparent,
        Magenta,
        Disabled
    }

    [System.Serializable]
    public class BuildLocation
    {
        public StoreIntegration Store;
        public List<BuildPaths> Paths;
    }

    [System.Serializable]
    public class BuildPaths
    {
        public bool IncludeInBatchBuild;
        public string BuildLocation;
        public string Destination;
        public string TemplatePath;
    }

    [System.Serializable]
    public enum UnityEnvironment
    {
        None,
        production,
        development_builds,
        development_editor
    }
    

    public class BuildDefinition
    {
        public StoreIntegration Store;
    }
}
