/*
 * Drives analytics and remote config through one walk into a level-end trigger, once with both
 * build switches on and once with both off. The remote config file allows scene-finished events
 * and forbids game-finished ones, so with everything on exactly one event is expected, even though
 * the trigger reports both.
 */
using System.IO;
using Unity.Services.Core;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
    const string TestScene = "Assets/Scenes/Test.unity";

    /// <summary>
    /// Boots with the build's analytics and remote config switches, the remote config answering that
    /// scenes finished are recorded and game endings are not, and a level whose end trigger reports
    /// both; the player walks into it.
    /// </summary>
    static void PlayToTheEnd(bool analytics, bool remoteConfig)
    {
        string folder = TestData.NewFolder();
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "remote-config.json"), "{ \"sceneFinished\": true, \"gameFinished\": false }");
        GameHost.Boot(folder, TestScene);
        // The switches are set after boot but before the scene is built, so the managers added
        // below see them when they start.
        BuildGameManager.Instance.Analytics = analytics;
        BuildGameManager.Instance.RemoteConfig = remoteConfig;
        Rigidbody2D body = null;
        Build.Scene(() =>
        {
            var services = Build.Root("Services");
            Build.Add<AnalyticsManager>(services);
            Build.Add<RemoteConfigManager>(services);
            var end = Build.Root("LevelEnd", new Vector3(3f, 2f, 0f));
            Build.Add<BoxCollider2D>(end, c => { c.isTrigger = true; c.size = new Vector2(1f, 6f); });
            var detector = Build.Add<TriggerDetector>(end, d => d.TriggerOnEnter = true);
            var analyticsTrigger = Build.Add<AnalyticsTrigger>(end);
            EngineStandIn.AddPersistentListener(detector.OnEnter, analyticsTrigger, "TriggerSceneFinished");
            EngineStandIn.AddPersistentListener(detector.OnEnter, analyticsTrigger, "TriggerSaviorFinished");
            var player = Build.Root("Player");
            body = Build.Add<Rigidbody2D>(player, r => r.bodyType = RigidbodyType2D.Kinematic);
            Build.Add<BoxCollider2D>(player);
        })();
        body.velocity = new Vector2(6f, 0f);
        EngineStandIn.Step(60);
    }

    [Fact]
    public void J38_with_analytics_on_the_events_the_remote_config_allows_are_recorded_with_their_data()
    {
        PlayToTheEnd(analytics: true, remoteConfig: true);
        Assert.Equal("production", UnityServicesStandIn.EnvironmentName);
        // The list holds every AcquisitionSource call, so Single also proves the call was made
        // once, with channel None.
        Assert.Equal("None", Assert.Single(UnityServicesStandIn.AcquisitionSources).Channel);
        var (name, data) = Assert.Single(UnityServicesStandIn.RecordedEvents);
        Assert.Equal("sceneFinished", name);
        Assert.Equal("Test", data["sceneName"]);
        // The event data carries the trigger's world position, matching LevelEnd at (3, 2).
        Assert.Equal(3f, data["wordX"]);
        Assert.Equal(2f, data["worldY"]);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J38_with_analytics_and_remote_config_off_in_the_build_nothing_is_recorded()
    {
        PlayToTheEnd(analytics: false, remoteConfig: false);
        Assert.Null(Object.FindObjectOfType<AnalyticsManager>());
        // Initialized is set only by UnityServices.InitializeAsync, so false here means nothing
        // called it with the switches off.
        Assert.False(UnityServicesStandIn.Initialized);
        Assert.False(RemoteConfigManager.Instance.sceneFinished);
        Assert.Empty(UnityServicesStandIn.RecordedEvents);
        TestData.AssertNoErrors();
    }
}
