/*
 * Exercises combat for the Savior and the boy: ground combo attacks that wear down a training
 * dummy, being harmed by hazards (knockback, lost time, blinking untouchable time), deaths
 * reported as PlayerDead, crushing by a lowering platform or a falling crate, forced harms, and a
 * marmot pinned on spikes. Helper builders assemble each scene piece from components, and several
 * wire events between them so one harm reaches health, animation, sound and particles. Each test
 * enters a scene, adds its objects inside `Build.Scene(...)()`, advances frames with
 * `GameHost.Act("wait N")` or `EngineStandIn.Step`, asserts states and positions, and ends with
 * `TestData.AssertNoErrors`. `Deaths()` must be called before the harm happens, or its listener
 * misses the event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DV.Events;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using Rewired;
using UnityEngine;
using UnityEngine.Animations;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// Sets an instance field by reflection, public or not, so private serialized fields can be
    /// filled. `Object` resolves to `UnityEngine.Object` here. A misspelled name makes `GetField`
    /// return null, and the test then fails with a NullReferenceException.
    /// </summary>
    static void Field(Object target, string name, object value)
        => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// The trigger `BoxCollider2D` is added to the object before component `T`, so `T` is created
    /// on an object that already has its trigger shape. With the default offset the box is centred
    /// on the object's pivot.
    /// </summary>
    static T Trigger<T>(GameObject go, Vector2 size, Vector2 offset = default, System.Action<T> fields = null) where T : Component
    {
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = size;
            b.offset = offset;
        });
        return Build.Add(go, fields);
    }

    /// <summary>A harmful thing on the ground at `at`, a unit wide and high.</summary>
    internal static Harm2D Hazard(string name, Vector3 at, Harm2D.HarmType type, float damage = 1f)
        => Trigger<Harm2D>(Build.Root(name, at), Vector2.one, new Vector2(0f, 0.5f), h =>
        {
            // The half-unit vertical offset on a one-unit box puts the box's bottom edge exactly
            // at `at`, so the hazard stands on the ground rather than half inside it.
            h.harmType = type;
            h.Damage = damage;
        });

    /// <summary>
    /// A training dummy: the area the Savior's harms hit (each hit takes one of its health, gives the
    /// Savior time and plays its hurt clip), gone when its health is out. The hurt clip's event shows a
    /// spark through a CharacterAnimationEffect that has no character.
    /// </summary>
    internal static EnemyHealth Dummy(Vector3 at, float health)
    {
        var go = Build.Root("Dummy", at);
        // This event asset links two components. The animator's Hurt state raises it, and the
        // `CharacterAnimationEffect` on the same object listens for it.
        var effects = Build.Asset<AnimationGameEvent>("DummyEffects");
        var controller = MediaStandIn.CreateAnimatorController("Dummy", "Idle");
        MediaStandIn.AddTriggerTransition(controller, "Hurt", "Hurt");
        // At normalised time 0.02 of the Hurt state, the event is raised with `stringParameter`
        // "Spark". That string is what selects the effect entry below.
        MediaStandIn.AddStateEvent(controller, "Hurt", 0.02f, a => effects.Raise(null, EventScope.Local, new AnimationEvent { stringParameter = "Spark" }, a.gameObject));
        var animator = Build.Add<Animator>(go, a => a.runtimeAnimatorController = controller);
        Build.Add<CharacterAnimationEffect>(go, e =>
        {
            e.animationEvent = effects;
            e.Effects = new List<CharacterAnimationEffect.CharacterAnimationEffectParameters>
            {
                new CharacterAnimationEffect.CharacterAnimationEffectParameters
                {
                    // The `reference` must equal the raised `stringParameter` ("Spark") for this
                    // entry to play. SparkPoint sits one unit up, which the combo test checks as
                    // the dummy's position plus `Vector3.up`.
                    reference = "Spark",
                    eventPosition = Build.Child(go, "SparkPoint", new Vector3(0f, 1f)).transform,
                    effectParticles = Build.Child<ParticleSystem>(go, "Spark"),
                },
            };
        });
        var life = Build.Add<EnemyHealth>(go, h => h.health = health);
        // The hurt box is 1 wide and 1.6 high, offset 0.8 up, so it spans from the dummy's feet to
        // 1.6 above them.
        var detector = Trigger<HarmDetector>(go, new Vector2(1f, 1.6f), new Vector2(0f, 0.8f), d =>
        {
            d.HarmedType = Harm2D.HarmedType.Enemy;
            d.timeBubblesPerHarm = GameAssets.HitTimeBubbles;
            d.soundPerHarm = FMODStandIn.Event("event:/Enemies/Hit");
        });
        // Every harm calls `Harm(1f)`, so health 2 takes exactly two hits to reach 0. The second
        // listener plays the Hurt trigger on each hit.
        EngineStandIn.AddPersistentListener(detector.OnEveryHarm, life, nameof(EnemyHealth.Harm), 1f);
        EngineStandIn.AddPersistentListener(detector.OnEveryHarm, animator, nameof(Animator.SetTrigger), "Hurt");
        // When health runs out, the whole dummy object is deactivated. The combo test checks this
        // through `activeSelf`.
        EngineStandIn.AddPersistentListener(life.OnDeath, go, nameof(GameObject.SetActive), false);
        return life;
    }

    /// <summary>The scene's sound effect listener, playing the raised sounds on pooled audio sources.</summary>
    static void SoundListener()
    {
        // A prefab carrying an `AudioSource` and a `ParentConstraint` becomes the pooled sound
        // source. `Sounds()` later reads the playing sources back from these.
        var source = EngineStandIn.Prefab("SoundSource");
        Build.Add<AudioSource>(source);
        Build.Add<ParentConstraint>(source);
        Build.Add<SoundEffectListener>(Build.Root("Sounds"), l =>
        {
            l.SoundSourcePool = Build.Asset<PrefabPoolReference>("SoundSources", p => p.prefab = source);
            l.playSoundEvent = GameAssets.PlaySound;
            l.stopLoopSoundEvent = GameAssets.StopLoopSound;
        });
    }

    /// <summary>
    /// Returns the clip names of every playing `AudioSource`, sorted by name, so assertions do not
    /// depend on which pooled source plays which clip.
    /// </summary>
    static string[] Sounds() => Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name).OrderBy(n => n).ToArray();

    /// <summary>
    /// Checks only the state on animator layer 0 of the first `Animator` found under the actor.
    /// </summary>
    static bool Playing(CharacterActor actor, string state) => actor.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

    /// <summary>PlayerDead as the scene loader gets it (null until raised).</summary>
    static System.Func<PlayerDead> Deaths()
    {
        // The lambda keeps the latest `PlayerDead` raised and is registered against the scene's
        // `SceneLoader`. The returned getter is polled by tests and yields null until a death has
        // been raised.
        PlayerDead dead = null;
        GameAssets.PlayerDead.AddListener(Object.FindObjectOfType<SceneLoader>(), (c, d) => { dead = d; return false; });
        return () => dead;
    }

    /// <summary>
    /// `done` is checked before each single-frame step, so a condition already true steps zero
    /// frames. With `() =&gt; false`, exactly `frames` frames are stepped. The axis is released
    /// afterwards whether or not `done` became true.
    /// </summary>
    static void WalkUntil(float axis, System.Func<bool> done, int frames = 120)
    {
        RewiredStandIn.SetAxis("move_h", axis);
        for (int i = 0; i < frames && !done(); i++) EngineStandIn.Step(1);
        RewiredStandIn.SetAxis("move_h", 0f);
    }

    [Fact]
    public void J20_attack_presses_chain_the_ground_combo_whose_hit_windows_harm_the_enemy_with_dust_spark_and_slash_sound()
    {
        // The dummy stands 1.3 units to the Savior's right, inside the reach of the first swing.
        var savior = SwapTests.EnterAsSavior();
        EnemyHealth dummy = null;
        Build.Scene(() =>
        {
            SoundListener();
            dummy = Dummy(savior.Position + new Vector3(1.3f, 0f), 2f);
        })();
        // `Single` throws unless exactly one child particle system is named SlashDust.
        var dust = savior.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "SlashDust");
        var spark = dummy.GetComponentInChildren<ParticleSystem>();

        GameHost.Act("Attack");
        Assert.IsType<Attack2D>(savior.CharacterStateController.CurrentState);
        Assert.True(Playing(savior, "Attack1"));
        // On the press frame the swing has started but its hit window has not, so health is still
        // 2.
        Assert.Equal(2f, dummy.health);

        // Six frames in, the first hit window has landed. Health drops to 1, dust plays on the
        // Ground object 1.2 units ahead, and the slash attack and sustain sounds play.
        GameHost.Act("wait 6");
        Assert.Equal(1f, dummy.health);
        Assert.True(dust.isPlaying);
        Assert.Equal("Ground", dust.transform.parent.name);
        Assert.Equal(savior.Position + new Vector3(1.2f, 0f), dust.transform.position);
        Assert.Equal(new[] { "SlashAttack", "SlashSustain" }, Sounds());

        // Six frames later the dummy is in Hurt and its spark has been emitted. The spark is
        // unparented and sits at SparkPoint, one unit above the dummy.
        GameHost.Act("wait 6");
        Assert.True(dummy.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Hurt"));
        Assert.Null(spark.transform.parent);
        Assert.Equal(dummy.transform.position + Vector3.up, spark.transform.position);
        // A press at this point, during the first swing's follow-up, chains into Attack2. Its hit
        // 8 frames later takes the last health point and deactivates the dummy.
        GameHost.Act("Attack");
        Assert.True(Playing(savior, "Attack2"));
        GameHost.Act("wait 8");
        Assert.Equal(0f, dummy.health);
        Assert.False(dummy.gameObject.activeSelf);

        GameHost.Act("wait 30");
        Assert.IsType<NormalMovement2D>(savior.CharacterStateController.CurrentState);
        // After the combo ends, only the release sound is still playing.
        Assert.Equal(new[] { "SlashRelease" }, Sounds());
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_press_while_the_blade_swings_does_not_chain_and_after_the_clip_a_press_starts_the_combo_over()
    {
        var savior = SwapTests.EnterAsSavior();
        // Two presses on consecutive frames fall while the blade swings, so the second does not
        // chain. Attack1 is still playing 20 frames later.
        GameHost.Act("Attack");
        GameHost.Act("Attack");
        GameHost.Act("wait 20");
        Assert.True(Playing(savior, "Attack1"));
        GameHost.Act("wait 20");
        Assert.IsType<NormalMovement2D>(savior.CharacterStateController.CurrentState);

        // Once the first clip has finished and movement has resumed, a new press starts the combo
        // again from Attack1.
        GameHost.Act("Attack");
        Assert.True(Playing(savior, "Attack1"));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J21_an_enemy_hit_knocks_the_Savior_back_and_takes_time_then_for_a_second_it_is_untouchable()
    {
        var savior = SwapTests.EnterAsSavior();
        // The bug is 2.5 units to the right, so walking right runs into it.
        Build.Scene(() => Hazard("Bug", savior.Position + new Vector3(2.5f, 0f), Harm2D.HarmType.Hit))();
        var timer = savior.GetComponentInChildren<PlayerTimer>();
        var sprite = savior.GetComponentInChildren<SpriteRenderer>();
        // The closure records the timer on every frame before the state turns into Harmed2D, so
        // `before` holds the last value before the hit.
        float before = 0f;
        WalkUntil(1f, () =>
        {
            if (savior.CharacterStateController.CurrentState is Harmed2D) return true;
            before = timer.TimeLeft;
            return false;
        });
        Assert.IsType<Harmed2D>(savior.CharacterStateController.CurrentState);
        // The knockback throws the Savior left (away from the bug on its right) and up, each
        // faster than 2.
        Assert.True(savior.Velocity.x < -2f && savior.Velocity.y > 2f, $"velocity {savior.Velocity}");
        // The hit costs one second of time, compared to one decimal place.
        Assert.Equal(before - 1f, timer.TimeLeft, 1);
        Assert.Equal(Color.red, sprite.color);

        GameHost.Act("wait 35");
        Assert.IsType<NormalMovement2D>(savior.CharacterStateController.CurrentState);
        // Back into the bug while blinking: nothing happens.
        WalkUntil(1f, () => false, 20);
        float inside = timer.TimeLeft;
        GameHost.Act("wait 20");
        Assert.IsType<NormalMovement2D>(savior.CharacterStateController.CurrentState);
        // While untouchable, only the ordinary countdown of about 21/60 s passes, to one decimal
        // place, with no one-second hit cost.
        Assert.Equal(inside - 21f / 60f, timer.TimeLeft, 1);

        // Still standing in the bug once the untouchable time is over, the Savior is harmed again.
        GameHost.Act("wait 30");
        Assert.IsType<Harmed2D>(savior.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }

    [Theory]
    [InlineData(false, Harm2D.HarmType.Hit)]
    [InlineData(true, Harm2D.HarmType.Spikes)]
    public void Any_harm_kills_the_boy_and_one_the_Savior_is_not_harmed_by_kills_it_both_come_back_as_the_boy(bool savior, Harm2D.HarmType harm)
    {
        // The boy meets a plain Hit; the Savior meets Spikes.
        var player = savior ? SwapTests.EnterAsSavior() : PlayerMovementTests.EnterStartScene();
        // The listener is set before the hazard exists, so the death cannot be missed.
        var dead = Deaths();
        Build.Scene(() => Hazard("Thorns", player.Position + new Vector3(2.5f, 0f), harm))();
        WalkUntil(1f, () => dead() != null);
        Assert.Same(player, dead().player);
        Assert.Equal("Thorns", dead().harmEntityName);
        Assert.IsType<Harmed2D>(player.CharacterStateController.CurrentState);
        // A killing harm leaves the player in Harmed2D with zero velocity, unlike the knockback of
        // a survivable hit.
        Assert.Equal(Vector3.zero, player.Velocity);

        // 120 frames later the player in `GameAssets.Players` has a name starting with "Antar" and
        // stands at the origin.
        GameHost.Act("wait 120");
        var back = GameAssets.Players.getOne();
        Assert.StartsWith("Antar", back.name);
        Assert.Equal(Vector3.zero, back.Position);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Crouching_under_a_lowering_crusher_is_death_by_crushing()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        var dead = Deaths();
        NodeBasedPlatform crusher = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Crusher", new Vector3(0f, 3.5f));
            // The Ground layer makes the crusher solid to the character. The kinematic body lets
            // `NodeBasedPlatform` move it without gravity.
            go.layer = LayerMask.NameToLayer("Ground");
            Build.Add<Rigidbody2D>(go, r => r.bodyType = RigidbodyType2D.Kinematic);
            Build.Add<BoxCollider2D>(go, b => b.size = new Vector2(2f, 1f));
            crusher = Build.Add<NodeBasedPlatform>(go, n =>
            {
                n.startPaused = true;
                n.sequenceType = NodeBasedPlatform.SequenceType.OneWay;
                // Node one is the start; node two lies 3 units lower and is reached over 1 s. The
                // platform stays paused until the test releases it.
                n.actionsList.Add(new NodeBasedPlatform.PlatformNode { position = Vector3.zero });
                n.actionsList.Add(new NodeBasedPlatform.PlatformNode { position = new Vector3(0f, -3f), targetTime = 1f });
            });
        })();
        // Down is held for 10 frames first so the boy is crouching when the crusher starts
        // lowering.
        RewiredStandIn.SetAxis("move_v", -1f);
        GameHost.Act("wait 10");
        crusher.SetPause(false);
        // The loop stops on the frame the death is reported. The crusher's height is therefore
        // read at that moment, between 1 and 1.3 on its way down from 3.5.
        for (int i = 0; i < 60 && dead() == null; i++) EngineStandIn.Step(1);
        RewiredStandIn.SetAxis("move_v", 0f);

        Assert.Same(boy, dead()?.player);
        // The crusher has no `Harm2D`, so the death carries "Unknown" as the harm name.
        Assert.Equal("Unknown", dead().harmEntityName);
        Assert.IsType<Harmed2D>(boy.CharacterStateController.CurrentState);
        Assert.InRange(crusher.transform.position.y, 1f, 1.3f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_forced_harm_the_boy_is_harmed_by_knocks_him_back_from_his_facing_once_and_takes_no_time()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        var harmed = boy.CharacterStateController.GetComponent<Harmed2D>();
        // The forced harm only has an effect because Electricity is also added to the types the
        // boy is harmed by.
        harmed.HarmedBy.Add(Harm2D.HarmType.Electricity);
        harmed.ForcedHarm = Harm2D.HarmType.Electricity;
        GameHost.Act("wait 2");
        Assert.IsType<Harmed2D>(boy.CharacterStateController.CurrentState);
        // The knockback sends him left and up.
        Assert.True(boy.Velocity.x < -2f && boy.Velocity.y > 1f, $"velocity {boy.Velocity}");

        GameHost.Act("wait 150");
        Assert.IsType<NormalMovement2D>(boy.CharacterStateController.CurrentState);
        // `GetComponentInChildren(true)` also searches inactive children. The timer still reads 5,
        // so a forced harm takes no time.
        Assert.Equal(5f, boy.GetComponentInChildren<PlayerTimer>(true).TimeLeft);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_forced_death_while_standing_in_a_harm_that_is_not_harming_is_told_by_the_forced_harm()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        var dead = Deaths();
        // The DeadlyHit hazard is placed where the boy stands but with Harming off, so standing in
        // it does nothing.
        Build.Scene(() => Hazard("Dormant", boy.Position, Harm2D.HarmType.DeadlyHit).Harming = false)();
        GameHost.Act("wait 10");
        boy.CharacterStateController.GetComponent<Harmed2D>().ForcedHarm = Harm2D.HarmType.TimeIsUp;
        GameHost.Act("wait 1");
        // The reported death is named by the forced harm type, not by the dormant hazard he stands
        // in.
        Assert.Equal("TimeIsUp", dead()?.harmEntityName);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_visual_only_reaction_flashes_once_for_a_forced_harm_and_once_on_stepping_into_a_harm()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        var harmed = boy.CharacterStateController.GetComponent<Harmed2D>();
        // With the visual-only reaction, harms only tint the sprite red for a short time; the
        // state check at the end shows no Harmed2D remains.
        harmed.visualReactionOnly = true;
        harmed.ForcedHarm = Harm2D.HarmType.Electricity;
        GameHost.Act("wait 2");
        Assert.Equal(Color.red, harmed.sprite.color);
        GameHost.Act("wait 30");
        Assert.Equal(Color.white, harmed.sprite.color);

        // The second flash comes from stepping into a real hazard rather than from a forced harm.
        Build.Scene(() => Hazard("Bug", boy.Position, Harm2D.HarmType.Hit))();
        GameHost.Act("wait 2");
        Assert.Equal(Color.red, harmed.sprite.color);
        GameHost.Act("wait 30");
        Assert.Equal(Color.white, harmed.sprite.color);
        Assert.IsType<NormalMovement2D>(boy.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// A small enemy standing (or, without gravity, hovering) at `at`: its idle state goes to Dead2D
    /// when its crush detector, a trigger on its top, is hit by something that crushes.
    /// </summary>
    static CharacterActor Critter(Vector3 at, bool flying)
    {
        // A flying critter gets its own parameters asset with gravity turned off; a standing one
        // shares the game's movement parameters.
        var parameters = flying ? Build.Asset<NormalMovementParameters>("Flying", a => a.verticalMovementParameters.useGravity = false) : GameAssets.MovementParameters;
        var go = Build.Root("Critter", at);
        Build.Add<CharacterBody>(go, b =>
        {
            b.is2D = true;
            b.bodySize = new Vector2(0.8f, 0.8f);
        });
        var actor = Build.Add<CharacterActor>(go);
        Build.Add<MaterialController>(go);
        var graphics = Build.Child(go, "Graphics");
        var sprite = Build.Add<SpriteRenderer>(graphics);
        // The crush zone sits 0.8 up, on top of the 0.8-high body. Its 0.8 × 0.3 trigger spans y
        // 0.65 to 0.95 above the critter's feet.
        var top = Build.Child(go, "CrushZone", new Vector3(0f, 0.8f));
        var detector = Trigger<TriggerDetector>(top, new Vector2(0.8f, 0.3f));
        var crush = Build.Add<CrushDetector>(top, c =>
        {
            c.actor = actor;
            c.crushDetector = detector;
        });
        var dead = Build.Add<Dead2D>(go, d =>
        {
            // These `Dead2D` fields are set by reflection; the crush detector and sound are set
            // directly.
            Field(d, "movementParameters", parameters);
            Field(d, "graphicsAnchor", graphics.transform);
            Field(d, "DeadFadeRenderers", new List<SpriteRenderer> { sprite });
            d.crushDetector = crush;
            d.dieSoundEvent = FMODStandIn.Event("event:/Enemies/Squash");
        });
        var idle = Build.Add<BasicEnemyIdle2D>(go, i =>
        {
            Field(i, "movementParameters", parameters);
            // Dead2D is the only state the idle state can leave to.
            i.TryExitTo = new List<CharacterState> { dead };
        });
        Build.Add<CharacterStateController>(go, c => c.currentState = idle);
        Build.Add<CharacterBrain>(go, b => b.isAI = true);
        return actor;
    }

    /// <summary>A heavy crate (a dynamic body tagged as a crusher) at `at`.</summary>
    static void Crate(Vector3 at)
    {
        var go = Build.Root("Crate", at);
        // The crate is on the Ground layer and dynamic, so it falls under gravity and is solid.
        // Its tag is what marks it as a crusher.
        go.layer = LayerMask.NameToLayer("Ground");
        Build.Add<Rigidbody2D>(go, r => r.bodyType = RigidbodyType2D.Dynamic);
        Build.Add<BoxCollider2D>(go, b => b.size = Vector2.one);
        Build.Add<TagManager>(go, t => t.tags = new[] { CustomTags.Chrusher });
    }

    [Fact]
    public void J21_a_crate_dropped_on_a_critter_crushes_it_dead_and_it_fades_out_of_the_level()
    {
        PlayerMovementTests.EnterStartScene();
        CharacterActor critter = null;
        Build.Scene(() =>
        {
            // The crate starts 5 units above the critter and falls onto its crush zone.
            critter = Critter(new Vector3(3f, 0f), false);
            Crate(new Vector3(3f, 5f));
        })();
        int deaths = 0;
        critter.GetComponent<Dead2D>().onDead += h => deaths++;
        // Steps until the first `onDead` call or 90 frames. The test then expects exactly one
        // death.
        for (int i = 0; i < 90 && deaths == 0; i++) EngineStandIn.Step(1);
        Assert.Equal(1, deaths);
        Assert.IsType<Dead2D>(critter.CharacterStateController.CurrentState);
        Assert.False(critter.CharacterBody.ColliderComponent.enabled);
        Assert.True(FMODStandIn.Last("event:/Enemies/Squash").StartCount == 1);

        // 220 frames later, the faded critter's object has been deactivated.
        GameHost.Act("wait 220");
        Assert.False(critter.gameObject.activeSelf);
        TestData.AssertNoErrors();
    }

    [Theory]
    [InlineData(1.33f, false)]
    [InlineData(5f, true)]
    public void A_crate_set_down_on_a_critter_or_falling_onto_one_in_the_air_leaves_it_alive(float crateHeight, bool flying)
    {
        PlayerMovementTests.EnterStartScene();
        CharacterActor critter = null;
        Build.Scene(() =>
        {
            // At height 1.33 the one-unit crate's bottom is at 0.83, already inside a ground
            // critter's crush zone when the scene starts. A flying critter hovers at y 1 instead,
            // under a crate dropped from 5.
            critter = Critter(new Vector3(3f, flying ? 1f : 0f), flying);
            Crate(new Vector3(3f, crateHeight));
        })();
        GameHost.Act("wait 90");
        // Either way the critter is still idle after 90 frames.
        Assert.IsType<BasicEnemyIdle2D>(critter.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }

    /// <summary>A marmot standing at `at`: its idle state goes to MarmotHarmed2D on a harm, which tells its death.</summary>
    static CharacterActor Marmot(Vector3 at, PlayerDeadGameEvent died)
    {
        var go = Build.Root("Marmot", at);
        Build.Add<CharacterBody>(go, b =>
        {
            b.is2D = true;
            b.bodySize = new Vector2(1f, 0.8f);
        });
        var actor = Build.Add<CharacterActor>(go);
        Build.Add<MaterialController>(go);
        var graphics = Build.Child(go, "Graphics");
        var sprite = Build.Add<SpriteRenderer>(graphics);
        Build.Add<Animator>(graphics);
        // The harmed state gets the event asset it raises when the marmot dies.
        var harmed = Build.Add<MarmotHarmed2D>(go, m =>
        {
            m.movementParameters = GameAssets.MovementParameters;
            m.graphicsAnchor = graphics.transform;
            m.sprite = sprite;
            m.onPlayerDead = died;
        });
        var idle = Build.Add<BasicEnemyIdle2D>(go, i =>
        {
            Field(i, "movementParameters", GameAssets.MovementParameters);
            i.TryExitTo = new List<CharacterState> { harmed };
        });
        Build.Add<CharacterStateController>(go, c => c.currentState = idle);
        Build.Add<CharacterBrain>(go, b => b.isAI = true);
        return actor;
    }

    [Theory]
    [InlineData(0f, true)]
    [InlineData(340f, true)]
    [InlineData(90f, true)]
    [InlineData(270f, false)]
    public void A_marmot_on_spikes_is_pinned_to_them_and_its_death_told_keeping_its_facing_unless_they_point_sideways(float tilt, bool facingRight)
    {
        PlayerMovementTests.EnterStartScene();
        // A dedicated event asset, listened to like `Deaths()`, captures the marmot's own death
        // report.
        var died = Build.Asset<PlayerDeadGameEvent>("MarmotDied");
        PlayerDead dead = null;
        died.AddListener(Object.FindObjectOfType<SceneLoader>(), (c, d) => { dead = d; return false; });
        CharacterActor marmot = null;
        Harm2D spikes = null;
        Build.Scene(() =>
        {
            marmot = Marmot(new Vector3(3f, 0f), died);
            // The spikes sit 0.2 to the marmot's right, rotated about z by the test's tilt.
            spikes = Hazard("Spikes", new Vector3(3.2f, 0f), Harm2D.HarmType.Spikes);
            spikes.transform.rotation = Quaternion.Euler(0f, 0f, tilt);
        })();
        GameHost.Act("wait 10");

        Assert.IsType<MarmotHarmed2D>(marmot.CharacterStateController.CurrentState);
        Assert.Same(marmot, dead?.player);
        Assert.Equal("Spikes", dead.harmEntityName);
        Assert.True(marmot.IsKinematic);
        Vector3 pinned = marmot.Position;
        // Pinned means kinematic and positioned inside the spikes' collider bounds, and it must
        // not move over the next 30 frames.
        Assert.True(spikes.GetComponent<Collider2D>().bounds.Contains(pinned), $"pinned at {pinned}");
        GameHost.Act("wait 30");
        Assert.Equal(pinned, marmot.Position);
        // The marmot faces right for tilts of 0, 340 and 90, and faces left for 270.
        Assert.Equal(facingRight, marmot.Forward.x > 0f);
        TestData.AssertNoErrors();
    }
}
