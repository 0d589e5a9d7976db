using System;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;
using static AchievementsManager;

public class AchievementTests
{
    const string TestScene = "Assets/Scenes/Test.unity";

    /// <summary>Steam's objects, the level's spawner at the start spawn point, and a ledge whose trigger unlocks the fall achievement; the player walks right towards it.</summary>
    static Rigidbody2D BuildLevel()
    {
        Rigidbody2D body = null;
        Build.Scene(() =>
        {
            var steam = Build.Root("Steam");
            Build.Add<SteamManager>(steam);
            Build.Add<SteamIntegration>(steam);
            Build.Add<CharacterActorSpawner>(Build.Root("Spawner"), s =>
            {
                s.spawnPoint = GameAssets.StartSpawn;
                s.debugSpawner = true;
                s.FMODMusicEvent = Build.Asset<FMODGameEvent>("MusicOrder");
                s.FMODAmbientEvent = Build.Asset<FMODGameEvent>("AmbientOrder");
            });
            var ledge = Build.Root("Ledge", new Vector3(3f, 0f, 0f));
            Build.Add<BoxCollider2D>(ledge, c => c.isTrigger = true);
            var detector = Build.Add<TriggerDetector>(ledge, d => d.TriggerOnEnter = true);
            var trigger = Build.Add<AchievementTrigger>(ledge, a => a.achievement = AchievementEnum.ACHIEVEMENT_FALL);
            // The detector's enter event calls UnlockAchievement on the trigger as a persistent
            // listener, so entering the ledge unlocks ACHIEVEMENT_FALL.
            EngineStandIn.AddPersistentListener(detector.OnEnter, trigger, "UnlockAchievement");
            var player = Build.Root("Player");
            body = Build.Add<Rigidbody2D>(player, r => r.bodyType = RigidbodyType2D.Kinematic);
            Build.Add<BoxCollider2D>(player);
        })();
        return body;
    }

    static Achievement Fall => AchievementsManager.Instance.AllAchievements.Single(a => a.achievementID == AchievementEnum.ACHIEVEMENT_FALL);

    [Fact]
    public void J37_an_unlock_is_queued_and_set_on_Steam_and_after_a_restart_Steam_and_the_activity_states_come_back()
    {
        SteamStandIn.ClearAchievements();
        // Each enum value is defined on Steam with its lower-case name as display name, which is
        // what the name check after the restart reads back.
        foreach (AchievementEnum id in Enum.GetValues(typeof(AchievementEnum)))
            SteamStandIn.DefineAchievement(id.ToString(), id.ToString().ToLowerInvariant(), "");
        string folder = TestData.NewFolder();
        GameHost.Boot(folder, TestScene);
        var body = BuildLevel();
        // The spawner saved the game at the start spawn point: the level's task and its activity began.
        Assert.Contains("TASK_LEVEL_HERONS_SANCTUARY:ONGOING", PlayerPrefs.GetString(AchievementsManager.activityStatusKey));

        body.velocity = new Vector2(6f, 0f);
        // Stepping stops as soon as Steam records any unlock, capped at 60 frames.
        for (int i = 0; i < 60 && SteamStandIn.UnlockedAchievements.Count == 0; i++) EngineStandIn.Step();
        var log = Debug.entries.Select(e => e.message).ToList();
        int unlocked = log.IndexOf("Unlocking on Steamworks: ACHIEVEMENT_FALL");
        // The enqueue must be logged before the Steam unlock; if no unlock was logged, its index
        // is -1 and the range 0..-2 fails.
        Assert.InRange(log.IndexOf("Enqueued Achievement: ACHIEVEMENT_FALL"), 0, unlocked - 1);
        Assert.Empty(AchievementsManager.Instance.pendingAchievements);
        Assert.True(Fall.achieved);
        Assert.Equal(new[] { "ACHIEVEMENT_FALL" }, SteamStandIn.UnlockedAchievements);

        GameHost.Boot(folder, TestScene);
        Assert.False(Fall.achieved);
        Activity game = AchievementsManager.Instance.AllActivities.Single();
        Assert.Equal(TaskState.ONGOING, game.state);
        Assert.Equal(TaskState.ONGOING, game.tasks[0].state);
        // The rebuilt player is never given a velocity, so the achievement can only come back from
        // Steam's record, within three frames.
        BuildLevel();
        EngineStandIn.Step(3);
        Assert.True(Fall.achieved);
        Assert.Equal("achievement_fall", Fall.name);
        Assert.Single(AchievementsManager.Instance.AllAchievements, a => a.achieved);
        TestData.AssertNoErrors();
    }
}
