/*
 * Checks through the test host that a trigger-started wave group spawns each wave's steps as
 * deaths come in, drops a key, and reports every wave's end. It also checks that a wave in a scene
 * outside the build list wakes an enemy already placed there, and that a pool instantiator places,
 * scales, colours, launches and reclaims pooled objects. Scenes are assembled in code with Build
 * helpers, then the host is stepped with input and wait commands. The shared walker prefab's
 * health is changed to 1 by the first test, and every test ends by asserting no errors were
 * logged.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using Xunit;
using static EnemyAITests;

public class WaveTests
{
    /// <summary>
    /// Builds one queued spawn step; in the first test a step with DeathsNeeded 1 and delay 0.5
    /// only appears after the wave's first enemy dies.
    /// </summary>
    static EnemyWave.EnemySpawn Step(int deathsNeeded, float delay, params (GameObject prefab, Transform at)[] enemies) => new EnemyWave.EnemySpawn
    {
        DeathsNeeded = deathsNeeded,
        delay = delay,
        Enemies = enemies.Select(e => new EnemyWave.EnemyPosition { Prefab = e.prefab, Position = e.at }).ToList(),
    };

    /// <summary>
    /// Makes a child named Spawn at x, 0 under the parent and hands back its transform, which
    /// serves only as a spawn position.
    /// </summary>
    static Transform Point(GameObject parent, float x) => Build.Child(parent, "Spawn", new Vector3(x, 0f)).transform;

    /// <summary>
    /// Counts only enemies under the wave's hierarchy whose health is above zero;
    /// GetComponentsInChildren without includeInactive also skips deactivated ones.
    /// </summary>
    static List<GameObject> Alive(EnemyWave wave)
        => wave.GetComponentsInChildren<EnemyHealth>().Where(h => h.health > 0f).Select(h => h.gameObject).ToList();

    /// <summary>A walker prefab carrying a key that it drops as it dies.</summary>
    static GameObject KeyCarrier()
    {
        // Health 1 is set on the prefab itself, so every copy spawned from it starts with 1.
        var carrier = GameAssets.BuildWalker("KeyCarrier");
        carrier.GetComponent<EnemyHealth>().health = 1f;
        var key = Build.Child(carrier, "Key");
        var sprite = Build.Child<SpriteRenderer>(key, "Sprite");
        Build.Add<BoxCollider2D>(key, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1f, 2f);
            b.offset = new Vector2(0f, 1f);
        });
        var item = Build.Add<ItemInteractable>(key, i =>
        {
            i.item = GameAssets.Key;
            i.itemRenderer = sprite;
            // The sprite bobs 0.2 up and back forever (loops -1 with Yoyo), but nothing plays it
            // until autoPlay is overridden.
            i.itemTween = Build.Add<DOTweenAnimation>(sprite.gameObject, t =>
            {
                t.target = sprite.transform;
                t.animationType = DOTweenAnimation.AnimationType.LocalMove;
                t.endValueV3 = new Vector3(0f, 0.2f);
                t.loops = -1;
                t.loopType = LoopType.Yoyo;
                t.autoPlay = false;
            });
        });
        // ItemDrop points at the key's ItemInteractable; the test later finds that object with no
        // parent, a unit up from where the carrier was.
        Build.Add<ItemDrop>(carrier, d => d.item = item);
        return carrier;
    }

    [Fact]
    public void J27_a_fight_starts_its_waves_spawns_each_step_as_deaths_come_in_and_reports_the_end_with_a_drop()
    {
        var savior = EnemyTests.EnterAsSavior();
        // Changes the shared walker asset, so every walker in this test spawns with 1 health.
        GameAssets.Walker.GetComponent<EnemyHealth>().health = 1f;
        var carrier = KeyCarrier();
        var done = new List<string>();
        // Assigned inside the scene builder so the assertions after it can reach both waves.
        EnemyWave first = null, second = null;
        Build.Scene(() =>
        {
            var arena = Build.Root("Arena", new Vector3(-8f, 0f));
            var group = Build.Add<EnemyWaveGroup>(arena);
            group.AllWavesDone.AddListener(() => done.Add("all"));
            // Each wave adds its name to done when it finishes, and the group adds "all", so done
            // records the order of endings.
            EnemyWave Wave(string name, params EnemyWave.EnemySpawn[] steps)
            {
                var wave = Build.Add<EnemyWave>(Build.Child(arena, name), w =>
                {
                    w.EnemyDead = GameAssets.EnemyDead;
                    w.EnemyQueue = steps.ToList();
                });
                wave.WaveDone.AddListener(() => done.Add(name));
                return wave;
            }
            // The first wave: one walker, then two more (one carrying the key) once it is dead; the
            // second wave: one walker.
            first = Wave("First",
                Step(0, 0f, (GameAssets.Walker, Point(arena, 1f))),
                Step(1, 0.5f, (GameAssets.Walker, Point(arena, 0f)), (carrier, Point(arena, -1f))));
            // The second wave has a single step needing no deaths, so it spawns as soon as the
            // group starts.
            second = Wave("Second", Step(0, 0f, (GameAssets.Walker, Point(arena, -3f))));

            // Walking into the arena starts the fight.
            var entrance = Build.Root("Entrance", new Vector3(-4f, 1f));
            Build.Add<BoxCollider2D>(entrance, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(1f, 2f);
            });
            var trigger = Build.Add<TriggerDetector>(entrance, t =>
            {
                t.TriggerOnEnter = true;
                t.DisableOnTrigguer = true;
            });
            // Wires the trigger's OnEnter to StartWaves as a persistent listener, so entering the
            // collider is the only thing that starts the fight.
            EngineStandIn.AddPersistentListener(trigger.OnEnter, group, nameof(EnemyWaveGroup.StartWaves));
        })();
        // Nothing spawns before the Savior reaches the entrance.
        Assert.Empty(Alive(first));

        // Holds horizontal input at -1 so the Savior moves left toward the entrance at x -4.
        GameHost.Act("Horizontal -1 15");
        GameHost.Act("wait 2");
        // Both waves' first steps are live together, so the group starts all its waves at once.
        Assert.Single(Alive(first));
        Assert.Single(Alive(second));

        // The Savior slashes whatever comes; the first wave's second step comes after its first death.
        var firstSteps = new List<int>();
        // Gives up after 60 rounds; firstSteps records the first wave's alive count only when it
        // changes. Trace: 1 (first walker), 0 (killed), 2 (second step after its delay), 1, 0.
        for (int i = 0; i < 60 && !done.Contains("all"); i++)
        {
            GameHost.Act("Attack 5");
            GameHost.Act("wait 15");
            int alive = Alive(first).Count;
            if (firstSteps.Count == 0 || firstSteps[^1] != alive) firstSteps.Add(alive);
        }
        Assert.Equal(new List<int> { 1, 0, 2, 1, 0 }, firstSteps);
        Assert.Equal("all", done.Last());
        // The two wave endings are compared sorted because which finishes first is not fixed; only
        // "all" must come last.
        Assert.Equal(new[] { "First", "Second" }, done.Take(2).OrderBy(n => n));
        Assert.True(first.Done && second.Done);

        // The key carrier dropped its key where it died, a unit up, out of its hierarchy.
        var key = Object.FindObjectOfType<ItemInteractable>();
        Assert.Null(key.transform.parent);
        Assert.Equal(1f, key.transform.position.y, 2);
        Assert.InRange(key.transform.position.x, -7f, -4f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J27_a_wave_in_a_scene_outside_the_build_list_wakes_its_placed_enemy_and_ends_with_its_death()
    {
        // Boots into a scene that is not in the build list, which Unity marks with buildIndex -1.
        GameHost.Boot(TestData.NewFolder(), "Assets/Scenes/Test.unity");
        EnemyWave wave = null;
        GameObject guard = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Wave");
            guard = Build.Child(go, "Guard");
            // The guard is both prefab and position of the only step, so the wave must activate it
            // in place.
            guard.SetActive(false);
            wave = Build.Add<EnemyWave>(go, w =>
            {
                w.EnemyDead = GameAssets.EnemyDead;
                w.EnemyQueue = new List<EnemyWave.EnemySpawn> { Step(0, 0f, (guard, guard.transform)) };
            });
        })();
        Assert.Equal(-1, guard.scene.buildIndex);

        wave.StartWave();
        Assert.True(guard.activeSelf);
        // A child count of 1 shows the wave woke the placed guard rather than adding a copy.
        Assert.Equal(1, wave.transform.childCount);
        // Raising EnemyDead for this wave and guard is the death that completes its only step.
        GameAssets.EnemyDead.Raise(wave, guard);
        Assert.True(wave.Done);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J27_a_pool_instantiator_spawns_with_offset_scale_velocity_and_colour_and_takes_them_back()
    {
        PlayerMovementTests.EnterStartScene();
        var spark = EngineStandIn.Prefab("Spark");
        Build.Add<SpriteRenderer>(spark, r => r.sprite = GameAssets.EnemySprite);
        Build.Add<Rigidbody2D>(spark, r => r.gravityScale = 0f);
        var sparks = Build.Asset<DV.Utils.PrefabPoolReference>("Sparks", p => p.prefab = spark);
        PoolInstantiator burst = null, launcher = null;
        Build.Scene(() =>
        {
            // Two sparks a burst: one a unit right, doubled, shot straight up, red; one a unit left as it is.
            burst = Build.Add<PoolInstantiator>(Build.Root("Burst", new Vector3(-6f, 2f)), p =>
            {
                p.pool = sparks;
                p.amount = 2;
                // The later wait of 32 is asserted to have returned both sparks to the pool,
                // deactivated.
                p.claimAfter = 0.5f;
                // The asserted results are a 2,2,1 scale and a velocity of (0,3) for the first
                // detail, from an angle of 90 and a speed of 3, and an unchanged unit scale with
                // no velocity for the second.
                p.instantiationDetails = new[]
                {
                    new PoolInstantiator.InstantiationDetails(new Vector3(1f, 0f), Vector3.zero, new Vector3(2f, 2f, 1f), true, 90f, 3f, true, Color.red, false),
                    new PoolInstantiator.InstantiationDetails(new Vector3(-1f, 0f), Vector3.zero, Vector3.zero, false, 0f, 0f, false, Color.white, false),
                };
            });
            // A walker thrown up and back: it keeps the launch and patrols the way it was thrown.
            launcher = Build.Add<PoolInstantiator>(Build.Root("Launcher", new Vector3(-9f, 0.5f)), p =>
            {
                p.pool = GameAssets.WalkerPool;
                p.instantiationDetails = new[] { new PoolInstantiator.InstantiationDetails(Vector3.zero, Vector3.zero, Vector3.one, true, 135f, 5f, false, Color.white, false) };
            });
        })();

        burst.Instantiate();
        // Sorting by x descending puts the right spark first: -6+1 = -5, then -6-1 = -7.
        var spawned = Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name == "Spark").OrderByDescending(r => r.transform.position.x).ToList();
        Assert.Equal(2, spawned.Count);
        Assert.Equal(new Vector3(-5f, 2f), spawned[0].transform.position);
        Assert.Equal(new Vector3(2f, 2f, 1f), spawned[0].transform.localScale);
        Assert.Equal(Color.red, spawned[0].color);
        Assert.Equal(0f, spawned[0].GetComponent<Rigidbody2D>().velocity.x, 3);
        Assert.Equal(3f, spawned[0].GetComponent<Rigidbody2D>().velocity.y, 3);
        Assert.Equal(new Vector3(-7f, 2f), spawned[1].transform.position);
        Assert.Equal(Vector3.one, spawned[1].transform.localScale);
        Assert.Equal(Color.white, spawned[1].color);
        Assert.Equal(Vector2.zero, spawned[1].GetComponent<Rigidbody2D>().velocity);
        GameHost.Act("wait 32");
        Assert.All(spawned, r => Assert.False(r.gameObject.activeSelf));
        // The same two objects come back active, so the burst reuses pooled instances rather than
        // adding new ones.
        burst.Instantiate();
        Assert.All(spawned, r => Assert.True(r.gameObject.activeSelf));

        launcher.Instantiate();
        var walker = Object.FindObjectOfType<AIPatrolBehaviour>();
        var actor = walker.GetComponent<CharacterActor>();
        // A 135 degree launch at speed 5 heads up and left, and the patrol start direction is
        // asserted to follow it as left.
        Assert.Equal(AIPatrolBehaviour.Direction.left, walker.startDirection);
        GameHost.Act("wait 3");
        Assert.False(actor.IsGrounded);
        Assert.True(actor.Position.x < -9f && actor.Position.y > 0.5f, $"thrown to {actor.Position}");
        // StepUntil comes from the static import of EnemyAITests.
        StepUntil(() => actor.IsGrounded, 120, "the walker lands");
        float landed = actor.Position.x;
        GameHost.Act("wait 20");
        Assert.True(actor.Position.x < landed, "it walks on the way it was thrown");
        TestData.AssertNoErrors();
    }
}
