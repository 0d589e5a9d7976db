/*
 * Drives the main menu through GameHost with scripted input lines such as "wait N", "Submit",
 * "Down" and "Delete 70". It checks the selected UI object, the slot labels, the active scene and
 * the SaveGameManager state. Each test boots on a fresh folder from TestData.NewFolder, waits
 * frames, acts, and ends by asserting that no errors were logged. The demo test sets
 * UNITY_APPLICATION_VERSION before booting. The delete test writes a save, waits for its file,
 * then boots again on the same folder.
 */
using System.Linq;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

public class MainMenuTests
{
    /// <summary>
    /// The null-conditional gives null when nothing is selected, so the assertion fails on a
    /// mismatch instead of throwing.
    /// </summary>
    static string Selected() => EventSystem.current.currentSelectedGameObject?.name;

    /// <summary>
    /// Looks up the object by name, e.g. SlotLabel(2) finds "Slot2", and reads the first TMP_Text
    /// below it.
    /// </summary>
    static string SlotLabel(int slot) => GameObject.Find("Slot" + slot).GetComponentInChildren<TMP_Text>().text;

    static void Acts(params string[] lines)
    {
        // Lines run in the order given, each through GameHost.Act.
        foreach (var line in lines) GameHost.Act(line);
    }

    [Fact]
    public void J2_choosing_an_empty_slot_loads_the_start_spawn_points_scene()
    {
        GameHost.Boot(TestData.NewFolder());
        Acts("wait 40");
        Assert.Equal("Start", Selected());
        Assert.Equal("Slot 1 | New game", SlotLabel(1));
        Assert.Equal("Slot 3 | New game", SlotLabel(3));
        TestData.AssertNoErrors();

        // The first Submit on "Start" moves the selection to the first slot; the second Submit at
        // 33 chooses it.
        Acts("Submit", "wait 1");
        Assert.Equal("Slot1", Selected());
        Acts("Submit", "wait 60");
        Assert.Equal(GameAssets.StartScene, SceneManager.GetActiveScene().path);
        // The label "Slot 1" maps to index 0. Labels are one-based and currentSlot is zero-based,
        // the same mapping the delete test uses with slot 1 as "Slot 2".
        Assert.Equal(0, SaveGameManager.Instance.currentSlot);
        Assert.Same(GameAssets.StartSpawn, SaveGameManager.Instance.CurrentSave.currentSpawnPoint);
    }

    [Fact]
    public void J2_a_demo_build_shows_its_version_and_the_demo_start_which_loads_the_demo_spawn_point()
    {
        System.Environment.SetEnvironmentVariable("UNITY_APPLICATION_VERSION", "0.9d");
        try
        {
            GameHost.Boot(TestData.NewFolder());
            Acts("wait 40");
            Assert.Equal("StartDemo", Selected());
            Assert.False(Object.FindObjectOfType<MainMenu>().startGame.gameObject.activeSelf);
            Assert.Equal("0.9d", GameObject.Find("Version").GetComponent<TMP_Text>().text);
            Assert.True(GameObject.Find("DemoMark").GetComponent<TMP_Text>().enabled);

            Acts("Submit", "wait 60");
            Assert.Equal(GameAssets.StartScene, SceneManager.GetActiveScene().path);
            Assert.Equal(new Vector3(-3f, 0f), GameAssets.Players.getOne().Position);
            TestData.AssertNoErrors();
        }
        finally
        {
            // Cleared in finally, so the other tests boot as a non-demo build even when an
            // assertion fails.
            System.Environment.SetEnvironmentVariable("UNITY_APPLICATION_VERSION", null);
        }
    }

    [Fact]
    public void J2_a_long_delete_on_a_saved_slot_empties_it()
    {
        string data = TestData.NewFolder();
        GameHost.Boot(data);
        Acts("wait 2");
        var manager = SaveGameManager.Instance;
        manager.currentSlot = 1;
        manager.CurrentSave.currentSpawnPoint = GameAssets.StartSpawn;
        manager.commitCurrentSave();
        // The slot file is written by a task the save coroutine waits for.
        for (int i = 0; i < 500 && !System.IO.Directory.EnumerateFiles(data, "*save_slot_1_*").Any(f => new System.IO.FileInfo(f).Length > 0); i++)
        {
            // Each pass sleeps 1 ms and steps one frame so the save coroutine can advance, up to
            // 500 passes.
            System.Threading.Thread.Sleep(1);
            Acts("wait 1");
        }

        // Booting again on the same folder makes the menu read the slot from disk.
        GameHost.Boot(data);
        Acts("wait 40");
        Assert.StartsWith("Slot 2 | Old Lighthouse", SlotLabel(2));
        // The long "Delete 70" press is given on the second slot, one Down below Slot1.
        Acts("Submit", "wait 1", "Down", "Delete 70");
        Assert.Equal("Slot 2 | New game", SlotLabel(2));
        Assert.False(SaveGameManager.Instance.getSlot(1).isValid());
        // One start of the delete sound shows it played once for the long press.
        Assert.Equal(1, FMODStandIn.Last("event:/UI/Delete")?.StartCount);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J2_exit_quits_the_application()
    {
        GameHost.Boot(TestData.NewFolder());
        // Three Downs move the selection from "Start" to "Exit".
        Acts("wait 40", "Down", "Down", "Down");
        Assert.Equal("Exit", Selected());
        Acts("Submit", "wait 1");
        Assert.True(EngineStandIn.QuitRequested);
        TestData.AssertNoErrors();
    }
}
