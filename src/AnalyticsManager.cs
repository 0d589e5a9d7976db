/*
 * Sends gameplay analytics events through Unity Gaming Services once initialization succeeds.
 * Awake initializes the services for the build's environment, checks consents and registers the
 * store as the acquisition source, then sets the static Awaken flag. Each static Record method is
 * first gated by its own remote-config flag, then rebuilds a shared static parameter dictionary
 * and uploads it as a custom event only if Awaken is set. Callers may record at any time, but
 * events recorded before initialization finishes, or after it fails, are not uploaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using Unity.Services.Analytics;
using UnityEngine.SceneManagement;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Static so the ready state outlives this component and can be read by the static Record
    /// methods. It stays false until every await in Awake has completed.
    /// </summary>
    private static bool Awaken = false;
    private async void Awake()
    {
        // With analytics turned off, only this component is removed. Awaken remains false, so
        // Record calls still check their remote-config flags but upload nothing.
        if (!BuildGameManager.Instance.Analytics) 
        {
            Destroy(this);
            return;
        }
        try
        {
            var environment = BuildGameManager.GetCurrentUnityEnvironmentName();
            var environmentOptions = new InitializationOptions()
                .SetEnvironmentName(environment);

            Debug.Log("Started on analytics environment: " + environment);

            // Services must be initialized before the consent check and the acquisition call. If
            // either await throws, execution never reaches the line that sets Awaken.
            await UnityServices.InitializeAsync(environmentOptions);
            await AnalyticsService.Instance.CheckForRequiredConsents();
            // The same store string fills every acquisition field.
            var acquisitionData = BuildGameManager.Instance.Store.ToString();

            AnalyticsService.Instance.AcquisitionSource(new AcquisitionSourceParameters
            {
                Channel = acquisitionData,
                CampaignId = acquisitionData,
                CreativeId = acquisitionData,
                CampaignName = acquisitionData,
                Provider = acquisitionData //i.e "Apple App Store",
            
            });

            Awaken = true;
        }
        catch (ConsentCheckException e)
        {
            // Something went wrong and you may need to prompt for consent again.
        }
    }
    private static void LogEvent(string eventName)
    {
    }

    /// <summary>
    /// Shared by every Record method and reused between events. Each method clears it before
    /// filling it, so keys from one event do not carry into the next; for example, actorName and
    /// entityName from playerDied would otherwise appear on a following pageCollected.
    /// </summary>
    static Dictionary<string,object> parameters = new Dictionary<string, object>(10);

    /// <summary>
    /// Adds three entries: the active scene name and the x and y of the given position.
    /// </summary>
    private static void fillSceneAndPosition(Vector2 position)
    {
        parameters["sceneName"] = SceneManager.GetActiveScene().name;
        parameters["wordX"] = position.x;
        parameters["worldY"] = position.y;
    }

    public static void RecordGameFinished(string actorName)
    {
        if (!RemoteConfigManager.Instance.gameFinished)
            return;

        parameters.Clear();
        parameters["actorName"] = actorName;
        if (Awaken)
            AnalyticsService.Instance.CustomData("gameFinished", parameters);

        LogEvent("gameFinished");
    }
    public static void RecordPageCollected(Vector2 position)
    {
        if (!RemoteConfigManager.Instance.pageCollected)
            return;

        parameters.Clear();
        fillSceneAndPosition(position);
        if(Awaken)
            AnalyticsService.Instance.CustomData("pageCollected", parameters);

        LogEvent("pageCollected");
    }
    public static void RecordVanitasCollected(Vector2 position)
    {
        if (!RemoteConfigManager.Instance.vanitasCollected)
            return;

        parameters.Clear();
        fillSceneAndPosition(position);
        if (Awaken)
            AnalyticsService.Instance.CustomData("vanitasCollected", parameters);

        LogEvent("vanitasCollected");
    }
    public static void RecordSceneLoaded(Vector2 position)
    {
        if (!RemoteConfigManager.Instance.sceneLoaded)
            return;

        parameters.Clear();
        fillSceneAndPosition(position);
        if (Awaken)
            AnalyticsService.Instance.CustomData("sceneLoaded", parameters);

        LogEvent("sceneLoaded");
    }
    public static void RecordCheckpointReached(Vector2 position)
    {
        if (!RemoteConfigManager.Instance.checkpointReached)
            return;

        parameters.Clear();
        fillSceneAndPosition(position);
        if (Awaken)
            AnalyticsService.Instance.CustomData("checkpointReached", parameters);

        LogEvent("checkpointReached");
    }
    public static void RecordSceneFinished(Vector2 position)
    {
        if (!RemoteConfigManager.Instance.sceneFinished)
            return;

        parameters.Clear();
        fillSceneAndPosition(position);
        if (Awaken)
            AnalyticsService.Instance.CustomData("sceneFinished", parameters);

        LogEvent("sceneFinished");
    }
    /// <summary>
    /// Sends five entries: the scene name, both coordinates, the actor name and the entity name.
    /// </summary>
    public static void RecordPlayerDied(Vector2 position, string actorName, string entityName)
    {
        if (!RemoteConfigManager.Instance.playerDied)
            return;

        parameters.Clear();
        fillSceneAndPosition(position);
        parameters["actorName"] = actorName;
        parameters["entityName"] = entityName;
        if (Awaken)
            AnalyticsService.Instance.CustomData("playerDied", parameters);

        LogEvent("playerDied");
    }
}
