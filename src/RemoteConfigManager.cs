/*
 * Fetches a set of boolean flags from Unity Remote Config and keeps them as public fields on a
 * single shared instance. Awake claims the static Instance. If BuildGameManager enables remote
 * config, Start initializes Unity services and signs in anonymously when online, then selects the
 * environment, subscribes ApplyRemoteSettings and requests a fetch. ApplyRemoteSettings copies the
 * flags from the fetched app config and logs them. Until a fetch completes, every flag stays
 * false.
 */
using System.Text;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.RemoteConfig;
using UnityEngine;

public partial class RemoteConfigManager : MonoBehaviour
{
    // Singleton instance pattern
    public static RemoteConfigManager Instance { get; private set; }

    // Variables to store remote-configurable values
    [System.NonSerialized] public bool playerDied = false;
    /// <summary>
    /// Each flag reads the config key with the same name, and a missing key yields false.
    /// </summary>
    [System.NonSerialized] public bool sceneFinished = false;
    [System.NonSerialized] public bool checkpointReached = false;
    [System.NonSerialized] public bool sceneLoaded = false;
    [System.NonSerialized] public bool vanitasCollected = false;
    [System.NonSerialized] public bool pageCollected = false;
    [System.NonSerialized] public bool gameFinished = false;

    private async Task InitializeRemoteConfigAsync()
    {
        //Initializing Unity's authetication and core services, however check your internet connection
        await UnityServices.InitializeAsync();

        //Checking if the player is already Signed in
        if (!AuthenticationService.Instance.IsSignedIn)
        {
            //If not already logged, log the user in
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }
    }
    async Task Start()
    {
        // Return if the configuration is not supposed to be run
        if (!BuildGameManager.Instance.RemoteConfig)
        {
            // Returning here leaves every flag false and never subscribes to fetch results.
            return;
        }

        // Without a connection, initialization and sign-in are skipped, but the environment is
        // still set and a fetch is still requested below.
        if (Utilities.CheckForInternetConnection())
        {
            await InitializeRemoteConfigAsync();
        }

        // The environment is set before the fetch so the request targets it.
        RemoteConfigService.Instance.SetEnvironmentID(BuildGameManager.GetCurrentUnityEnvironmentID());
        Debug.Log("Started on remote config environment: " + BuildGameManager.GetCurrentUnityEnvironmentName());

        // Setting up callback for when the config is fetched
        RemoteConfigService.Instance.FetchCompleted += ApplyRemoteSettings;

        // Fetch the configuration
        RemoteConfigService.Instance.FetchConfigs(new userAttributes(), new appAttributes());
    }

    /// <summary>
    /// Reached only through the FetchCompleted subscription made in Start.
    /// </summary>
    private void ApplyRemoteSettings(ConfigResponse configResponse)
    {
        // Conditionally update settings, depending on the response's origin
        switch (configResponse.requestOrigin)
        {
            // Cached and remote responses are read the same way. Any other origin leaves the
            // fields as they were, though they are still logged below.
            case ConfigOrigin.Cached:
                playerDied = RemoteConfigService.Instance.appConfig.GetBool("playerDied", false);
                sceneFinished = RemoteConfigService.Instance.appConfig.GetBool("sceneFinished", false);
                checkpointReached = RemoteConfigService.Instance.appConfig.GetBool("checkpointReached", false);
                sceneLoaded = RemoteConfigService.Instance.appConfig.GetBool("sceneLoaded", false);
                vanitasCollected = RemoteConfigService.Instance.appConfig.GetBool("vanitasCollected", false);
                pageCollected = RemoteConfigService.Instance.appConfig.GetBool("pageCollected", false);
                gameFinished = RemoteConfigService.Instance.appConfig.GetBool("gameFinished", false);
                break;
            case ConfigOrigin.Remote:
                playerDied = RemoteConfigService.Instance.appConfig.GetBool("playerDied", false);
                sceneFinished = RemoteConfigService.Instance.appConfig.GetBool("sceneFinished", false);
                checkpointReached = RemoteConfigService.Instance.appConfig.GetBool("checkpointReached", false);
                sceneLoaded = RemoteConfigService.Instance.appConfig.GetBool("sceneLoaded", false);
                vanitasCollected = RemoteConfigService.Instance.appConfig.GetBool("vanitasCollected", false);
                pageCollected = RemoteConfigService.Instance.appConfig.GetBool("pageCollected", false);
                gameFinished = RemoteConfigService.Instance.appConfig.GetBool("gameFinished", false);
                break;
        }

        // The origin is logged on every completed fetch, including fetches whose values were not
        // applied.
        Debug.Log($"RemoteConfig fetched, origin: {configResponse.requestOrigin}");

        // Debug Logging
        var builder = new StringBuilder();
        builder.AppendLine($"- playerDied: {playerDied}");
        builder.AppendLine($"- sceneFinished: {sceneFinished}");
        builder.AppendLine($"- checkpointReached: {checkpointReached}");
        builder.AppendLine($"- sceneLoaded: {sceneLoaded}");
        builder.AppendLine($"- vanitasCollected: {vanitasCollected}");
        builder.AppendLine($"- pageCollected: {pageCollected}");
        builder.AppendLine($"- gameFinished: {gameFinished}");

        Debug.Log(builder.ToString());
    }

    /// <summary>
    /// The first instance to wake keeps Instance, and a later one removes only this component,
    /// leaving its GameObject in place.
    /// </summary>
    private async void Awake()
    {
        // Singleton instantiation
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
        
    }
}
