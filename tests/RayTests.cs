/*
 * Builds small lighthouse-ray scenes and checks how a LighthouseRay stops at, and sizes itself to,
 * the Ground-layer colliders it meets, and how RayBlocker and RayBlockerTurn pass the ray on. The
 * static helpers share the two ray events, so NewRayEvents has to run before Ray or OnRay build
 * anything. They also build the rays, the solid ground boxes, the enter/leave listeners and the
 * covers. Each test enters the start scene and builds inside Build.Scene. It then alternates
 * GameHost.Act waits with assertions, because each check depends on the frames advanced before it.
 * Each test ends by asserting that no errors were logged.
 */
using System.Collections.Generic;
using System.Reflection;
using DV.Events;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

public class RayTests
{
    /// <summary>The events the rays raise on the object they enter and leave.</summary>
    static VoidGameEvent entered, left;

    static void NewRayEvents()
    {
        entered = Build.Asset<VoidGameEvent>("RayCollided");
        left = Build.Asset<VoidGameEvent>("RayExited");
    }

    static ParticleSystem Particles(GameObject parent, string name)
        => Build.Child<ParticleSystem>(parent, name, p =>
        {
            var main = p.main;
            // Particles are off on awake, so only the ray starts and stops them. The edge test
            // relies on this: isPlaying must be true while the ray hits something and false once
            // it hits nothing.
            main.playOnAwake = false;
        });

