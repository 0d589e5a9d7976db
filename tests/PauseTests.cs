/*
 * Drives the game through GameHost input commands to check pausing, and how pausing combines with
 * the settings menu, the Steam overlay and hit freezes. Each test enters the start scene through
 * PlayerMovementTests.EnterStartScene, then acts and asserts on Time.timeScale, DialogueTime, the
 * selected UI object and the pause snapshot. RecordPauseEvents hands back a list that its
 * listeners fill as the global pause events are raised, so a test can check the exact sequence.
 * Freezer builds a scene whose freezer the theory then triggers by raising the returned event
 * itself.
 */
using System.Collections.Generic;
using DV.Events;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

public class PauseTests
{
    /// <summary>
    /// Null when nothing is selected; compared against menu button names such as Continue, Exit and
    /// Game.
    /// </summary>
    static string Selected() => EventSystem.current.currentSelectedGameObject?.name;

    /// <summary>The names of GlobalEvents' pause events as they are raised, in order.</summary>
    static List<string> RecordPauseEvents()
    {
        var raised = new List<string>();
        var go = new GameObject("PauseEventsProbe");
        // Both listeners return false. The list keeps growing for the rest of the test, so
        // asserting the whole list also shows that no extra pause or unpause was raised.
        GlobalEvents.Instance.OnPause.AddListener(go, (c, v) => { raised.Add("OnPause"); return false; });
        GlobalEvents.Instance.OnUnPause.AddListener(go, (c, v) => { raised.Add("OnUnPause"); return false; });
        // The list fills only with events raised after this call, so it must be set up before the
        // action under test.
        return raised;
    }

    [Fact]
    public void J8_pause_freezes_time_and_dialogue_resume_restores_and_exit_loads_the_main_menu()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var raised = RecordPauseEvents();

        GameHost.Act("Pause");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(DialogueTime.isPaused);
        Assert.Equal("Continue", Selected());
        Assert.True(FMODStandIn.Last("snapshot:/Pause").IsPlaying);
        // While paused, right input must not move the player: x stays at the start position, 0.
        GameHost.Act("Horizontal 1 30");
        Assert.Equal(0f, player.Position.x);

        GameHost.Act("Submit");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(DialogueTime.isPaused);
        Assert.False(FMODStandIn.Last("snapshot:/Pause").IsPlaying);
        // Exactly one pause, then one unpause; a second OnPause from the Submit would appear as a
        // third entry.
        Assert.Equal(new[] { "OnPause", "OnUnPause" }, raised);
        GameHost.Act("wait 25");
        // The same input that was ignored while paused now has to carry the player past x 1.5.
        GameHost.Act("Horizontal 1 30");
        Assert.True(player.Position.x > 1.5f, $"x {player.Position.x}");

        GameHost.Act("Pause");
        // Two Downs move from Continue past the settings entry to Exit.
        GameHost.Act("Down");
        GameHost.Act("Down");
        Assert.Equal("Exit", Selected());
        GameHost.Act("Submit");
        GameHost.Act("wait 120");
        Assert.Equal(GameAssets.MainMenuScene, SceneManager.GetActiveScene().path);
        // Exit must restore the time scale as well, because Unity keeps Time.timeScale across
        // scene loads.
        Assert.Equal(1f, Time.timeScale);
        Assert.NotNull(Object.FindObjectOfType<MainMenu>());
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Settings_open_from_the_pause_menu_cancel_returns_to_it_and_pause_there_resumes_the_game()
    {
        PlayerMovementTests.EnterStartScene();
        var settings = Object.FindObjectOfType<SettingsMenu>();
        GameHost.Act("Pause");
        GameHost.Act("Down");
        GameHost.Act("Submit");
        GameHost.Act("wait 1");
        // Opening settings moves the selection to its Game entry and shows its group fully opaque.
        Assert.Equal("Game", Selected());
        Assert.Equal(1f, settings.settingsGroup.alpha);

        GameHost.Act("Cancel");
        Assert.Equal("Continue", Selected());
        Assert.Equal(0f, settings.settingsGroup.alpha);
        // Cancel returns to the pause menu without resuming, so time stays stopped.
        Assert.Equal(0f, Time.timeScale);

        GameHost.Act("Down");
        GameHost.Act("Submit");
        // Down and Submit reopen settings; a Pause pressed there closes settings, resumes the game
        // and hides the pause canvas.
        GameHost.Act("Pause");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, settings.settingsGroup.alpha);
        Assert.Equal(0f, Object.FindObjectOfType<PauseMenuUI>().AllCanvas.alpha);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void The_steam_overlay_pauses_the_game_and_closing_it_resumes()
    {
        PlayerMovementTests.EnterStartScene();
        var raised = RecordPauseEvents();
        // With no menu input at all, the overlay alone must pause the game and show the pause
        // menu.
        Steamworks.SteamStandIn.SetOverlayActive(true);
        GameHost.Act("wait 1");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1f, Object.FindObjectOfType<PauseMenuUI>().AllCanvas.alpha);

        Steamworks.SteamStandIn.SetOverlayActive(false);
        GameHost.Act("wait 1");
        Assert.Equal(1f, Time.timeScale);
        // Closing the overlay raises the single matching unpause.
        Assert.Equal(new[] { "OnPause", "OnUnPause" }, raised);
        TestData.AssertNoErrors();
    }

    /// <summary>A TimeFreezer or a SlowMotionControl listening to a hit-freeze event and to GlobalEvents' pause events.</summary>
    static FloatGameEvent Freezer(bool slowMotion)
    {
        // Each call makes a new FloatGameEvent asset. The pause events are the global ones, so the
        // Pause command reaches the freezer.
        var freeze = Build.Asset<FloatGameEvent>("HitFreeze");
        var paused = GlobalEvents.Instance.OnPause;
        var unpaused = GlobalEvents.Instance.OnUnPause;
        // Build.Scene returns an action, and the trailing () runs it at once, before the event is
        // returned.
        Build.Scene(() =>
        {
            var go = Build.Root("Freezer");
            if (slowMotion)
                Build.Add<SlowMotionControl>(go, f => (f.onFreeze, f.onPaused, f.onUnPaused) = (freeze, paused, unpaused));
            else
                Build.Add<TimeFreezer>(go, f => (f.onFreeze, f.onPaused, f.onUnPaused) = (freeze, paused, unpaused));
        })();
        return freeze;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void A_hit_freeze_slows_time_until_it_ends_but_a_pause_during_it_keeps_time_stopped(bool slowMotion)
    {
        PlayerMovementTests.EnterStartScene();
        var freeze = Freezer(slowMotion);
        // Raising 0.5 slows time to 0.02 after 10 waits; after 40 waits in total the freeze has
        // ended and time is back at 1.
        freeze.Raise(null, 0.5f);
        GameHost.Act("wait 10");
        Assert.Equal(0.02f, Time.timeScale);
        GameHost.Act("wait 30");
        Assert.Equal(1f, Time.timeScale);

        freeze.Raise(null, 0.5f);
        GameHost.Act("wait 10");
        // A pause is taken mid-freeze. The freeze ends during the 60 waits but must not restore
        // time while paused; only the second Pause brings it back to 1.
        GameHost.Act("Pause");
        GameHost.Act("wait 60");
        Assert.Equal(0f, Time.timeScale);
        GameHost.Act("Pause");
        Assert.Equal(1f, Time.timeScale);
        TestData.AssertNoErrors();
    }
}
