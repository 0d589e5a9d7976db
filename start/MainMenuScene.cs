// The main menu scene, as its scene file would hold it: the event system, the camera, Steam, the glyphs,
// the brightness volume, rumble (answering the settings' vibration event), the dialogue language, the
// scene loader with its black overlay, and the menu canvas with the game's MainMenu and SettingsMenu and
// the panels, buttons, selectors, prompts and sounds they reference, the build's version and a "Demo" mark
// that a demo build shows. Each panel's NavigationSetup chains its buttons for up/down; texts are placeholders.
using System.Collections.Generic;
using DV.Events;
using FMODUnity;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly Color Selected = Color.white, Deselected = Color.gray;

    static void BuildMainMenu()
    {
        MenuServices();
        var camera = Build.Root("Main Camera", new Vector3(0f, 0f, -10f));
        camera.tag = "MainCamera";
        Build.Add<Camera>(camera);

        var rumble = Build.Root("Rumble");
        var rumbleManager = Build.Add<RumbleManager>(rumble);
        Build.Add<VoidGameEventListener>(rumble, l =>
        {
            l.gameEvent = GameAssets.VibrationChanged;
            EngineStandIn.AddPersistentListener(l.EventResponse, rumbleManager, nameof(RumbleManager.Rumble));
        });
        Build.Add<DialogueSystemLanguageManager>(Build.Root("DialogueSystemLanguage"));

        SceneLoaderRoot();

        var canvas = Build.Root("Canvas");
        Build.Add<Canvas>(canvas);

        var main = Panel(canvas, "MainMenu");
        var start = MenuButton(main, "Start", "Start game");
        var startDemo = MenuButton(main, "StartDemo", "Start demo");
        var settingsButton = MenuButton(main, "Settings", "Settings");
        var credits = MenuButton(main, "Credits", "Credits");
        var exit = MenuButton(main, "Exit", "Exit");

        var slots = Panel(canvas, "Slots");
        var slot1 = MenuButton(slots, "Slot1", "");
        var slot2 = MenuButton(slots, "Slot2", "");
        var slot3 = MenuButton(slots, "Slot3", "");
        var slotsBack = MenuButton(slots, "Back", "Back");

        var levels = Panel(canvas, "Levels");
        var levelsBack = MenuButton(levels, "Back", "Back");

        var settings = BuildSettings(canvas);

        Build.Add<MainMenu>(canvas, m =>
        {
            m.SceneLoadEvent = GameAssets.SceneLoad;
            m.mainMenu = main.GetComponent<CanvasGroup>();
            m.startGame = start;
            m.startGameDemo = startDemo;
            m.exitGame = exit;
            m.settings = settingsButton;
            m.showCredits = credits;
            m.slotSelection = slots.GetComponent<CanvasGroup>();
            m.firstSlot = slot1;
            m.secondSlot = slot2;
            m.thirdSlot = slot3;
            m.backButton = slotsBack;
            m.levelSelection = levels.GetComponent<CanvasGroup>();
            m.levelBackButton = levelsBack;
            m.settingsMenu = settings;
            m.backPrompt = Prompt(canvas, "BackPrompt", "[0] Back", "UICancel");
            m.deletePrompt = Prompt(canvas, "DeletePrompt", "Hold [0] Delete", "UIDelete");
            m.creditsSpawn = GameAssets.CreditsSpawn;
            m.backSoundFMOD = FMODStandIn.Event("event:/UI/Back");
            m.deleteSoundFMOD = FMODStandIn.Event("event:/UI/Delete");
            m.GlobalEffect = Build.Child<ParticleSystem>(canvas, "GlobalEffect");
            m.SaveGameSlot = GameAssets.Text("slot");
            m.SaveGameNewFile = GameAssets.Text("newfile");
        });

        Build.Add<BuildVersion>(Build.Child<TextMeshProUGUI>(canvas, "Version").gameObject);
        var demoMark = Build.Child<TextMeshProUGUI>(canvas, "DemoMark", t => { t.text = "Demo"; t.enabled = false; });
        Build.Add<ConditionalDemoActions>(canvas, c => c.EnableOnDemo = new List<Component> { demoMark });
    }

    /// <summary>What the menus of every scene rest on: the event system, Steam, the glyphs and the brightness volume.</summary>
    static void MenuServices()
    {
        Build.Add<EventSystem>(Build.Root("EventSystem"));
        Build.Add<SteamManager>(Build.Root("SteamManager"));
        // Private serialized fields of a private type, given as the scene file holds them.
        Build.Add<ControllerGlyphs>(Build.Root("ControllerGlyphs"), g => JsonUtility.FromJsonOverwrite(GameAssets.ControllerGlyphsData, g));

        var brightness = Build.Root("Brightness");
        var volume = Build.Add<Volume>(brightness, v => v.sharedProfile = GameAssets.BrightnessProfile);
        Build.Add<BrightnessManager>(brightness, b => b.brigthnessVolume = volume);
    }

    /// <summary>The settings menu and its four panels (main, game, graphics, audio), the control mapper and its back prompt.</summary>
    static SettingsMenu BuildSettings(GameObject canvas)
    {
        var root = Build.Child(canvas, "Settings");

        var main = Panel(root, "Main");
        var gameButton = MenuButton(main, "Game", "Game");
        var controls = MenuButton(main, "Controls", "Controls");
        var graphicsButton = MenuButton(main, "Graphics", "Graphics");
        var volumes = MenuButton(main, "Audio", "Audio");
        var back = MenuButton(main, "Back", "Back");

        var game = Panel(root, "GameSettings");
        var language = EnumRow(game, "Language");
        var vibration = EnumRow(game, "Vibration");
        var screenshake = EnumRow(game, "ScreenShake");
        var gameBack = MenuButton(game, "Back", "Back");

        var graphics = Panel(root, "GraphicsSettings");
        var brightness = SliderRow(graphics, "Brightness");
        var resolution = EnumRow(graphics, "Resolution");
        var fullscreen = EnumRow(graphics, "Fullscreen");
        var quality = EnumRow(graphics, "Quality");
        var vsync = EnumRow(graphics, "Vsync");
        var graphicsBack = MenuButton(graphics, "Back", "Back");

        var audio = Panel(root, "AudioSettings");
        var master = SliderRow(audio, "Master");
        var music = SliderRow(audio, "Music");
        var ambient = SliderRow(audio, "Ambient");
        var effects = SliderRow(audio, "Effects");
        var audioBack = MenuButton(audio, "Back", "Back");

        var mapper = Build.Child<ControlMapper>(root, "ControlMapper", m => m.language = GameAssets.MapperLanguage);
        MapperTab(mapper, "GameplayTab", 0, new Vector3(-100f, 0f, 0f));
        MapperTab(mapper, "MenusTab", 1, new Vector3(100f, 0f, 0f));
        var prompt = Prompt(root, "BackPrompt", "[0] Back", "UICancel");

        return Build.Add<SettingsMenu>(root, s =>
        {
            s.settingsGroup = main.GetComponent<CanvasGroup>();
            s.controls = controls;
            s.graphics = graphicsButton;
            s.volumes = volumes;
            s.game = gameButton;
            s.backButtonSettings = back;
            s.settingsGameGroup = game.GetComponent<CanvasGroup>();
            s.languaje = language;
            s.vibration = vibration;
            s.vibrationEvent = GameAssets.VibrationChanged;
            s.screenshake = screenshake;
            s.shakeListeners = GameAssets.ShakeListeners;
            s.backButtonSettingsGame = gameBack;
            s.settingsGraphicsGroup = graphics.GetComponent<CanvasGroup>();
            s.brightness = brightness;
            s.resolution = resolution;
            s.fullscreen = fullscreen;
            s.quality = quality;
            s.vsync = vsync;
            s.backButtonSettingsGraphics = graphicsBack;
            s.controlMapper = mapper;
            s.settingsAudioGroup = audio.GetComponent<CanvasGroup>();
            s.master = master;
            s.music = music;
            s.ambient = ambient;
            s.effects = effects;
            s.backButtonSettingsAudio = audioBack;
            s.EnabledEnum = GameAssets.Text("enabled");
            s.DisabledEnum = GameAssets.Text("disabled");
            s.WindowedEnum = GameAssets.Text("windowed");
            s.FullscreenEnum = GameAssets.Text("fullscreen");
            s.QualityLevels = new[] { GameAssets.Text("quality.0"), GameAssets.Text("quality.1"), GameAssets.Text("quality.2"), GameAssets.Text("quality.3") };
            s.backPrompt = prompt;
            s.languageEntries = new[]
            {
                new SettingsMenu.LanguageEntry("en", GameAssets.Text("language.en")),
                new SettingsMenu.LanguageEntry("es", GameAssets.Text("language.es")),
            };
        });
    }

    /// <summary>A map category tab of the control mapper's window, which switches the category when selected.</summary>
    static void MapperTab(ControlMapper mapper, string name, int mapCategoryId, Vector3 position)
    {
        var go = Build.Child(mapper.gameObject, name, position);
        Build.Add<Button>(go);
        var info = Build.Add<ButtonInfo>(go, b =>
        {
            b.identifier = "MapCategorySelected";
            b.intData = mapCategoryId;
        });
        Build.Add<ControlMapperAutoselect>(go, a => a.info = info);
    }

    /// <summary>A menu panel: a CanvasGroup the menus show and hide, and a NavigationSetup chaining its selectables top to bottom.</summary>
    static GameObject Panel(GameObject parent, string name)
    {
        var panel = Build.Child(parent, name);
        Build.Add<CanvasGroup>(panel);
        Build.Add<NavigationSetup>(panel);
        return panel;
    }

    /// <summary>A menu button with its label, its sounds and its label tint.</summary>
    static Button MenuButton(GameObject parent, string name, string label)
    {
        var go = Build.Child(parent, name);
        var button = Build.Add<Button>(go);
        var text = Build.Child<TextMeshProUGUI>(go, "Label", t => t.text = label);
        Build.Add<ButtonSoundEffect>(go);
        Build.Add<ButtonTextTintEffect>(go, t =>
        {
            t.text = text;
            t.button = button;
            t.selected = Selected;
            t.deselected = Deselected;
        });
        return button;
    }

    /// <summary>A selectable row showing one option of a list, with its arrows.</summary>
    static EnumSelector EnumRow(GameObject parent, string name)
    {
        var go = Build.Child(parent, name);
        Build.Add<Selectable>(go);
        return Build.Add<EnumSelector>(go, e =>
        {
            e.Enum = Build.Child<TextMeshProUGUI>(go, "Value");
            e.arrowLeft = Build.Child<Image>(go, "ArrowLeft");
            e.arrowRight = Build.Child<Image>(go, "ArrowRight");
            e.ArrowsColor = Selected;
        });
    }

    /// <summary>A selectable row with a 0..10 slider and its arrows (the slider itself is left out of the navigation).</summary>
    static SliderSelector SliderRow(GameObject parent, string name)
    {
        var go = Build.Child(parent, name);
        Build.Add<Selectable>(go);
        return Build.Add<SliderSelector>(go, s =>
        {
            s.slider = Build.Child<Slider>(go, "Slider", sl =>
            {
                sl.maxValue = 10f;
                sl.wholeNumbers = true;
            });
            s.arrowLeft = Build.Child<Image>(go, "ArrowLeft");
            s.arrowRight = Build.Child<Image>(go, "ArrowRight");
            s.arrowColor = Selected;
        });
    }

    /// <summary>A prompt on the menu canvas, hidden at start, showing the glyph of one UI action.</summary>
    static ActionPrompt Prompt(GameObject parent, string name, string text, string action)
    {
        var go = Build.Child(parent, name);
        var group = Build.Add<CanvasGroup>(go);
        return Build.Add<ActionPrompt>(go, p =>
        {
            p.keepSize = false;
            p.Prompt = text;
            p.Actions = new List<string> { action };
            p.canvasGroup = group;
            p.text = Build.Child<TextMeshProUGUI>(go, "Text");
        });
    }
}
