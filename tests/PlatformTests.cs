/*
 * Builds small platform and hazard scenes with Build on top of the start scene, then plays them
 * through GameHost commands and RewiredStandIn axes. The tests check positions, ground objects,
 * component states and event counts. JumpOntoPlatform is the shared route onto a platform top at y
 * 1.5 over x 1.5..3.5. PlatformTop supplies the solid top that both FallingPlatform tests use. The
 * Build.Scene callbacks assign the built components to locals, which the tests use after the
 * trailing () has run the scene action.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using Rewired;
using UnityEngine;
using Xunit;

public class PlatformTests
{
    /// <summary>Jumps right from the start onto a platform whose top is at y 1.5 over x 1.5..3.5.</summary>
    static void JumpOntoPlatform(CharacterActor player)
    {
        // Holding right through the jump carries the player from the start onto the platform;
        // releasing it before landing stops the drift so he settles on the top.
        RewiredStandIn.SetAxis("move_h", 1f);
        GameHost.Act("Jump 15");
        GameHost.Act("wait 8");
        RewiredStandIn.SetAxis("move_h", 0f);
        GameHost.Act("wait 10");
        // Two decimals, because the landing height comes out of physics as a float.
        Assert.Equal(1.5f, player.Position.y, 2);
    }

    /// <summary>The standing part of a platform at (2.5, 1.25): solid ground with its step detector.</summary>
    static (BoxCollider2D, GroundStep) PlatformTop(GameObject go)
    {
        // On the Ground layer the box is solid footing. At 2 by 0.5, centred on the root at (2.5,
        // 1.25), it spans x 1.5..3.5 and y 1.0..1.5, which gives the 1.5 that JumpOntoPlatform
        // expects.
        go.layer = LayerMask.NameToLayer("Ground");
        return (Build.Add<BoxCollider2D>(go, b => b.size = new Vector2(2f, 0.5f)), Build.Add<GroundStep>(go));
    }

    [Fact]
    public void J30_a_stepped_on_platform_shakes_drops_the_player_and_recovers()
    {
        var player = PlayerMovementTests.EnterStartScene();
        FallRecoverPlatform platform = null;
        GameObject edge = null;
        Build.Scene(() =>
        {
            // Here the root sits at y 1.5 and the footing is a one-way edge on GroundOneWay, not a
            // box.
            var go = Build.Root("FallRecoverPlatform", new Vector3(2.5f, 1.5f));
            edge = Build.Child(go, "Edge");
            edge.layer = LayerMask.NameToLayer("GroundOneWay");
            Build.Add<EdgeCollider2D>(edge);
            var left = Build.Child(go, "Left");
            var right = Build.Child(go, "Right");
            platform = Build.Add<FallRecoverPlatform>(go, p =>
            {
                // The step detector sits on the same object as the edge, so the player counts as
                // stepping on the platform when he stands on the edge.
                p.groundStep = Build.Add<GroundStep>(edge);
                p.edge = Build.Add<OneWayEdge>(edge, e => e.Reference = GameAssets.Players);
                // The waits below are sized to this timing: he drops within 80 waits of landing,
                // and the edge is back within 100 more.
                p.fallDelay = 1f;
                p.recoverDelay = 2f;
                p.p1 = Build.Add<Rigidbody2D>(left);
                p.p2 = Build.Add<Rigidbody2D>(right);
                p.a1 = Build.Add<DOTweenAnimation>(left, t => t.target = left.transform);
                p.a2 = Build.Add<DOTweenAnimation>(right, t => t.target = right.transform);
                // The shaker starts disabled, so the test can see stepping on the platform switch
                // it on.
                p.shakeSources.Add(Build.Child<ShakeTransform>(go, "Graphics", s => s.enabled = false));
                // The edge is listed in both sets, so it is deactivated on fall and reactivated on
                // recovery; the test watches this through edge.activeSelf.
                p.disableOnFall.Add(edge.transform);
                p.enableOnRecover.Add(edge.transform);
            });
        })();
        var shake = platform.shakeSources[0];

        JumpOntoPlatform(player);
        // Same-instance check: he stands on the Edge child, not on the root.
        Assert.Same(edge, player.GroundObject);
        Assert.True(shake.enabled, "shaking");
        GameHost.Act("wait 80");
        Assert.False(edge.activeSelf);
        // With the edge inactive he falls through to the ground at y 0.
        Assert.Equal(0f, player.Position.y, 2);

        GameHost.Act("wait 100");
        Assert.True(edge.activeSelf, "recovered");
        GameHost.Act("wait 60");
        // Once recovered, the shaking has stopped, and a jump lands him on the edge again.
        Assert.False(shake.enabled);
        GameHost.Act("Jump 15");
        GameHost.Act("wait 40");
        Assert.Same(edge, player.GroundObject);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J30_stepping_off_a_falling_platform_cancels_its_fall_and_stepping_back_on_starts_it_again()
    {
        var player = PlayerMovementTests.EnterStartScene();
        FallingPlatform platform = null;
        BoxCollider2D top = null;
        Build.Scene(() =>
        {
            var go = Build.Root("FallingPlatform", new Vector3(2.5f, 1.25f));
            GroundStep step;
            (top, step) = PlatformTop(go);
            platform = Build.Add<FallingPlatform>(go, p =>
            {
                p.groundStep = step;
                // Only the top collider is disabled on fall, so the player drops through while the
                // object itself stays active until it is removed later.
                p.disableOnFall.Add(top);
            });
        })();
        int falls = 0;
        // OnFall is counted to check both when the fall fires and how often.
        platform.OnFall.AddListener(() => falls++);

        JumpOntoPlatform(player);
        // He jumps off the top and lands back at y 1.5 within the 50 waits. No fall has fired yet,
        // which shows that leaving cancelled the pending fall.
        GameHost.Act("Jump 10");
        GameHost.Act("wait 50");
        Assert.Equal(1.5f, player.Position.y, 2);
        Assert.Equal(0, falls);
        GameHost.Act("wait 60");
        // Standing on it again started the fall anew, and it fired once during the next 60 waits.
        Assert.Equal(1, falls);
        Assert.False(top.enabled);
        GameHost.Act("wait 30");
        Assert.Equal(0f, player.Position.y, 2);
        GameHost.Act("wait 300");
        // The whole object is deactivated some time after the fall, not at the moment of the fall.
        Assert.False(platform.gameObject.activeSelf, "gone five seconds after the fall");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J30_a_fallen_platform_still_under_the_player_is_gone_five_seconds_after_its_fall_though_he_lands_on_it_again()
    {
        var player = PlayerMovementTests.EnterStartScene();
        FallingPlatform platform = null;
        Build.Scene(() =>
        {
            var go = Build.Root("FallingPlatform", new Vector3(2.5f, 1.25f));
            var (_, step) = PlatformTop(go);
            // With no disableOnFall entries the top stays solid after the fall, so the player can
            // stand on it again.
            platform = Build.Add<FallingPlatform>(go, p => p.groundStep = step);
        })();
        int falls = 0;
        platform.OnFall.AddListener(() => falls++);

        JumpOntoPlatform(player);
        GameHost.Act("wait 70");
        // The fall fires during the 70 waits while he stands on the top.
        Assert.Equal(1, falls);
        // Landing again must not start a second fall. falls stays 1, and the removal still follows
        // the first fall.
        GameHost.Act("Jump 10");
        GameHost.Act("wait 50");
        Assert.Equal(1.5f, player.Position.y, 2);
        GameHost.Act("wait 250");
        Assert.False(platform.gameObject.activeSelf, "gone five seconds after the fall");
        Assert.Equal(1, falls);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// The projectile prefab: a kinematic body with its trigger, the harm it carries (breaking itself on
    /// what it harms and on the ground) and the fader of its sprite once it collided.
    /// </summary>
    static GameObject ProjectilePrefab()
    {
        var prefab = EngineStandIn.Prefab("Projectile");
        var body = Build.Add<Rigidbody2D>(prefab);
        // A trigger of radius 0.2 is the contact area for the harm.
        Build.Add<CircleCollider2D>(prefab, c =>
        {
            c.isTrigger = true;
            c.radius = 0.2f;
        });
        var harm = Build.Add<Harm2D>(prefab, h => h.harmType = Harm2D.HarmType.EnemyProjectile);
        var sprite = Build.Add<SpriteRenderer>(prefab);
        // The fade starts 0.2 after a collision and lasts 0.3. That brings the sprite to alpha 0
        // by 0.5, inside the collitionTimeAlive of 1.
        var fader = Build.Add<ProjectileFader>(prefab, f =>
        {
            f.sprites.Add(sprite);
            f.fadeDelay = 0.2f;
            f.fadeTime = 0.3f;
        });
        var projectile = Build.Add<Projectile>(prefab, p =>
        {
            p.body = body;
            p.harm = harm;
            p.speed = 10f;
            p.groundInteraction = Projectile.GroundInteraction.Breaks;
            // The projectile breaks on the ground and on anything it harms, which is what stops it
            // at the crate.
            p.harmedSomethingBreaksIt = true;
            p.collitionTimeAlive = 1f;
        });
        // FadeOut is added as a persistent listener of OnCollided, so the link is part of the
        // prefab that the pool copies.
        EngineStandIn.AddPersistentListener(projectile.OnCollided, fader, nameof(ProjectileFader.FadeOut));
        return prefab;
    }

    [Fact]
    public void J30_a_shot_projectile_flies_breaks_the_crate_in_its_way_and_breaks_itself()
    {
        PlayerMovementTests.EnterStartScene();
        // The pool asset holds the prefab; the shooter takes its projectiles from this pool.
        var pool = Build.Asset<PrefabPoolReference>("Projectiles", r => r.prefab = ProjectilePrefab());
        ProjectileShooter shooter = null;
        Breakable crate = null;
        PiecesSplitterDynamic splitter = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Shooter", new Vector3(-4f, 1f));
            var origin = Build.Child(go, "Origin");
            // Origin is rotated 90° about z; the assert after the shot checks that the projectile
            // heads left, towards the crate.
            origin.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            shooter = Build.Add<ProjectileShooter>(go, s =>
            {
                s.Origins.Add(origin.transform);
                s.ProjectilePool = pool;
            });

            // The crate at x -8 lies left of the shooter at x -4, in the projectile's path.
            var box = Build.Root("Crate", new Vector3(-8f, 0.5f));
            var detector = Build.Add<HarmDetector>(box);
            var area = Build.Add<BoxCollider2D>(box, b => b.isTrigger = true);
            var sprite = Build.Add<SpriteRenderer>(box);
            splitter = Build.Add<PiecesSplitterDynamic>(box, s =>
            {
                s.splittedSprite = sprite;
                // Two pieces at x -0.25 and 0.25 under the crate. After the split they are
                // asserted to be dynamic and unparented.
                foreach (float x in new[] { -0.25f, 0.25f })
                {
                    var piece = Build.Child(box, "Piece", new Vector3(x, 0f));
                    Build.Add<SpriteRenderer>(piece);
                    s.pieces.Add(Build.Add<Rigidbody2D>(piece));
                }
            });
            crate = Build.Add<Breakable>(box, b => b.DisableOnBreak.Add(area));
            // The chain runs from harm detected to BreakNow, then from OnBreak to Split, all as
            // persistent listeners.
            EngineStandIn.AddPersistentListener(detector.OnEveryHarm, crate, nameof(Breakable.BreakNow));
            EngineStandIn.AddPersistentListener(crate.OnBreak, splitter, nameof(PiecesSplitterDynamic.Split));
        })();
        int breaks = 0;
        crate.OnBreak.AddListener(() => breaks++);
        GameHost.Act("wait 2");

        shooter.Shoot();
        GameHost.Act("wait 6");
        var projectile = Object.FindObjectOfType<Projectile>();
        // Within 6 waits it has passed x -4.5, moving away from the shooter towards the crate.
        Assert.True(projectile.transform.position.x < -4.5f, $"flies left, at x {projectile.transform.position.x}");
        Assert.True(projectile.harm.IsHarming());
        GameHost.Act("wait 20");
        Assert.Equal(1, breaks);
        // Passes only if the crate's trigger area was disabled by the break.
        Assert.False(crate.DisableOnBreak[0] is Collider2D c && c.enabled);
        Assert.All(splitter.pieces, p => Assert.Equal(RigidbodyType2D.Dynamic, p.bodyType));
        Assert.All(splitter.pieces, p => Assert.Null(p.transform.parent));
        // Breaking on harm stops it short of the crate centre at x -8 and turns its harm off.
        Assert.True(projectile.transform.position.x > -8f, "stopped at the crate");
        Assert.False(projectile.harm.IsHarming());
        GameHost.Act("wait 30");
        // 30 waits after the hit, the fade has reached alpha 0.
        Assert.Equal(0f, projectile.GetComponent<SpriteRenderer>().color.a, 3);
        GameHost.Act("wait 40");
        // Another 40 waits and the pool has taken it back, deactivated.
        Assert.False(projectile.gameObject.activeSelf, "back in its pool");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J30_timed_spikes_warn_rise_and_sink_and_kill_the_player_walking_over_them_while_up()
    {
        var player = PlayerMovementTests.EnterStartScene();
        TimedSpikes spikes = null;
        Transform spike = null;
        ParticleSystem smoke = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Spikes", new Vector3(-3f, 0f));
            // The spike starts 1 below the root; its tween moves it locally to zero, that is up to
            // the root's y 0, over 0.2.
            spike = Build.Child(go, "Spike", new Vector3(0f, -1f)).transform;
            Build.Add<BoxCollider2D>(spike.gameObject, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(1f, 0.6f);
                // A 1 by 0.6 box raised by 0.3 covers the spike from its base up to 0.6 above it.
                b.offset = new Vector2(0f, 0.3f);
            });
            Build.Add<Harm2D>(spike.gameObject, h => h.harmType = Harm2D.HarmType.Spikes);
            var rise = Build.Add<DOTweenAnimation>(spike.gameObject, t =>
            {
                t.target = spike;
                t.animationType = DOTweenAnimation.AnimationType.LocalMove;
                t.endValueV3 = Vector3.zero;
                t.duration = 0.2f;
                t.autoPlay = false;
                // With autoKill off, DOTween keeps the tween, so it can be played again on every
                // show.
                t.autoKill = false;
            });
            smoke = Build.Child<ParticleSystem>(go, "Smoke", p =>
            {
                var main = p.main;
                main.playOnAwake = false;
                main.loop = false;
                main.startLifetime = 0.3f;
            });
            spikes = Build.Add<TimedSpikes>(go, t =>
            {
                // anticipation 0.5 is the warning time: the smoke plays first, and the spike rises
                // only after it.
                t.anticipation = 0.5f;
                t.spikes.Add(new TimedSpikes.SpikedSmoke { smoke = smoke, spikes = Build.Add<TweenControl>(spike.gameObject, c => c.tween = rise) });
            });
        })();
        int deaths = 0;
        // Counts PlayerDead raises; the listener returns false.
        GameAssets.PlayerDead.AddListener(spikes.gameObject, (context, dead) => { deaths++; return false; });
        GameHost.Act("wait 2");

        // After Show(0.5) and 20 waits the smoke plays and the spike is still at -1. 25 waits
        // later it is up at 0, and 40 waits after that it has sunk back to -1.
        spikes.Show(0.5f);
        GameHost.Act("wait 20");
        Assert.True(smoke.isPlaying, "the smoke warns");
        Assert.Equal(-1f, spike.position.y, 3);
        GameHost.Act("wait 25");
        Assert.Equal(0f, spike.position.y, 3);
        GameHost.Act("wait 40");
        Assert.Equal(-1f, spike.position.y, 3);

        // Show(3) keeps the spikes up for a long time. After 50 waits the player is still in
        // normal movement because he is not over them yet.
        spikes.Show(3f);
        GameHost.Act("wait 50");
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
        // Walking left takes him to the spikes at x -3, which puts him in Harmed2D and raises
        // PlayerDead once.
        GameHost.Act("Horizontal -1 40");
        Assert.IsType<Harmed2D>(player.CharacterStateController.CurrentState);
        Assert.Equal(1, deaths);
        TestData.AssertNoErrors();
    }
}
