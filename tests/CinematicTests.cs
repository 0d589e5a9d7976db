/*
 * Builds small cutscene scenes on top of the start scene with the Build helpers, steps frames
 * through GameHost.Act and checks timeline markers, letterbox bands, a readable inspected letter,
 * an attention camera, the level-name banner and the flashback overlay. Bands() and Letter()
 * assemble fixtures that several tests share. Bands() also reassigns the static show and hide
 * events, so it must run before anything in the same scene build is wired to those events. Each
 * test ends with TestData.AssertNoErrors, so any error logged during the run fails it.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DV.Events;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;

public class CinematicTests
{
    /// <summary>
    /// Set by every Bands() call and read when routers and the attention event are configured; the
    /// BlackBands and whatever raises these events must hold the same two assets for a raise to
    /// reach the bands.
    /// </summary>
    static VoidGameEvent showBands, hideBands;

    /// <summary>The letterbox bands of the HUD canvas, answering the show and hide events; the HUD fades the other way.</summary>
    static BlackBands Bands()
    {
        showBands = Build.Asset<VoidGameEvent>("ShowBlackBands");
        hideBands = Build.Asset<VoidGameEvent>("HideBlackBands");
        var canvas = Build.Root("HUD");
        Build.Add<Canvas>(canvas);
        var hud = Build.Child<CanvasGroup>(canvas, "Timer");
        return Build.Add<BlackBands>(canvas, b =>
        {
            b.top = Build.Child<Image>(canvas, "Top");
            b.bottom = Build.Child<Image>(canvas, "Bottom");
            // Shown positions: the top band goes to y -120 and the bottom to +120. The tests treat
            // a top anchoredPosition of -120 as shown and Vector2.zero as hidden.
            b.topVisiblePos = new Vector2(0f, -120f);
            b.bottomVisiblePos = new Vector2(0f, 120f);
            // The timer group fades opposite to the bands: the tests expect its alpha to be 0
            // while the bands show and 1 once they hide.
            b.hideWithBands = new List<CanvasGroup> { hud };
            b.ShowBlackBands = showBands;
            b.HideBlackBands = hideBands;
        });
    }

    /// <summary>A marker of the director's timeline at the time, on a track bound to the object (null: the director's).</summary>
    static void Marker<T>(PlayableDirector director, double time, Object boundTo, System.Action<T> fields) where T : Marker
    {
        // Creates a marker asset named after its type, sets its time and then runs the caller's
        // fields, so a caller could still override the time. The marker then goes on a track bound
        // to boundTo, or on the director's own track when boundTo is null.
        TimelineStandIn.AddMarker(director, Build.Asset<T>(typeof(T).Name, m =>
        {
            m.time = time;
            fields(m);
        }), boundTo);
    }

    [Fact]
    public void J33_timeline_markers_take_control_show_bands_order_music_and_play_sounds_then_give_control_back()
    {
        // Both order events append to one list, so the later assertion checks the order in which
        // the two orders were raised as well as their actions.
        var player = PlayerMovementTests.EnterStartScene();
        var musicOrder = Build.Asset<TrackOrderGameEvent>("MusicOrder");
        var ambientOrder = Build.Asset<TrackOrderGameEvent>("AmbientOrder");
        var orders = new List<TrackOrder.Action>();
        var probe = new GameObject("OrderProbe");
        musicOrder.AddListener(probe, (c, o) => { orders.Add(o.action); return false; });
        ambientOrder.AddListener(probe, (c, o) => { orders.Add(o.action); return false; });

        BlackBands bands = null;
        PlayableDirector director = null;
        CharacterSoundEffect keeper = null;
        Transform door = null;
        Build.Scene(() =>
        {
            bands = Bands();
            var cutscene = Build.Root("Cutscene", new Vector3(3f, 0f));
            director = Build.Add<PlayableDirector>(cutscene);
            Build.Add<PlayerControlRouter>(cutscene, r =>
            {
                r.EnablePlayerControl = GameAssets.EnablePlayerControl;
                r.DisablePlayerControl = GameAssets.DisablePlayerControl;
                r.ShowBlackBands = showBands;
                r.HideBlackBands = hideBands;
            });
            Build.Add<TrackOrderRouter>(cutscene, r =>
            {
                r.musicTrackOrderEvent = musicOrder;
                r.ambientTrackOrderEvent = ambientOrder;
            });
            Build.Add<FMODSignalRouter>(cutscene);
            door = Build.Root("Door", new Vector3(6f, 1f)).transform;
            keeper = Build.Add<CharacterSoundEffect>(Build.Root("Keeper", new Vector3(4f, 0.8f)), s =>
            {
                s.position = s.transform;
                s.Effects = new List<CharacterSoundEffect.CharacterSoundEffectParameters>
                {
                    new CharacterSoundEffect.CharacterSoundEffectParameters
                    {
                        reference = "knock",
                        FOMDEvent = new FMODEvent { Event = FMODStandIn.Event("event:/Keeper/Knock") },
                        action = CharacterSoundEffect.SoundAction.Play,
                    },
                };
            });
        })();
        // The timeline lasts 4 seconds; the markers sit at 0.5, 1.0, 1.5, two at 2.0, and 3.0
        // seconds.
        TimelineStandIn.SetDuration(director, 4.0);
        // Binds the exposed name "door" to the door transform; the thunder signal's Anchor names
        // it, so the sound is expected at the door's position (6, 1).
        director.SetReferenceValue("door", door);
        Marker<PlayerControlMarker>(director, 0.5, null, m => m.PlayerControl = PlayerControlMarker.Control.Disable);
        Marker<TrackOrderMarker>(director, 1.0, null, m =>
        {
            m.musicTrackOrder = new TrackOrder { action = TrackOrder.Action.Fade, volume = 0.5f, fadeTime = 2f };
            m.ambientTrackOrder = new TrackOrder { action = TrackOrder.Action.Mute };
        });
        Marker<FMODSignal>(director, 1.5, null, m =>
        {
            m.FMODEvent = new FMODEvent { Event = FMODStandIn.Event("event:/Cutscene/Thunder") };
            m.Anchor = new ExposedReference<Transform> { exposedName = "door" };
        });
        // Bound to the keeper, so the signal plays the keeper's "knock" entry, and the sound is
        // expected at the keeper's position (4, 0.8).
        Marker<SoundEffectSignal>(director, 2.0, keeper, m => m.soundEffect = "knock");
        // This Enable marker is inactive; the test still expects the player unable to move after
        // 130 frames, and control comes back after the active Enable marker at 3.0 seconds.
        Marker<PlayerControlMarker>(director, 2.0, null, m =>
        {
            m.PlayerControl = PlayerControlMarker.Control.Enable;
            m.active = false;
        });
        Marker<PlayerControlMarker>(director, 3.0, null, m => m.PlayerControl = PlayerControlMarker.Control.Enable);

        director.Play();
        GameHost.Act("wait 100");
        // After 100 frames the bands have slid in and the HUD group sits at alpha 0; the 30 frames
        // of input that follow leave x at 0 because control is disabled.
        Assert.Equal(new Vector2(0f, -120f), bands.top.rectTransform.anchoredPosition);
        Assert.Equal(0f, bands.hideWithBands[0].alpha);
        GameHost.Act("Horizontal 1 30");
        Assert.Equal(0f, player.Position.x);
        Assert.Equal(new[] { TrackOrder.Action.Fade, TrackOrder.Action.Mute }, orders);
        Assert.Equal(new Vector3(6f, 1f), FMODStandIn.Last("event:/Cutscene/Thunder").Position);
        var knock = FMODStandIn.Last("event:/Keeper/Knock");
        Assert.True(knock.IsPlaying);
        Assert.Equal(new Vector3(4f, 0.8f), knock.Position);

        GameHost.Act("wait 120");
        // By now the 4-second timeline has ended and the director reports Paused; the bands are
        // back at zero and the HUD is at alpha 1 again.
        Assert.Equal(PlayState.Paused, director.state);
        Assert.Equal(Vector2.zero, bands.top.rectTransform.anchoredPosition);
        Assert.Equal(1f, bands.hideWithBands[0].alpha);
        GameHost.Act("Horizontal 1 30");
        // Control is back, so 30 frames of input carry the player past x 1.5.
        Assert.True(player.Position.x > 1.5f, $"x {player.Position.x}");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Bands_toggled_off_while_sliding_in_stay_hidden()
    {
        PlayerMovementTests.EnterStartScene();
        BlackBands bands = null;
        Build.Scene(() => bands = Bands())();
        GameHost.Act("wait 1");
        // Show starts the slide in, and 20 frames later, while it is still moving, ToggleInstant
        // turns the bands off; 90 frames later both bands must sit at zero and the HUD at alpha 1,
        // so the unfinished slide does not bring them back.
        bands.Show();
        GameHost.Act("wait 20");
        bands.ToggleInstant();
        GameHost.Act("wait 90");
        Assert.Equal(Vector2.zero, bands.top.rectTransform.anchoredPosition);
        Assert.Equal(Vector2.zero, bands.bottom.rectTransform.anchoredPosition);
        Assert.Equal(1f, bands.hideWithBands[0].alpha);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// A prompt under the parent that shows "[0]" for a single action; the tests read whether it is
    /// visible from its CanvasGroup's alpha.
    /// </summary>
    static ActionPrompt Prompt(GameObject parent, string name, string action)
    {
        var go = Build.Child(parent, name);
        var group = Build.Add<CanvasGroup>(go);
        return Build.Add<ActionPrompt>(go, p =>
        {
            p.keepSize = false;
            p.Prompt = "[0]";
            p.Actions = new List<string> { action };
            p.canvasGroup = group;
            p.text = Build.Child<TextMeshProUGUI>(go, "Text");
        });
    }

    /// <summary>
    /// A letter of three pages the player inspects: its trigger area, the inspect interactable, its close-up
    /// camera, and the reading canvas (the page template 600 wide in a row spaced 40, the page counter, the
    /// prompts, the backing).
    /// </summary>
    static CinematicItem Letter()
    {
        // Each key gets an English and a Spanish entry in the "UI" table, so the language test can
        // switch locales and compare every page.
        var texts = new[]
        {
            ("letter.1", "Dear keeper,", "Querido farero,"), ("letter.2", "the lamp is out.", "la lámpara se apagó."), ("letter.3", "Come back.", "Vuelve."),
        };
        foreach (var (key, en, es) in texts)
        {
            LocalizationStandIn.AddEntry("UI", key, "en", en);
            LocalizationStandIn.AddEntry("UI", key, "es", es);
        }
        CinematicItem letter = null;
        Build.Scene(() =>
        {
            var item = Build.Root("Letter", new Vector3(2f, 0.8f));
            Build.Add<BoxCollider2D>(item, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(2f, 2f);
            });
            var inspect = Build.Add<InspectInteractable>(item, i =>
            {
                i.instantInteraction = true;
                i.type = InspectInteractable.Type.ScriptControlled;
            });
            var camera = Build.Child(item, "CM Letter");
            Build.Add<CinemachineVirtualCamera>(camera);
            var handler = Build.Add<VirtualCameraHandler>(camera, h => h.SimpleTransformTarget = item.transform);
            var ui = Build.Child(item, "Reading");
            Build.Add<Canvas>(ui);
            var pages = Build.Child(ui, "Pages");
            // Pages are 600 wide with 40 between them, so one page step is 640: turning to page 2
            // moves the Pages row to x -640.
            Build.Add<HorizontalLayoutGroup>(pages, g => g.spacing = 40f);
            var template = Build.Child<TextMeshProUGUI>(pages, "Page", t => t.rectTransform.sizeDelta = new Vector2(600f, 300f));
            letter = Build.Add<CinematicItem>(item, c =>
            {
                c.Inspect = inspect;
                c.vCamera = handler;
                c.exitPrompt = Prompt(ui, "ExitPrompt", "UICancel");
                c.rightPrompt = Prompt(ui, "RightPrompt", "right");
                c.leftPrompt = Prompt(ui, "LeftPrompt", "left");
                c.pagesText = Build.Child<TextMeshProUGUI>(ui, "PageCount");
                c.MessageTemplate = template.gameObject;
                c.TextBackground = Build.Child<SpriteRenderer>(item, "Backing");
                c.messages = new List<LocalizedString> { GameAssets.Text("letter.1"), GameAssets.Text("letter.2"), GameAssets.Text("letter.3") };
                c.CinematicStarted = Build.Asset<VoidGameEvent>("CinematicStarted");
                c.CinematicEnded = Build.Asset<VoidGameEvent>("CinematicEnded");
                c.interactionFMOD = new FMODEvent { Event = FMODStandIn.Event("event:/Letter/Open") };
            });
        })();
        return letter;
    }

    /// <summary>
    /// Name of the active virtual camera of the first Cinemachine brain, or null when none is
    /// active.
    /// </summary>
    static string Live() => CinemachineCore.Instance.GetActiveBrain(0).ActiveVirtualCamera?.VirtualCameraGameObject.name;

    [Fact]
    public void A_cinematic_item_takes_the_camera_and_control_turns_its_pages_and_gives_them_back_once_read()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var letter = Letter();
        var pages = letter.MessageTemplate.transform.parent as RectTransform;
        // Fifteen frames to the right bring the player into the letter's 2 by 2 trigger at x 2
        // before Interact.
        GameHost.Act("Horizontal 1 15");
        GameHost.Act("Interact");
        GameHost.Act("wait 90");
        // The letter's camera is live on page 1 of 3; the right prompt is shown and the exit
        // prompt stays hidden until the last page is reached.
        Assert.Equal("CM Letter", Live());
        Assert.Equal("1/3", letter.pagesText.text);
        Assert.Equal(1f, letter.rightPrompt.canvasGroup.alpha);
        Assert.Equal(0f, letter.exitPrompt.canvasGroup.alpha);

        // Cancel on the first page does not end the reading: the next input still turns to page 2.
        GameHost.Act("Cancel");
        GameHost.Act("UIHorizontal 1 5");
        GameHost.Act("wait 30");
        Assert.Equal("2/3", letter.pagesText.text);
        Assert.Equal(-640f, pages.anchoredPosition.x);
        Assert.Equal("the lamp is out.", pages.GetChild(1).GetComponent<TextMeshProUGUI>().text);
        // The second of these inputs comes on the last page, and the counter stays at 3/3.
        GameHost.Act("UIHorizontal 1 5");
        GameHost.Act("UIHorizontal 1 5");
        GameHost.Act("wait 30");
        Assert.Equal("3/3", letter.pagesText.text);
        Assert.Equal(1f, letter.exitPrompt.canvasGroup.alpha);
        Assert.Equal("CM Letter", Live());

        // With the last page reached, Cancel ends the reading; 65 frames later the start camera is
        // live again, the letter can be inspected again and the player moves.
        GameHost.Act("Cancel");
        GameHost.Act("wait 65");
        Assert.Equal("CM Start", Live());
        Assert.True(letter.Inspect.interactableNow);
        float x = player.Position.x;
        GameHost.Act("Horizontal 1 30");
        Assert.True(player.Position.x > x + 1.5f, $"x {x} -> {player.Position.x}");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_cinematic_items_pages_follow_a_change_of_language()
    {
        PlayerMovementTests.EnterStartScene();
        var letter = Letter();
        var pages = letter.MessageTemplate.transform.parent;
        // No frame is stepped after selecting Spanish, so the pages must already hold the new
        // texts when the locale changes.
        LocalizationSettings.SelectedLocale = LocalizationStandIn.AddLocale("es", "Spanish");
        Assert.Equal(new[] { "Querido farero,", "la lámpara se apagó.", "Vuelve." },
            new[] { 0, 1, 2 }.Select(i => pages.GetChild(i).GetComponent<TextMeshProUGUI>().text));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void An_attention_event_shows_a_place_with_bands_then_blends_back_and_returns_control_before_the_blend_ends()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var input = player.CharacterBrain.GetComponent<RewiredInputHandler>();
        AttentionEvent attention = null;
        BlackBands bands = null;
        Build.Scene(() =>
        {
            bands = Bands();
            var go = Build.Root("Attention", new Vector3(10f, 3f, -10f));
            Build.Add<CinemachineVirtualCamera>(go);
            var handler = Build.Add<VirtualCameraHandler>(go, h => h.SimpleTransformTarget = go.transform);
            attention = Build.Add<AttentionEvent>(go, a =>
            {
                a.EnablePlayerControl = GameAssets.EnablePlayerControl;
                a.DisablePlayerControl = GameAssets.DisablePlayerControl;
                a.ShowBlackBands = showBands;
                a.HideBlackBands = hideBands;
                a.CameraHandler = handler;
                a.timeInAttention = 1f;
            });
        })();
        var brain = CinemachineCore.Instance.GetActiveBrain(0);
        // True while the named camera counts as live for Cinemachine, which during a blend
        // includes the camera being left.
        bool Blending(string from) => CinemachineCore.Instance.IsLive(GameObject.Find(from).GetComponent<CinemachineVirtualCamera>());

        // While the brain blends, the camera it leaves is still live (as CameraActivationControl sees it).
        attention.StartAttention();
        // After 70 frames the attention camera is active while the blend from the start camera is
        // still running; input is off and the bands are shown.
        GameHost.Act("wait 70");
        Assert.Equal("Attention", Live());
        Assert.True(Blending("CM Start"));
        Assert.False(input.enabled);
        Assert.Equal(new Vector2(0f, -120f), bands.top.rectTransform.anchoredPosition);

        // The first blend has ended, and the brain sits at the attention camera's position.
        GameHost.Act("wait 70");
        Assert.False(Blending("CM Start"));
        Assert.Equal(new Vector3(10f, 3f, -10f), brain.transform.position);
        // Once timeInAttention (1 second) is over, the start camera is active again, but input is
        // still off.
        GameHost.Act("wait 60");
        Assert.Equal("CM Start", Live());
        Assert.False(input.enabled);
        // Input returns while the blend back is still running, then after 60 more frames the blend
        // has ended and the bands are hidden.
        GameHost.Act("wait 60");
        Assert.True(input.enabled);
        Assert.True(Blending("Attention"));
        GameHost.Act("wait 60");
        Assert.False(Blending("Attention"));
        Assert.Equal(Vector2.zero, bands.top.rectTransform.anchoredPosition);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void The_level_banner_shows_the_places_name_holds_then_hides_and_ignores_names_while_showing()
    {
        // Boots straight into the start scene with a fresh data folder, without entering it as a
        // player.
        GameHost.Boot(TestData.NewFolder(), GameAssets.StartScene);
        var nameEvent = Build.Asset<ScriptableObjectGameEvent>("LevelName");
        LevelPresentation banner = null;
        Build.Scene(() =>
        {
            var go = Build.Root("LevelPresentation");
            Build.Add<Canvas>(go);
            banner = Build.Add<LevelPresentation>(go, l =>
            {
                l.nameEvent = nameEvent;
                l.UI = Build.Add<CanvasGroup>(go);
                l.groupTransform = Build.Child<RectTransform>(go, "Group");
                l.text = Build.Child<TextMeshProUGUI>(l.groupTransform.gameObject, "Name");
            });
        })();
        GameHost.Act("wait 1");
        Assert.Equal(0f, banner.UI.alpha);
        // At rest the banner is hidden and its group is 300 by 140.
        Assert.Equal(new Vector2(300f, 140f), banner.groupTransform.sizeDelta);

        // After 60 frames the start spawn's name is shown at full alpha and the group has grown to
        // 1685 wide.
        nameEvent.Raise(null, GameAssets.StartSpawn.PointName);
        GameHost.Act("wait 60");
        Assert.Equal("Old Lighthouse", banner.text.text);
        Assert.Equal(1f, banner.UI.alpha);
        Assert.Equal(1f, banner.text.color.a);
        Assert.Equal(new Vector2(1685f, 140f), banner.groupTransform.sizeDelta);
        // A name raised while the banner shows is ignored; the text is checked at once, with no
        // frame stepped.
        nameEvent.Raise(null, GameAssets.CreditsSpawn.PointName);
        Assert.Equal("Old Lighthouse", banner.text.text);

        // After 200 frames the banner is hidden and back to its rest size, and a name raised now
        // is taken at once.
        GameHost.Act("wait 200");
        Assert.Equal(0f, banner.UI.alpha);
        Assert.Equal(new Vector2(300f, 140f), banner.groupTransform.sizeDelta);
        nameEvent.Raise(null, GameAssets.CreditsSpawn.PointName);
        Assert.Equal("Credits", banner.text.text);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_flashback_flashes_its_picture_or_the_default_one_then_fades_out()
    {
        GameHost.Boot(TestData.NewFolder(), GameAssets.StartScene);
        var flashbackEvent = Build.Asset<ObjectGameEvent>("Flashback");
        // Two separate 1 by 1 sprites, so Assert.Same can tell the default picture from the one
        // sent with the event.
        var blank = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        var memory = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        Flashback flashback = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Flashback");
            Build.Add<Canvas>(go);
            flashback = Build.Add<Flashback>(go, f =>
            {
                f.flashbackEvent = flashbackEvent;
                f.screenImage = Build.Child<Image>(go, "Screen");
                f.defaultSprite = blank;
                f.post = Build.Add<EventDrivenPostProcessing>(go);
                f.group = Build.Add<CanvasGroup>(go);
                f.sound = FMODStandIn.Event("event:/Flashback");
            });
        })();
        Assert.Equal(0f, flashback.group.alpha);

        // Six frames after the event, the image shows the sent sprite, the group and the
        // post-processing weight are both at 1, and the flashback sound has been started.
        flashbackEvent.Raise(null, memory);
        GameHost.Act("wait 6");
        Assert.Same(memory, flashback.screenImage.sprite);
        Assert.Equal(1f, flashback.group.alpha);
        Assert.Equal(1f, flashback.post.weight);
        Assert.NotNull(FMODStandIn.Last("event:/Flashback"));
        GameHost.Act("wait 70");
        Assert.Equal(0f, flashback.group.alpha);
        Assert.Equal(0f, flashback.post.weight);

        // Trigger without a sprite falls back to defaultSprite and shows the group at once, before
        // any frame is stepped.
        flashback.Trigger();
        Assert.Same(blank, flashback.screenImage.sprite);
        Assert.Equal(1f, flashback.group.alpha);
        TestData.AssertNoErrors();
    }
}
