/*
 * Drives the credits scene through scripted input from a fresh boot and checks its built lines,
 * scrolling, speed control, ending and translated headers. Each test reaches the credits through
 * OpenCredits, which asserts the scene path before going on. The helpers then read state straight
 * from the live objects. Scrolled gives the builder's anchored y offset, Lines the text of each
 * child under the builder, and Block a named block's CanvasGroup alpha with the text of its first
 * two children.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

public class CreditsTests
{
    static string Scene() => SceneManager.GetActiveScene().path;

    /// <summary>
    /// The builder's own RectTransform moves as the credits scroll, so its anchored y is the
    /// distance scrolled, and 0 means scrolling has not begun.
    /// </summary>
    static float Scrolled() => ((RectTransform)Object.FindObjectOfType<CreditsTextBuilder>().transform).anchoredPosition.y;

    /// <summary>
    /// A child with no TMP_Text is listed by its object name instead, which is why TeamBlock shows
    /// up among the expected lines.
    /// </summary>
    static string[] Lines() => Object.FindObjectOfType<CreditsTextBuilder>().transform.Cast<Transform>()
        .Select(t => t.GetComponent<TMP_Text>()?.text ?? t.name).ToArray();

    /// <summary>A special block's alpha and its header and names.</summary>
    static (float, string, string) Block(string name)
    {
        var block = GameObject.Find(name).transform;
        return (block.GetComponent<CanvasGroup>().alpha, block.GetChild(0).GetComponent<TMP_Text>().text, block.GetChild(1).GetComponent<TMP_Text>().text);
    }

    static void Acts(params string[] lines)
    {
        foreach (var line in lines) GameHost.Act(line);
    }

    /// <summary>Boots on the main menu and opens the credits from it.</summary>
    static void OpenCredits(string data = null)
    {
        // A caller that already prepared a data folder passes it in, so whatever it saved there
        // carries into this boot.
        GameHost.Boot(data ?? TestData.NewFolder());
        Acts("wait 40", "Down", "Down", "Submit", "wait 80");
        Assert.Equal(GameAssets.CreditsScene, Scene());
    }

    [Fact]
    public void J9_the_credits_are_built_scroll_and_cancel_returns_to_the_main_menu()
    {
        OpenCredits();
        Assert.Equal(new[] { "Game design", "Ana\nLuis", "Music", "Marta", "Art", "Pablo", "TeamBlock" }, Lines());
        Acts("wait 200");
        Assert.Equal((1f, "A game by", "The Studio"), Block("StudioBlock"));
        Assert.Equal(0f, Scrolled());
        Acts("wait 280");
        float scrolled = Scrolled();
        Assert.True(scrolled > 0f);
        Acts("wait 60");
        // Precision 0 compares after rounding to whole units: the 60 between these reads should
        // add about 115 to the scroll.
        Assert.Equal(115f, Scrolled() - scrolled, 0);

        Acts("Cancel", "wait 90");
        Assert.Equal(GameAssets.MainMenuScene, Scene());
        Assert.Equal("Start", EventSystem.current.currentSelectedGameObject?.name);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void At_their_end_the_credits_thank_and_return_to_the_main_menu()
    {
        OpenCredits();
        Acts("wait 1560");
        Assert.Equal(1600f, Scrolled());
        Assert.Equal((1f, "Thank you for playing", ""), Block("ThanksBlock"));
        Acts("wait 60");
        Assert.Equal(GameAssets.CreditsScene, Scene());
        Acts("wait 120");
        Assert.Equal(GameAssets.MainMenuScene, Scene());
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Holding_down_speeds_the_credits_five_times_and_holding_up_stops_them()
    {
        OpenCredits();
        Acts("wait 420");
        float before = Scrolled();
        Acts("UIVertical -1 60");
        float fast = Scrolled() - before;
        // At normal speed the same 60 scrolls 115, so five times that is 575, and the range
        // accepts 555 to 595.
        Assert.InRange(fast, 5 * 115f - 20f, 5 * 115f + 20f);
        Acts("wait 1");
        before = Scrolled();
        Acts("UIVertical 1 60");
        Assert.InRange(Scrolled() - before, 0f, 4f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Translated_headers_follow_the_language_and_untranslated_ones_stay()
    {
        string data = TestData.NewFolder();
        GameHost.Boot(data);
        // This is set between two boots on the same folder, so the second boot starts in Spanish.
        // The Music header has no translation and keeps its text.
        PlayerPrefs.SetString("selected-locale v0.3", "es");
        OpenCredits(data);
        Assert.Equal(new[] { "Diseño", "Ana\nLuis", "Music", "Marta", "Arte", "Pablo", "TeamBlock" }, Lines());
        TestData.AssertNoErrors();
    }
}
