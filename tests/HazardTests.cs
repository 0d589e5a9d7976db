using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using Xunit;

public class HazardTests
{
    /// <summary>An animator whose "On" and "Off" triggers play the states of those names.</summary>
    static Animator OnOffAnimator(GameObject go)
    {
        // The controller starts in "Off". Each trigger moves to the state of the same name, so
        // Playing can tell which trigger was the last to land.
        var controller = MediaStandIn.CreateAnimatorController(go.name, "Off");
        MediaStandIn.AddTriggerTransition(controller, "On", "On");
        MediaStandIn.AddTriggerTransition(controller, "Off", "Off");
        return Build.Add<Animator>(go, a => a.runtimeAnimatorController = controller);
    }

    /// <summary>
    /// Reads only layer 0, the single layer the helper controllers have.
    /// </summary>
    static bool Playing(Animator animator, string state) => animator.GetCurrentAnimatorStateInfo(0).IsName(state);

    static CharacterState State(CharacterActor actor) => actor.CharacterStateController.CurrentState;

    /// <summary>A trigger box of the given size whose bottom is at the object's origin.</summary>
    static BoxCollider2D Area(GameObject go, Vector2 size) => Build.Add<BoxCollider2D>(go, b =>
    {
        b.isTrigger = true;
        b.size = size;
        b.offset = new Vector2(0f, size.y / 2f);
    });

    /// <summary>Counts the PlayerDead the game raises.</summary>
    static System.Func<int> Deaths()
    {
        // The listener increments a captured local. The returned function reads that local, so it
        // reports deaths raised after this call, up to the moment it is called.
        int deaths = 0;
        GameAssets.PlayerDead.AddListener(new GameObject("DeathCounter"), (context, dead) => { deaths++; return false; });
        return () => deaths;
    }

    /// <summary>
    /// Looks at the latest instance started for the event's path. It is false when no instance
    /// exists at all.
    /// </summary>
    static bool IsPlaying(EventReference e) => FMODStandIn.Last(e.Path)?.IsPlaying == true;

