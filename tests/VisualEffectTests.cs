/*
 * Checks visual effect components in scenes built from code. These cover a flickering 2D light, a
 * row of clouds drifting and wrapping, sun shaft rays and mist fading with the camera's distance,
 * a hit flash that applies a sprite toolkit profile and restores the earlier source, a
 * trailer-mode UI toggler, and a sorting listener driven by an animation event. Each test boots
 * the test scene in a fresh data folder and ends by checking that nothing logged an error. Timings
 * assume 60 frames per second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

public class VisualEffectTests
{
    const string TestScene = "Assets/Scenes/Test.unity";

    /// <summary>
    /// At 100 pixels per unit a sprite spans width/100 by height/100 units, so 200 pixels make a
    /// 2-unit cloud.
    /// </summary>
    static Sprite Blank(int width, int height)
        => Sprite.Create(new Texture2D(width, height), new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 100f);

    [Fact]
    public void J39_a_flickering_lamp_scrolling_clouds_and_the_sun_shafts_and_mist_the_camera_comes_to()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        Camera camera = null;
        Light2D lamp = null;
        SpriteRenderer ray = null, mist = null;
        Transform cloud = null;
        Build.Scene(() =>
        {
            // The camera starts 30 units to the left, far from the shaft and the mist.
            var cam = Build.Root("Main Camera", new Vector3(-30f, 0f, -10f));
            cam.tag = "MainCamera";
            camera = Build.Add<Camera>(cam);

            var light = Build.Root("Lamp");
            lamp = Build.Add<Light2D>(light);
            Build.Add<FlickerLight>(light, f => f.light = lamp);

            // Three clouds of different widths (2, 4 and 6 units) drifting left at 2 units/s.
            var clouds = Build.Root("Clouds");
            cloud = Build.Add<SpriteRenderer>(Build.Child(clouds, "Small"), r => r.sprite = Blank(200, 100)).transform;
            Build.Add<SpriteRenderer>(Build.Child(clouds, "Medium", new Vector3(4f, 0f, 0f)), r => r.sprite = Blank(400, 100));
            Build.Add<SpriteRenderer>(Build.Child(clouds, "Large", new Vector3(9f, 0f, 0f)), r => r.sprite = Blank(600, 100));
            Build.Add<ParallaxMover>(clouds, p => { p.speed = 2f; p.overlap = 1f; });

            var shaft = Build.Root("SunShaft", new Vector3(0f, 3f, 0f));
            Build.Add<SpriteRenderer>(shaft, r => r.sprite = Blank(200, 200));
            ray = Build.Add<SpriteRenderer>(Build.Child(shaft, "Ray"), r => r.sprite = Blank(100, 300));
            Build.Add<SunShaftControl>(shaft, s => s.ControlledLights = new List<SpriteRenderer> { ray });

            var fog = Build.Root("Mist", new Vector3(0f, 0f, 5f));
            mist = Build.Add<SpriteRenderer>(fog, r => r.sprite = Blank(800, 400));
            Build.Add<MistFadeController>(fog);
        })();

        // Steps n frames and checks the lamp's intensity on every one.
        void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                EngineStandIn.Step();
                Assert.InRange(lamp.intensity, 0.9f, 1.1f); // within 10 % of its reference
            }
        }

        Frames(30);
        // With the camera far away there are no rays and the mist is full.
        Assert.Equal(0f, ray.color.a);
        Assert.Equal(1f, mist.color.a);
        // 30 frames are 0.5 s, so at 2 units/s the small cloud has moved from 0 to -1.
        Assert.InRange(cloud.localPosition.x, -1.1f, -0.9f);
        Frames(45); // 1.25 s: the small cloud passed the left limit (its left edge 1 unit past the row) and went to the right end
        Assert.InRange(cloud.localPosition.x, 9f, 12f);

        // The camera comes to the shaft, 10 units from the mist: the shaft's rays fade in, the mist fades out.
        camera.transform.position = new Vector3(0f, 0f, -5f);
        Frames(30);
        // After 30 frames the rays have only partly faded in.
        Assert.InRange(ray.color.a, 0.2f, 0.95f);
        Frames(60);
        Assert.Equal(1f, ray.color.a);
        Assert.Equal(0f, mist.color.a);

        // And leaves: the rays fade out.
        camera.transform.position = new Vector3(40f, 0f, -5f);
        Frames(75);
        // 75 frames, 1.25 s, are enough for the rays to fade out completely.
        Assert.Equal(0f, ray.color.a);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J39_two_quick_hits_flash_the_harmed_profile_and_give_back_the_toolkit_source_the_sprite_had()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        DV.SpriteToolkit.SpriteToolkitReference reference = null;
        HitVisualFeedback feedback = null;
        var harmed = Build.Asset<DV.SpriteToolkit.SpriteToolkitProfile>("Harmed");
        Build.Scene(() =>
        {
            var go = Build.Root("Enemy");
            reference = Build.Add<DV.SpriteToolkit.SpriteToolkitReference>(go, r => r.Source = DV.SpriteToolkit.ToolkitSource.Component);
            // AlsoRun is empty, so only this feedback runs.
            feedback = Build.Add<HitVisualFeedback>(go, f => (f.ToolkitReference, f.HarmedProfile, f.AlsoRun) = (reference, harmed, new List<HitVisualFeedback>()));
        })();
        // Two frames let the scene's components start before the first hit.
        GameHost.Act("wait 2");
        feedback.RunFeedback();
        GameHost.Act("wait 6");
        // The second hit comes 6 frames later, while the harmed profile is still applied. The
        // source restored at the end must be the one from before the first hit, not the harmed
        // profile.
        feedback.RunFeedback();
        Assert.Equal(DV.SpriteToolkit.ToolkitSource.Profile, reference.Source);
        Assert.Same(harmed, reference.ToolkitProfile);
        // 30 frames later the flash is over, and the reference is back to Component with no
        // profile.
        GameHost.Act("wait 30");
        Assert.Equal(DV.SpriteToolkit.ToolkitSource.Component, reference.Source);
        Assert.Null(reference.ToolkitProfile);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J39_in_trailer_mode_the_ui_toggler_hides_its_canvases_and_switches_itself_off()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        // Trailer mode is set before the scene is built, so it is already on when the toggler
        // starts.
        BuildGameManager.Instance.TrailerMode = true;
        Canvas hud = null;
        UIToggler toggler = null;
        Build.Scene(() =>
        {
            var go = Build.Root("HUD");
            hud = Build.Add<Canvas>(go);
            toggler = Build.Add<UIToggler>(go, t => t.canvases = new List<Canvas> { hud });
        })();
        GameHost.Act("wait 2");
        Assert.False(hud.enabled);
        Assert.False(toggler.enabled);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J39_a_sorting_event_puts_the_sprite_on_the_named_project_layer_and_an_unknown_name_on_default()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        var sorting = Build.Asset<DV.Events.AnimationGameEvent>("Sorting");
        SpriteRenderer sprite = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Climber");
            sprite = Build.Add<SpriteRenderer>(go);
            Build.Add<SpriteRendererSortingListener>(go, l => l.SortingEvent = sorting);
        })();
        GameHost.Act("wait 1");
        // stringParameter names the sorting layer and intParameter gives the order. "Characters"
        // is a layer of the project, so its id is not 0, which is the id of Default.
        sorting.Raise(null, new AnimationEvent { stringParameter = "Characters", intParameter = 5 });
        Assert.Equal("Characters", sprite.sortingLayerName);
        Assert.NotEqual(0, sprite.sortingLayerID);
        Assert.Equal(5, sprite.sortingOrder);
        // An unknown layer name falls back to Default.
        sorting.Raise(null, new AnimationEvent { stringParameter = "Nowhere", intParameter = 1 });
        Assert.Equal("Default", sprite.sortingLayerName);
        TestData.AssertNoErrors();
    }
}
