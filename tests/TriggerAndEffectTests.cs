/*
 * Builds small scenes from code and checks scene logic components. These include a trigger area
 * whose named events switch a gate with lifecycle events, an activation constraint and a flash, as
 * well as overdraw groups under each z-test mode, randomized grass sprites, a loading spinner
 * turning while paused, a canvas scaler following the window's shape, and a proximity enabler.
 * Helpers make named blank sprites and UnityEvents with persistent listeners, so components call
 * their targets through events wired like inspector ones. Frame timings assume 60 frames per
 * second.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class TriggerAndEffectTests
{
    const string TestScene = "Assets/Scenes/Test.unity";

    /// <summary>
    /// Each sprite is a blank 100 by 100 texture at 100 pixels per unit, so it is one unit square.
    /// Only the name matters, since assertions compare sprites by name or by reference.
    /// </summary>
    static List<Sprite> Sprites(params string[] names) => names.Select(name =>
    {
        var sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = name;
        return sprite;
    }).ToList();

    /// <summary>An inspector UnityEvent calling one method of the target (with its argument, if any).</summary>
    static UnityEvent Call(Object target, string method, params object[] args)
    {
        var e = new UnityEvent();
        // The listener is persistent and calls method on target by name, passing args.
        EngineStandIn.AddPersistentListener(e, target, method, args);
        return e;
    }

    static NamedEvents.NamedEventGroup Named(string name, Object target, string method, params object[] args)
        => new NamedEvents.NamedEventGroup { name = name, action = Call(target, method, args) };

    [Fact]
    public void J36_walking_through_an_area_calls_its_named_events_which_switch_a_gate_whose_lifecycle_events_and_dependants_follow()
    {
        PlayerMovementTests.EnterStartScene();
        GameObject gate = null, lamp = null, sign = null;
        SpriteRenderer lever = null, gateSprite = null, glow = null, lampSprite = null;
        var lampSprites = Sprites("LampA", "LampB", "LampC");
        Build.Scene(() =>
        {
            var room = Build.Root("Room");
            // The sign, the lamp and the gate are hidden when the room loads.
            sign = Build.Child(room, "Sign", new Vector3(8f, 2f, 0f));
            sign.SetActive(false);
            lamp = Build.Child(room, "Lamp", new Vector3(9f, 3f, 0f));
            lamp.SetActive(false);
            lampSprite = Build.Add<SpriteRenderer>(lamp);
            // The sprite is randomized on start, not on awake. The lamp is inactive at load, so
            // its sprite is picked when the constraint first activates it.
            Build.Add<SpriteRandomizer>(lamp, r => { r.sprites = lampSprites; r.randomizeOnAwake = false; r.randomizeOnStart = true; });

            // The gate: awake reveals the sign, enable/disable light and darken it, start flashes its glow
            // (and so does every later enable); its constraint carries the lamp (the list has an empty slot).
            gate = Build.Child(room, "Gate", new Vector3(9f, 0f, 0f));
            // The gate is inactive at load, so its OnAwake and OnStart run only when the area
            // first opens it.
            gate.SetActive(false);
            gateSprite = Build.Add<SpriteRenderer>(gate);
            // setSprite takes an index into this list: 0 is dark and 1 is lit.
            var gateSetter = Build.Add<SpriteRendererSetter>(gate, s => s.sprites = Sprites("GateDark", "GateLit"));
            var glowObject = Build.Child(gate, "Glow");
            glow = Build.Add<SpriteRenderer>(glowObject);
            var flash = Build.Add<FlashbackLocal>(glowObject, f => f.SpriteRenderer = glow);
            Build.Add<ActivationConstraint>(gate, a => a.Dependants = new List<Transform> { lamp.transform, null });
            Build.Add<GameObjectEvents>(gate, g =>
            {
                g.OnAwake = Call(sign, "SetActive", true);
                g.OnEnableEvent = Call(gateSetter, "setSprite", 1);
                g.OnStart = Call(flash, "Flash");
                g.OnStartIncludesNextEnables = true;
                g.OnDisableEvent = Call(gateSetter, "setSprite", 0);
            });

            // The area (x 2..3): the player's body entering calls "open", leaving calls "close"; each name has two entries.
            var area = Build.Child(room, "Area", new Vector3(2.5f, 1f, 0f));
            Build.Add<BoxCollider2D>(area, c => { c.isTrigger = true; c.size = new Vector2(1f, 4f); });
            lever = Build.Add<SpriteRenderer>(area);
            var leverSetter = Build.Add<SpriteRendererSetter>(area, s => s.sprites = Sprites("LeverUp", "LeverDown"));
            var named = Build.Add<NamedEvents>(area, n => n.events = new List<NamedEvents.NamedEventGroup>
            {
                Named("open", gate, "SetActive", true),
                Named("close", gate, "SetActive", false),
                Named("open", leverSetter, "setSprite", 1),
                Named("close", leverSetter, "setSprite", 0),
            });
            var detector = Build.Add<TriggerDetector>(area, d =>
            {
                // Only colliders on the player layer fire OnEnter and OnExit.
                d.TriggerOnEnter = d.TriggerOnExit = d.FilterByLayer = true;
                d.Layer = GameAssets.PlayerLayer;
            });
            // Entering calls TriggerEvent with "open" and leaving calls it with "close", so every
            // group under that name runs.
            EngineStandIn.AddPersistentListener(detector.OnEnter, named, "TriggerEvent", "open");
            EngineStandIn.AddPersistentListener(detector.OnExit, named, "TriggerEvent", "close");
        })();

        // The first move brings the player into the area. The gate opens, its awake reveals the
        // sign, its constraint brings the lamp (whose start picks a sprite), and the glow flashes
        // at full alpha.
        GameHost.Act("Horizontal 1 20");
        Assert.True(gate.activeSelf && lamp.activeSelf && sign.activeSelf);
        Assert.Equal(("GateLit", "LeverDown"), (gateSprite.sprite.name, lever.sprite.name));
        Assert.Contains(lampSprite.sprite, lampSprites);
        Assert.True(glow.enabled);
        Assert.Equal(1f, glow.color.a);

        // On through the far side, against the step: the gate closes and takes the lamp, while the glow fades.
        GameHost.Act("Horizontal 1 20");
        Assert.False(gate.activeSelf || lamp.activeSelf);
        Assert.Equal(("GateDark", "LeverUp"), (gateSprite.sprite.name, lever.sprite.name));
        // The glow is partway through its fade, neither at full alpha nor gone.
        Assert.InRange(glow.color.a, 0.3f, 0.95f);

        // Back in at once: the enable flashes again; the earlier fade is gone, so white holds 0.2 s, then fades out (OutQuad, 1 s).
        RewiredStandIn.SetAxis("move_h", -1f);
        // Steps one frame at a time, at most 30, until the gate reopens, so the glow is checked on
        // the frame of the new flash.
        for (int i = 0; i < 30 && !gate.activeSelf; i++) EngineStandIn.Step();
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.True(gate.activeSelf && lamp.activeSelf);
        Assert.Equal("GateLit", gateSprite.sprite.name);
        Assert.Equal(1f, glow.color.a);
        // 11 frames fall within the 0.2 s hold, which lasts 12 frames.
        EngineStandIn.Step(11);
        Assert.Equal(1f, glow.color.a);
        // 41 frames are about 0.68 s, which is 0.48 s into the fade. OutQuad has then covered 1 -
        // (1 - 0.48)^2, about 0.73 of the fade, leaving alpha near 0.27.
        EngineStandIn.Step(30);
        Assert.InRange(glow.color.a, 0.2f, 0.35f);
        // 81 frames are 1.35 s, past the 1.2 s of hold and fade together.
        EngineStandIn.Step(40);
        Assert.Equal(0f, glow.color.a);
        TestData.AssertNoErrors();
    }

    /// <summary>An overdraw group: two active mesh renderers (one nested) and a hidden one, on a sorting layer of the scene.</summary>
    static MeshRenderer[] Overdraw(string name)
    {
        // All three renderers share sorting layer 7 and order 3, so any change the manager makes
        // shows in Drawn.
        var root = Build.Root(name);
        var wall = Build.Child<MeshRenderer>(root, "Wall", r => { r.sortingLayerID = 7; r.sortingOrder = 3; });
        var trim = Build.Child<MeshRenderer>(wall.gameObject, "Trim", r => { r.sortingLayerID = 7; r.sortingOrder = 3; });
        var hidden = Build.Child<MeshRenderer>(root, "Hidden", r => { r.sortingLayerID = 7; r.sortingOrder = 3; });
        // Deactivated before the manager is added; the test expects this renderer to keep its
        // layer and order and to get no material.
        hidden.gameObject.SetActive(false);
        Build.Add<OverdrawManager>(root);
        return new[] { wall, trim, hidden };
    }

    /// <summary>
    /// Returns the material name (null when there is no shared material), then the sorting layer
    /// and the order.
    /// </summary>
    static (string, int, int) Drawn(Renderer r) => (r.sharedMaterial?.name, r.sortingLayerID, r.sortingOrder);

    [Fact]
    public void J39_overdraw_groups_follow_the_build_z_test_and_grass_tufts_pick_their_sprite_and_flips_at_wake()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        var grass = Sprites("Grass1", "Grass2", "Grass3");
        var tufts = new List<SpriteRenderer>();
        MeshRenderer[] transparent = null, magenta = null, disabled = null;
        Build.Scene(() =>
        {
            transparent = Overdraw("Transparent");
            for (int i = 0; i < 6; i++)
            {
                var tuft = Build.Root("Tuft" + i, new Vector3(i, 0f, 0f));
                tufts.Add(Build.Add<SpriteRenderer>(tuft));
                // Flips on both axes are randomized along with the sprite.
                Build.Add<SpriteRandomizer>(tuft, r => { r.sprites = grass; r.randomizeFlipX = r.randomizeFlipY = true; });
            }
            // This randomizer has no SpriteRenderer; the final error check expects it to log no
            // error or exception.
            Build.Add<SpriteRandomizer>(Build.Root("NoRenderer"), r => r.sprites = grass);
        })();
        // Each mode is set just before its group's scene is built. The first group gets the mode
        // left by the boot, the second gets Magenta and the third gets Disabled.
        BuildGameManager.Instance.ZTest = BuildGameManager.ZTestMode.Magenta;
        Build.Scene(() => magenta = Overdraw("Magenta"))();
        BuildGameManager.Instance.ZTest = BuildGameManager.ZTestMode.Disabled;
        Build.Scene(() => disabled = Overdraw("Disabled"))();

        // The active renderers draw depth only, first of the first sorting layer; the hidden one is left as it was.
        Assert.Equal(new[] { ("ZWriteOnly", 0, -32768), ("ZWriteOnly", 0, -32768), (null, 7, 3) }, transparent.Select(Drawn));
        Assert.Equal(new[] { ("ZWriteOnlyDebug", 0, -32768), ("ZWriteOnlyDebug", 0, -32768), (null, 7, 3) }, magenta.Select(Drawn));
        // In Disabled mode the group's root is switched off and its renderers are left untouched.
        Assert.False(disabled[0].transform.parent.gameObject.activeSelf);
        Assert.Equal((null, 7, 3), Drawn(disabled[0]));

        Assert.All(tufts, t => Assert.Contains(t.sprite, grass));
        // Six tufts drawing from three sprites must not all pick the same one, and each flip axis
        // must show both values.
        Assert.True(tufts.Select(t => t.sprite).Distinct().Count() > 1);
        Assert.Equal(2, tufts.Select(t => t.flipX).Distinct().Count());
        Assert.Equal(2, tufts.Select(t => t.flipY).Distinct().Count());
        TestData.AssertNoErrors();
    }

    /// <summary>Runs frames; how many times the image turned, each turn within a circle and showing a sprite of the list.</summary>
    static int Turns(CanvasImageRotator rotator, int frames)
    {
        int turns = 0;
        float z = rotator.ImageRect.rotation.eulerAngles.z;
        for (int i = 0; i < frames; i++)
        {
            EngineStandIn.Step();
            float now = rotator.ImageRect.rotation.eulerAngles.z;
            // Only a changed angle counts as a turn, and each turn must show one of the rotator's
            // sprites.
            if (now == z) continue;
            turns++;
            z = now;
            Assert.InRange(z, 0f, 360f);
            Assert.Contains(rotator.Image.sprite, rotator.sprites);
        }
        return turns;
    }

    [Fact]
    public void J39_a_loading_canvas_turns_its_image_in_real_time_while_paused_and_its_scaler_matches_the_window_shape()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        CanvasScaler scaler = null;
        CanvasImageRotator rotator = null;
        Build.Scene(() =>
        {
            var canvas = Build.Root("Canvas");
            Build.Add<RectTransform>(canvas);
            scaler = Build.Add<CanvasScaler>(canvas);
            Build.Add<CanvasScalerController>(canvas, s => s.canvasScaler = scaler);
            var spinner = Build.Child(canvas, "Spinner");
            var rect = Build.Add<RectTransform>(spinner);
            var image = Build.Add<Image>(spinner);
            rotator = Build.Add<CanvasImageRotator>(spinner, r => { r.ImageRect = rect; r.Image = image; r.sprites = Sprites("Ink1", "Ink2", "Ink3"); });
        })();
        Assert.Equal(1f, scaler.matchWidthOrHeight); // 16:9 as the target

        // Paused: every 0.2 s of real time; a new period counts from the next enable only.
        Time.timeScale = 0f;
        // Setting ChangeEvery to 0.5 s while the rotator is enabled leaves the running 0.2 s
        // period in place. 70 frames are about 1.17 s, giving turns at 0.2, 0.4, 0.6, 0.8 and 1.0
        // s: five in all.
        rotator.ChangeEvery = 0.5f;
        Assert.Equal(5, Turns(rotator, 70));
        // Re-enabling picks up the 0.5 s period: the next 70 frames turn at 0.5 and 1.0 s, two
        // turns.
        rotator.gameObject.SetActive(false);
        rotator.gameObject.SetActive(true);
        Assert.Equal(2, Turns(rotator, 70));

        // 1024 by 768 is 4:3, narrower than 16:9, so the scaler matches width (0). 2560 by 1080 is
        // wider than 16:9, so it matches height (1). One frame is stepped after each change for
        // the controller to react.
        Screen.SetResolution(1024, 768, false);
        EngineStandIn.Step();
        Assert.Equal(0f, scaler.matchWidthOrHeight);
        Screen.SetResolution(2560, 1080, true);
        EngineStandIn.Step();
        Assert.Equal(1f, scaler.matchWidthOrHeight);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J36_a_proximity_enabler_switches_its_objects_on_when_an_enabler_comes_near_and_once_enabled_leaves_them_on()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        SpriteRenderer sprite = null;
        Rigidbody2D enabler = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Statue");
            sprite = Build.Add<SpriteRenderer>(go);
            // The radius is 5 around the statue at the origin; the enabler starts 20 units away,
            // outside it.
            Build.Add<ProximityEnabler>(go, p => (p.radius, p.Components) = (5f, new Component[] { sprite }));
            var camera = Build.Root("CameraEnabler", new Vector3(20f, 0f));
            // A kinematic body, moved by setting its position, carries a trigger circle and the
            // Enabler tag.
            enabler = Build.Add<Rigidbody2D>(camera, b => b.bodyType = RigidbodyType2D.Kinematic);
            Build.Add<CircleCollider2D>(camera, c => c.isTrigger = true);
            Build.Add<TagManager>(camera, t => t.tags = new[] { CustomTags.Enabler });
        })();
        GameHost.Act("wait 5");
        Assert.False(sprite.enabled);
        // 3 units is inside the radius.
        enabler.position = new Vector2(3f, 0f);
        GameHost.Act("wait 5");
        Assert.True(sprite.enabled);
        // Moving out to 30 does not switch the sprite back off.
        enabler.position = new Vector2(30f, 0f);
        GameHost.Act("wait 5");
        Assert.True(sprite.enabled);
        TestData.AssertNoErrors();
    }
}