    [Fact]
    public void J30_the_text_box_platform_collapses_at_start_widens_when_shown_recolors_its_text_when_stepped_on_and_drops_the_player_when_hidden()
    {
        var player = PlayerMovementTests.EnterStartScene();
        LocalizationStandIn.AddEntry("UI", "box.out", "en", "Step on me");
        LocalizationStandIn.AddEntry("UI", "box.in", "en", "Thank you");
        var open = FMODStandIn.Event("event:/TextBox/Open");
        var closed = FMODStandIn.Event("event:/TextBox/Closed");
        var bad = FMODStandIn.Event("event:/TextBox/ToBad");
        TextBoxPlatform box = null;
        GameObject top = null;
        Build.Scene(() =>
        {
            top = Build.Root("TextBoxPlatform", new Vector3(2.5f, 1.25f));
            top.layer = LayerMask.NameToLayer("Ground");
            var solid = Build.Add<BoxCollider2D>(top, b => b.size = new Vector2(2f, 0.5f));
            var step = Build.Add<GroundStep>(top);
            box = Build.Add<TextBoxPlatform>(top, p =>
            {
                p.groundStep = step;
                p.platformCollider = solid;
                p.platformSprite = Build.Child<SpriteRenderer>(top, "Sprite", s => s.size = new Vector2(7.41f, 0.5f));
                p.textBox = Build.Child<TextMeshProUGUI>(top, "Text", t => t.enabled = false);
                p.saviorAnimator = OnOffAnimator(Build.Child(top, "SaviorStatue"));
                p.openLoop = open;
                p.closedLoop = closed;
                p.changingToBad = bad;
                p.changingToGood = FMODStandIn.Event("event:/TextBox/ToGood");
                p.stepping = new LocalizedString("UI", "box.in");
                p.nonStepping = new LocalizedString("UI", "box.out");
                p.steepingColor = Color.red;
                p.outsideColor = Color.white;
            });
        })();
        int shows = 0;
        box.OnShowEvent.AddListener(() => shows++);
        // After settling, the box should be collapsed: sprite width 1.85 instead of 7.41, fully
        // transparent, collider off, nonStepping text, the closed loop playing, and the statue in
        // "Off".
        GameHost.Act("wait 45");

        Assert.Equal(1.85f, box.platformSprite.size.x, 3);
        Assert.Equal(0f, box.platformSprite.color.a, 3);
        Assert.False(box.platformCollider.enabled);
        Assert.Equal("Step on me", box.textBox.text);
        Assert.True(IsPlaying(closed));
        Assert.True(Playing(box.saviorAnimator, "Off"));

        box.Show();
        // Show is called twice, but OnShowEvent is expected to count one show, so a second Show
        // while already showing must not restart it.
        box.Show();
        GameHost.Act("wait 65");
        Assert.Equal(1, shows);
        Assert.True(box.platformCollider.enabled);
        Assert.Equal(7.41f, box.platformSprite.size.x, 3);
        Assert.Equal(1f, box.platformSprite.color.a, 3);
        Assert.True(box.textBox.enabled);
        Assert.Equal(Color.white, box.textBox.color);
        Assert.True(IsPlaying(open));
        Assert.False(IsPlaying(closed));
        Assert.True(Playing(box.saviorAnimator, "On"));

        // The player holds right, jumps onto the box top at x 2.5, y 1.25, then lets go so it
        // comes to rest on the platform.
        RewiredStandIn.SetAxis("move_h", 1f);
        GameHost.Act("Jump 15");
        GameHost.Act("wait 8");
        RewiredStandIn.SetAxis("move_h", 0f);
        GameHost.Act("wait 10");
        // Standing on the box swaps in the stepping text and starts ToBad exactly once. The text
        // colour reaches steepingColor (red) only later, after the 60-frame wait.
        Assert.Same(top, player.GroundObject);
        Assert.Equal("Thank you", box.textBox.text);
        Assert.Equal(1, FMODStandIn.Last(bad.Path).StartCount);
        GameHost.Act("wait 60");
        Assert.Equal(Color.red, box.textBox.color);

        // Hiding turns the collider off, so the player falls to the ground at y 0. The text, alpha
        // and width go back to their collapsed values, and the loops and statue swap back.
        box.Hide();
        GameHost.Act("wait 35");
        Assert.Equal(0f, player.Position.y, 2);
        Assert.Equal("Step on me", box.textBox.text);
        Assert.Equal(0f, box.textBox.color.a, 3);
        Assert.Equal(1.85f, box.platformSprite.size.x, 3);
        Assert.True(IsPlaying(closed));
        Assert.False(IsPlaying(open));
        Assert.True(Playing(box.saviorAnimator, "Off"));
        TestData.AssertNoErrors();
    }

    /// <summary>Pieces of a broken thing at the given local positions: sprites with bodies, as PiecesSplitterDynamic takes them.</summary>
    static List<Rigidbody2D> Bodies(GameObject parent, params float[] xs)
        => xs.Select(x =>
        {
            // Each piece sits at local y 0.8 with its own sprite and Rigidbody2D. The list holds
            // the bodies, which PiecesSplitterDynamic.pieces takes.
            var piece = Build.Child(parent, "Piece", new Vector3(x, 0.8f));
            Build.Add<SpriteRenderer>(piece);
            return Build.Add<Rigidbody2D>(piece);
        }).ToList();