    /// <summary>A lighthouse ray along the object's right, cast against the ground layer; off when `on` is false.</summary>
    static LighthouseRay Ray(GameObject go, bool on, float maxDistance = 2000f)
    {
        // This is the ray's own trigger area, which the ray sizes and offsets to its length. The
        // edge test expects a 5.8 by 0.65 box, offset 2.9 along x, for a ray 5.5 long.
        var area = Build.Add<BoxCollider2D>(go, b => b.isTrigger = true);
        return Build.Add<LighthouseRay>(go, r =>
        {
            // layerMask is non-public, so it is set by reflection to a mask of the Ground layer
            // alone. Solid puts its boxes on that layer, which is what makes them stop the ray.
            typeof(LighthouseRay).GetField("layerMask", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(r, (LayerMask)(1 << LayerMask.NameToLayer("Ground")));
            r.maxDistance = maxDistance;
            r.rayCollider = area;
            r.raySprite = Build.Child<SpriteRenderer>(go, "Sprite");
            r.raySpriteMask = Build.Child(go, "Mask").transform;
            r.raySpriteMask2 = Build.Child(go, "Mask2").transform;
            r.rayParticles = Particles(go, "Hit");
            r.rayBodyElectricityParticles = Particles(go, "Electricity");
            r.rayBodyLinesParticles = Particles(go, "Lines");
            r.rayCollidedEvent = entered;
            r.rayExitedEvent = left;
            // Exit rays are built off here and are turned on by their blocker or splitter. The
            // tests read whether a ray is on from enabled.
            r.enabled = on;
        });
    }

    static GameObject Solid(string name, Vector3 at, Vector2 size)
    {
        var go = Build.Root(name, at);
        go.layer = LayerMask.NameToLayer("Ground");
        Build.Add<BoxCollider2D>(go, b => b.size = size);
        return go;
    }

    /// <summary>The object's listeners of the ray entering and leaving it, calling method(true) and method(false).</summary>
    static void OnRay(GameObject go, Object target, string method)
    {
        var enter = Build.Add<VoidGameEventListener>(go, l => l.gameEvent = entered);
        EngineStandIn.AddPersistentListener(enter.EventResponse, target, method, true);
        var exit = Build.Add<VoidGameEventListener>(go, l => l.gameEvent = left);
        EngineStandIn.AddPersistentListener(exit.EventResponse, target, method, false);
    }

    /// <summary>A cover of one layer that slides up to open, over a second.</summary>
    static CoverAnimator Cover(GameObject go)
    {
        var layer = Build.Child(go, "CoverLayer");
        return Build.Add<CoverAnimator>(go, c =>
        {
            c.Layers = new List<Transform> { layer.transform };
            c.time = 1f;
        });
    }

    /// <summary>
    /// The sprite's x scale is the ray's drawn length in world units. The tests expect 0 once a ray
    /// is off.
    /// </summary>
    static float Length(LighthouseRay ray) => ray.raySprite.transform.localScale.x;

    [Fact]
    public void J31_a_blocker_relays_the_ray_to_the_bulb_once_its_spark_is_in_and_its_cover_open_and_stops_when_it_closes()
    {
        PlayerMovementTests.EnterStartScene();
        NewRayEvents();
        LighthouseRay ray = null, exit = null;
        RayBlocker blocker = null;
        LightBulb bulb = null;
        Build.Scene(() =>
        {
            // The lighthouse at x -10 points right at the blocker, a box 1 wide centred at x -4.
            // Its near face at -4.5 gives the length of 5.5 checked below.
            ray = Ray(Build.Root("Lighthouse", new Vector3(-10f, 2f)), true);
            var go = Solid("Blocker", new Vector3(-4f, 2f), Vector2.one);
            var exitGo = Build.Child(go, "Exit", new Vector3(0f, 0.5f));
            // Turned 90 degrees, the exit ray points up. It runs from y 2.5 to the ceiling's
            // underside at 7.5 (centre 8, height 1), which gives the length of 5 checked later.
            exitGo.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            exit = Ray(exitGo, false);
            var relay = Build.Add<Blocker>(go);
            blocker = Build.Add<RayBlocker>(go, b =>
            {
                b.angleCycle = new List<float> { 90f };
                b.Glass = Build.Child(go, "Glass").transform;
                b.exitRay = exit;
                b.enterGlass = Build.Child<SpriteRenderer>(go, "EnterGlass");
                b.exitGlass = Build.Child<SpriteRenderer>(go, "ExitGlass");
                b.spark = Build.Child<SpriteRenderer>(go, "Spark", s => s.enabled = false);
                b.coverAnim = Cover(go);
            });
            // When the ray enters the blocker, Blocker.SetRayTo(true) runs, and its EnableRay
            // calls setRayHitting(true). Leaving runs the same chain with false, through
            // DisableRay.
            OnRay(go, relay, nameof(Blocker.SetRayTo));
            EngineStandIn.AddPersistentListener(relay.EnableRay, blocker, nameof(RayBlocker.setRayHitting), true);
            EngineStandIn.AddPersistentListener(relay.DisableRay, blocker, nameof(RayBlocker.setRayHitting), false);

            var ceiling = Solid("Ceiling", new Vector3(-4f, 8f), new Vector2(4f, 1f));
            var bulbGo = Build.Child(ceiling, "Bulb");
            bulb = Build.Add<LightBulb>(bulbGo, l =>
            {
                l.startStatus = LightBulb.Status.Off;
                l.backSprite = Build.Add<SpriteRenderer>(bulbGo);
                l.light = Build.Add<Light2D>(bulbGo);
                l.onColor = Color.yellow;
                l.offColor = Color.gray;
            });
            // The bulb's listeners sit on the ceiling, so the exit ray reaching the ceiling turns
            // the bulb on and leaving it turns the bulb off.
            OnRay(ceiling, bulb, nameof(LightBulb.Turn));
        })();
        var cover = blocker.coverAnim;
        int opens = 0, closes = 0;
        cover.OnOpen.AddListener(() => opens++);
        cover.OnClose.AddListener(() => closes++);
        GameHost.Act("wait 2");

        Assert.Equal(5.5f, Length(ray), 3);
        // The ray hits the blocker, but with no spark in, the enter glass stays white, the exit
        // ray stays off and the bulb stays dark.
        Assert.Equal(Color.white, blocker.enterGlass.color);
        Assert.False(exit.enabled);
        Assert.False(bulb.light.enabled);

        // The spark starts the cover opening, and the exit ray only comes on once the opening has
        // ended. So after 40 waits the exit ray is still off, and after 30 more it is on.
        blocker.putSpark();
        GameHost.Act("wait 40");
        Assert.Equal(1, opens);
        Assert.False(exit.enabled, "the cover is still opening");
        GameHost.Act("wait 30");
        Assert.True(exit.enabled);
        Assert.Equal(5f, Length(exit), 3);
        // The three-value Color constructor sets alpha to 1, so the glass is expected to show the
        // ray's colour at full opacity.
        Assert.Equal(new Color(LighthouseRay.color.r, LighthouseRay.color.g, LighthouseRay.color.b), blocker.exitGlass.color);
        Assert.True(bulb.light.enabled);
        Assert.Equal(Color.yellow, bulb.backSprite.color);
        Assert.Equal(0.43f, cover.Layers[0].localPosition.y, 3);

        // Removing the spark closes the cover once and turns the exit ray off. That leaves the
        // bulb dark and slides the cover layer back from y 0.43 to 0.
        blocker.removeSpark();
        GameHost.Act("wait 70");
        Assert.Equal(1, closes);
        Assert.Equal(1, opens);
        Assert.False(exit.enabled);
        Assert.Equal(0f, Length(exit));
        Assert.False(bulb.light.enabled);
        Assert.Equal(0f, cover.Layers[0].localPosition.y, 3);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J31_the_ray_stops_at_the_nearest_collider_either_edge_meets_and_sizes_to_it()
    {
        PlayerMovementTests.EnterStartScene();
        NewRayEvents();
        LighthouseRay ray = null;
        GameObject low = null, far = null;
        Build.Scene(() =>
        {
            ray = Ray(Build.Root("Lighthouse", new Vector3(-10f, 2f)), true, 15f);
            // Thin, under the ray's middle: only its lower edge meets it.
            low = Solid("Low", new Vector3(-4f, 1.6f), new Vector2(1f, 0.2f));
            // Far's near face is at x 1.5, which is 11.5 from the lighthouse. It spans y 0 to 4,
            // right across the ray.
            far = Solid("Far", new Vector3(2f, 2f), new Vector2(1f, 4f));
        })();
        var touches = new List<string>();
        foreach (var go in new[] { low, far })
        {
            entered.AddListener(go, (context, _) => { touches.Add("+" + go.name); return false; });
            left.AddListener(go, (context, _) => { touches.Add("-" + go.name); return false; });
        }
        GameHost.Act("wait 2");

        // Low's near face at x -4.5 stops the ray at 5.5, where the hit particles sit and play.
        // The 0.65-tall collider reaches down to y 1.675, which is below Low's top at 1.7.
        Assert.Equal(5.5f, Length(ray), 3);
        Assert.Equal(new Vector2(5.8f, 0.65f), ray.rayCollider.size);
        Assert.Equal(new Vector2(2.9f, 0f), ray.rayCollider.offset);
        Assert.Equal(-4.5f, ray.rayParticles.transform.position.x, 3);
        Assert.True(ray.rayParticles.isPlaying);

        // Lowered by 1, Low spans y 0.5 to 0.7, below both edges of the ray, so the ray runs on to
        // Far at 11.5.
        low.transform.position += Vector3.down;
        GameHost.Act("wait 2");
        Assert.Equal(11.5f, Length(ray), 3);

        // Raised by 5, Far spans y 5 to 9, so nothing is within reach. The ray ends at its 15
        // maximum with its particles stopped, and the log shows each object entered, then left, in
        // order.
        far.transform.position += 5f * Vector3.up;
        GameHost.Act("wait 2");
        Assert.Equal(15f, Length(ray), 3);
        Assert.False(ray.rayParticles.isPlaying);
        Assert.Equal(new[] { "+Low", "-Low", "+Far", "-Far" }, touches);

        // A disabled ray hides its sprite, turns off its collider and shrinks to 0.
        ray.enabled = false;
        GameHost.Act("wait 2");
        Assert.Equal(0f, Length(ray));
        Assert.False(ray.raySprite.enabled);
        Assert.False(ray.rayCollider.enabled);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// A lighthouse ray (from x -10) into a splitter at (-4, 2) holding a spark, sending its ray on
    /// forward or turned up for a blast onto a ceiling, with its timer, cover, glasses and idle sound.
    /// </summary>
    static RayBlockerTurn Splitter(EventReference idle)
    {
        NewRayEvents();
        RayBlockerTurn splitter = null;
        Build.Scene(() =>
        {
            Ray(Build.Root("Lighthouse", new Vector3(-10f, 2f)), true);
            var go = Solid("Splitter", new Vector3(-4f, 2f), Vector2.one);
            // The forward exit starts at the splitter's far face, x -3.5, and points right.
            var forward = Ray(Build.Child(go, "Forward", new Vector3(0.5f, 0f)), false);
            var turnGo = Build.Child(go, "Turn", new Vector3(0f, 0.5f));
            turnGo.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            // Turned up from y 2.5, this ray meets the ceiling's underside at 7.5, giving the
            // length of 5 checked during the blast.
            var turned = Ray(turnGo, false);
            var timerGo = Build.Child(go, "Timer");
            splitter = Build.Add<RayBlockerTurn>(go, r =>
            {
                r.startsWithSpark = true;
                r.exitRayForward = forward;
                r.exitRayTurn = turned;
                r.timer = Build.Add<Timer>(timerGo, t => t.UIElement = Build.Add<UnityEngine.UI.Image>(timerGo));
                r.coverAnim = Cover(go);
                r.enterGlass = Build.Child<SpriteRenderer>(go, "EnterGlass");
                r.exitGlassForward = Build.Child<SpriteRenderer>(go, "ExitForward");
                r.exitGlassTurn = Build.Child<SpriteRenderer>(go, "ExitTurn");
                r.soundIdle = idle;
            });
            // There is no relay here: the ray's enter and leave events call setRayHitting(true)
            // and setRayHitting(false) directly.
            OnRay(go, splitter, nameof(RayBlockerTurn.setRayHitting));
            Solid("Ceiling", new Vector3(-4f, 8f), new Vector2(4f, 1f));
        })();
        return splitter;
    }

    [Fact]
    public void J31_a_splitter_turns_the_ray_aside_for_a_blast_then_sends_it_forward_again_with_its_idle_sound()
    {
        PlayerMovementTests.EnterStartScene();
        var idle = FMODStandIn.Event("event:/Ray/Idle");
        var splitter = Splitter(idle);
        LighthouseRay forward = splitter.exitRayForward, turned = splitter.exitRayTurn;
        Timer timer = splitter.timer;
        var sounds = splitter.GetComponent<FMODEventPlayer>();
        GameHost.Act("wait 70");
        Assert.True(forward.enabled);
        Assert.Equal(15.5f, Length(forward), 3);
        Assert.False(turned.enabled);
        Assert.True(sounds.isPlaying(idle));

        // A one-second blast swaps the forward ray for the turned one and runs the timer's fill
        // down. Forty waits later the blast is over and the forward ray and its idle loop are
        // back.
        splitter.TurnOnFor(1f);
        GameHost.Act("wait 30");
        Assert.False(forward.enabled);
        Assert.True(turned.enabled);
        Assert.Equal(5f, Length(turned), 3);
        Assert.True(timer.UIElement.fillAmount < 0.6f, $"the timer runs down, at {timer.UIElement.fillAmount}");

        GameHost.Act("wait 40");
        Assert.True(forward.enabled);
        Assert.False(turned.enabled);
        Assert.True(sounds.isPlaying(idle), "the forward ray's idle loop plays again");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J31_a_splitter_whose_spark_is_taken_out_during_a_blast_does_not_send_the_ray_forward_when_it_ends()
    {
        PlayerMovementTests.EnterStartScene();
        var idle = FMODStandIn.Event("event:/Ray/Idle");
        var splitter = Splitter(idle);
        LighthouseRay forward = splitter.exitRayForward, turned = splitter.exitRayTurn;
        var sounds = splitter.GetComponent<FMODEventPlayer>();
        GameHost.Act("wait 70");
        Assert.True(forward.enabled);

        splitter.TurnOnFor(1f);
        GameHost.Act("wait 30");
        // The spark is removed mid-blast, so when the blast ends neither ray comes on and the idle
        // loop stays silent.
        splitter.removeSpark();
        GameHost.Act("wait 35");
        Assert.False(turned.enabled);
        Assert.False(forward.enabled, "no spark is in");
        Assert.False(sounds.isPlaying(idle));
        TestData.AssertNoErrors();
    }
}