    [Fact]
    public void J30_the_hung_armor_drops_as_its_counterweight_rises_and_the_saviors_swing_shatters_it_and_the_vase_beside_it()
    {
        var savior = SwapTests.EnterAsSavior();
        var chain = FMODStandIn.Event("event:/Armor/ChainDown");
        // The armor and the vase stand 1.3 units ahead of the Savior, within reach of his swing.
        var at = savior.Position + new Vector3(1.3f, 0f);
        FallingArmor armor = null;
        Transform weight = null;
        PiecesSplitterAnimated vase = null;
        Build.Scene(() =>
        {
            var go = Build.Root("FallingArmor", at);
            var body = Build.Child(go, "Armor");
            Area(body, new Vector2(1f, 1.6f));
            var detector = Build.Add<HarmDetector>(body, d => d.HarmedType = Harm2D.HarmedType.Prop);
            armor = Build.Add<FallingArmor>(go, a =>
            {
                a.Armor = body.transform;
                a.Base = Build.Child(go, "Base").transform;
                a.Detector = detector;
                a.splitterDynamic = Build.Add<PiecesSplitterDynamic>(body, s => s.pieces = Bodies(body, -0.3f, 0.3f));
                a.dropParticles = Build.Child<ParticleSystem>(go, "Dust");
                a.chainDownEvent = chain;
            });
            // The counterweight is tied to the armor body with scale -1, so it moves against it.
            // As the armor drops 2 units, from at+2 to at, the weight rises 2, from at+(1,4) to
            // at+(1,6).
            weight = Build.Add<CounterWeight>(Build.Child(go, "CounterWeight", new Vector3(1f, 4f)), c =>
            {
                c.Reference = body.transform;
                c.scale = -1f;
            }).transform;

            var pot = Build.Root("Vase", at);
            var area = Area(pot, Vector2.one);
            var vaseHit = Build.Add<HarmDetector>(pot, d => d.HarmedType = Harm2D.HarmedType.Prop);
            vase = Build.Add<PiecesSplitterAnimated>(pot, s =>
            {
                s.splittedSprite = Build.Child<SpriteRenderer>(pot, "Sprite");
                s.pieces = new[] { -0.3f, 0.3f }.Select(x => Build.Add<SpriteRenderer>(Build.Child(pot, "Shard", new Vector3(x, 0.4f))).gameObject).ToList();
                s.angleRange = 0f;
                s.movementTime = 0.5f;
                s.vibrateBeforeSplitting = true;
                s.vibrationTime = 0.3f;
                s.deactivateAfterSplit = 1f;
            });
            // A harm breaks the vase and the break splits it. Turning its trigger area off on the
            // break keeps later swings from harming it again.
            var breakable = Build.Add<Breakable>(pot, b => b.DisableOnBreak.Add(area));
            EngineStandIn.AddPersistentListener(vaseHit.OnEveryHarm, breakable, nameof(Breakable.BreakNow));
            EngineStandIn.AddPersistentListener(breakable.OnBreak, vase, nameof(PiecesSplitterAnimated.Split));
        })();
        var hanging = armor.Armor.position;
        var shards = vase.pieces.ToList();
        var starts = shards.Select(s => s.transform.position).ToList();
        var spritePlace = vase.splittedSprite.transform.position;
        // The armor hangs 2 units above `at` even though its body was created at the root's
        // origin.
        Assert.Equal(at + 2f * Vector3.up, hanging);
        Assert.All(shards, s => Assert.False(s.activeSelf));
        Assert.All(armor.splitterDynamic.pieces, p => Assert.False(p.gameObject.activeSelf));
        var pieces = armor.splitterDynamic.pieces.ToList();

        // The first swing can only reach the vase, because the armor hangs 2 units up. After 12
        // frames the vase is still vibrating: its sprite is displaced and the shards are hidden.
        GameHost.Act("Attack");
        GameHost.Act("wait 12");
        Assert.All(shards, s => Assert.False(s.activeSelf));
        Assert.NotEqual(spritePlace, vase.splittedSprite.transform.position);
        GameHost.Act("wait 14");
        // 26 frames in total pass the 0.3 s vibration (18 frames at 60 a second). The sprite is
        // back in place and disabled, and the shards are active and unparented.
        Assert.Equal(spritePlace, vase.splittedSprite.transform.position);
        Assert.False(vase.splittedSprite.enabled);
        Assert.All(shards, s => Assert.True(s.activeSelf && s.transform.parent == null));
        Assert.All(pieces, p => Assert.False(p.gameObject.activeSelf));
        // Drop(0.5f) starts with a delay: after 28 frames the armor still hangs, but the dust is
        // already playing.
        armor.Drop(0.5f);
        GameHost.Act("wait 28");
        for (int i = 0; i < shards.Count; i++)
        {
            // Each shard ends one unit further from `at`, along its start direction, and fades
            // out. For example, the shard at local (-0.3, 0.4) points along (-0.6, 0.8), so it
            // ends at its start plus (-0.6, 0.8).
            var away = ((Vector2)(starts[i] - at)).normalized;
            Assert.Equal((Vector2)starts[i] + away, (Vector2)shards[i].transform.position);
            Assert.Equal(0f, shards[i].GetComponent<SpriteRenderer>().color.a, 3);
        }
        Assert.Equal(hanging, armor.Armor.position);
        Assert.True(armor.dropParticles.isPlaying);

        GameHost.Act("wait 32");
        // Halfway down, the armor is 1 unit above `at` and the weight is 5 units above it,
        // matching the opposed motion set up above.
        Assert.Equal(at.y + 1f, armor.Armor.position.y, 1);
        Assert.Equal(5f, weight.position.y - at.y, 1);
        GameHost.Act("wait 35");
        Assert.Equal(at, armor.Armor.position);
        Assert.Equal(at + new Vector3(1f, 6f), weight.position);
        Assert.True(IsPlaying(chain));
        // deactivateAfterSplit of 1 s has passed, so the vase object is hidden, while its
        // unparented shards stay active.
        Assert.False(vase.gameObject.activeSelf, "hidden a second after the split");
        Assert.All(shards, s => Assert.True(s.activeSelf));

        // The dropped armor is now at the Savior's height, so this swing shatters it into free
        // dynamic pieces and stops the chain sound.
        GameHost.Act("Attack");
        GameHost.Act("wait 12");
        Assert.All(pieces, p => Assert.True(p.gameObject.activeSelf && p.bodyType == RigidbodyType2D.Dynamic && p.transform.parent == null));
        Assert.False(IsPlaying(chain));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J30_the_vapor_stays_on_until_its_latest_timed_run_ends_and_harms_the_player_standing_in_it_only_while_on()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var hiss = FMODStandIn.Event("event:/Hazards/Vapor");
        Vapor vapor = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Vapor", new Vector3(2f, 0f));
            Area(go, new Vector2(1f, 2f));
            vapor = Build.Add<Vapor>(go, v =>
            {
                v.harm = Build.Add<Harm2D>(go, h =>
                {
                    h.harmType = Harm2D.HarmType.Vapor;
                    // The vapor starts harmless. Only a running PlayFor makes its Harm2D harm.
                    h.Harming = false;
                });
                v.anim = OnOffAnimator(Build.Child(go, "Steam"));
                v.vaporSound = new FMODEvent { Event = hiss };
            });
        })();
        var deaths = Deaths();
        GameHost.Act("wait 2");

        // Two one-second runs start 30 frames apart. At frame 70 the first has ended but the
        // second runs until frame 90, so the vapor stays on. By frame 100 it is off.
        vapor.PlayFor(1f);
        GameHost.Act("wait 30");
        vapor.PlayFor(1f);
        GameHost.Act("wait 40");
        Assert.True(vapor.harm.Harming, "the first run's end leaves the second running");
        Assert.True(Playing(vapor.anim, "On"));
        Assert.True(IsPlaying(hiss));
        GameHost.Act("wait 30");
        Assert.False(vapor.harm.Harming);
        Assert.True(Playing(vapor.anim, "Off"));
        Assert.False(IsPlaying(hiss));

        // The player walks to x 2, into the vapor's area (x 1.5 to 2.5). While the vapor is off,
        // standing there neither harms nor kills.
        for (int i = 0; i < 60 && player.Position.x < 2f; i++) GameHost.Act("Horizontal 1 1");
        GameHost.Act("wait 20");
        Assert.IsType<NormalMovement2D>(State(player));
        Assert.Equal(0, deaths());

        // Restarting the vapor with the player inside harms the player within 3 frames and raises
        // exactly one PlayerDead.
        vapor.PlayFor(1f);
        GameHost.Act("wait 3");
        Assert.IsType<Harmed2D>(State(player));
        Assert.Equal(1, deaths());
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J30_a_stake_retracted_under_the_player_pops_out_tilted_kills_and_pulls_back()
    {
        var player = PlayerMovementTests.EnterStartScene();
        ControllerEstaca stake = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Estaca", Vector3.zero);
            Build.Add<BoxCollider2D>(go, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(0.3f, 0.8f);
                b.offset = new Vector2(0f, 0.4f);
            });
            Build.Add<Harm2D>(go, h => h.harmType = Harm2D.HarmType.Spikes);
            stake = Build.Add<ControllerEstaca>(go, e =>
            {
                // RetractOnAwake puts the stake one unit below its origin, at (0, -1), under the
                // player standing at the origin.
                e.RetractOnAwake = true;
                e.particles = Build.Child<ParticleSystem>(go, "Dirt");
            });
        })();
        var deaths = Deaths();
        var under = stake.transform.position;
        Assert.Equal(new Vector3(0f, -1f), under);

        GameHost.Act("wait 1");
        float tilt = Mathf.DeltaAngle(0f, stake.transform.eulerAngles.z);
        // On popping out, the stake tilts by 5 to 25 degrees clockwise, a negative z angle, and
        // throws dirt.
        Assert.InRange(tilt, -25f, -5f);
        Assert.True(stake.particles.isPlaying);
        GameHost.Act("wait 12");
        // It rises one unit along its own tilted up, which brings its spike up through the player.
        Assert.Equal(under + stake.transform.up, stake.transform.position);
        Assert.IsType<Harmed2D>(State(player));
        Assert.Equal(1, deaths());

        GameHost.Act("wait 40");
        Assert.Equal(under, stake.transform.position);
        // After pulling back, it rests where it started and keeps the same tilt.
        Assert.Equal(tilt, Mathf.DeltaAngle(0f, stake.transform.eulerAngles.z), 3);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J30_a_stake_switched_off_while_out_pops_again_from_where_it_rests()
    {
        PlayerMovementTests.EnterStartScene();
        ControllerEstaca stake = null;
        Build.Scene(() => stake = Build.Add<ControllerEstaca>(Build.Root("Estaca", new Vector3(-4f, 0f)), e => e.RetractOnAwake = true))();
        var under = stake.transform.position;

        GameHost.Act("wait 13");
        Assert.Equal(under + stake.transform.up, stake.transform.position);
        // Toggling the object while the stake is out must not leave it stuck. Within 60 frames it
        // is back at its resting place under the ground.
        stake.gameObject.SetActive(false);
        stake.gameObject.SetActive(true);
        GameHost.Act("wait 60");
        Assert.Equal(under, stake.transform.position);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J30_the_chase_target_follows_the_player_left_of_its_threshold_and_takes_the_savior_once_the_boy_is_swapped_out()
    {
        PlayerMovementTests.EnterStartScene();
        Transform target = null;
        Build.Scene(() =>
        {
            var threshold = Build.Root("Threshold", new Vector3(0f, 3f));
            target = Build.Add<ChaseFollowTarget>(Build.Root("ChaseTarget", new Vector3(0f, 3f)), c =>
            {
                c.Players = GameAssets.Players;
                c.threshold = threshold.transform;
                // With Backward, the target is expected to follow only while the player is left of
                // the threshold at x 0, and to keep y 3.
                c.direction = ChaseFollowTarget.Direction.Backward;
            }).transform;
            EnemyTests.Converter(new Vector3(-3f, 1f));
        })();
        var boy = GameAssets.Players.getOne();
        GameHost.Act("Horizontal 1 20");
        GameHost.Act("wait 10");
        // The boy walks right past x 1, beyond the threshold, and the target stays at (0, 3).
        Assert.True(boy.Position.x > 1f);
        Assert.Equal(new Vector3(0f, 3f), target.position);

        // Walking left brings the boy into the converter at x -3, which swaps him for the Savior.
        GameHost.Act("Horizontal -1 50");
        GameHost.Act("wait 60");
        var savior = GameAssets.Players.getOne();
        Assert.NotSame(boy, savior);
        GameHost.Act("Horizontal -1 15");
        GameHost.Act("wait 10");
        Assert.True(savior.Position.x < boy.Position.x - 1f, $"the savior walked on, to x {savior.Position.x}");
        // The target now takes its x from the Savior, the player now in the Players set, and still
        // keeps y 3.
        Assert.Equal(new Vector3(savior.Position.x, 3f), target.position);
        TestData.AssertNoErrors();
    }

    /// <summary>A lighthouse ray of 4 units along +x whose beam sprite tells it when it comes into and leaves view.</summary>
    static LighthouseRay SeenRay(Vector3 at, bool on)
    {
        var go = Build.Root("Ray", at);
        // A 1-pixel texture at 1 pixel per unit with pivot (0, 0.5) gives a beam one unit long
        // that starts at the ray's origin and extends along +x.
        var beam = Build.Child<SpriteRenderer>(go, "Sprite", s => s.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0f, 0.5f), 1f));
        var ray = Build.Add<LighthouseRay>(go, r =>
        {
            r.maxDistance = 4f;
            r.rayCollider = Build.Add<BoxCollider2D>(go, b => b.isTrigger = true);
            r.raySprite = beam;
            r.raySpriteMask = Build.Child(go, "Mask").transform;
            r.raySpriteMask2 = Build.Child(go, "Mask2").transform;
            r.rayParticles = Build.Child<ParticleSystem>(go, "Hit");
            r.rayBodyElectricityParticles = Build.Child<ParticleSystem>(go, "Electricity");
            r.rayBodyLinesParticles = Build.Child<ParticleSystem>(go, "Lines");
            r.enabled = on;
        });
        // VisibilityEvents on the beam forward its onVisible and onHidden to the ray's OnVisible
        // and OnHidden.
        var seen = Build.Add<VisibilityEvents>(beam.gameObject);
        EngineStandIn.AddPersistentListener(seen.onVisible, ray, nameof(LighthouseRay.OnVisible));
        EngineStandIn.AddPersistentListener(seen.onHidden, ray, nameof(LighthouseRay.OnHidden));
        return ray;
    }

    [Fact]
    public void J31_the_ray_hum_starts_with_the_first_ray_in_view_and_stops_only_when_the_last_one_leaves()
    {
        PlayerMovementTests.EnterStartScene();
        var hum = FMODStandIn.Event("event:/Ray/Hum");
        LighthouseRay first = null, second = null;
        Build.Scene(() =>
        {
            // One tracker owns the hum for all rays. The test turns rays on and off through
            // `enabled`, with only `first` on at the start.
            Build.Add<RaySoundTracker>(Build.Root("RaySounds"), t => t.sound = hum);
            first = SeenRay(new Vector3(-6f, 2f), true);
            second = SeenRay(new Vector3(-6f, 3.5f), false);
        })();
        GameHost.Act("wait 2");
        Assert.True(IsPlaying(hum));

        second.enabled = true;
        GameHost.Act("wait 2");
        first.enabled = false;
        GameHost.Act("wait 2");
        // A handover between rays keeps the one hum instance playing. No second instance is
        // started.
        Assert.True(IsPlaying(hum));
        Assert.Single(FMODStandIn.Instances, i => i.Path == hum.Path);

        second.enabled = false;
        GameHost.Act("wait 2");
        // The hum stops only after the last ray has been switched off, and it starts again when a
        // ray comes back.
        Assert.False(IsPlaying(hum));
        first.enabled = true;
        GameHost.Act("wait 2");
        Assert.True(IsPlaying(hum));
        TestData.AssertNoErrors();
    }
}
