using System.Linq;
using System.Collections.Generic;
using DV.Events;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using UnityEngine;
using Xunit;
using static EnemyAITests;

public class EnemyTests
{
    /// <summary>
    /// The start scene with a converter at x -2 that the player walks into (left) to become the
    /// Savior, the form that fights; returns the Savior, facing left.
    /// </summary>
    internal static CharacterActor EnterAsSavior()
    {
        var boy = PlayerMovementTests.EnterStartScene();
        Build.Scene(() => Converter(new Vector3(-2f, 1f)))();
        GameHost.Act("Horizontal -1 20");
        GameHost.Act("wait 60");
        var savior = GameAssets.Players.getOne();
        Assert.NotSame(boy, savior);
        return savior;
    }

    /// <summary>A converter (in a scene builder) that swaps whoever walks into it for the Savior.</summary>
    internal static GameObject Converter(Vector3 at)
    {
        var go = Build.Root("Converter", at);
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1f, 2f);
        });
        Build.Add<PlayerSwapper>(go, w =>
        {
            w.swapTrigger = PlayerSwapper.SwapTrigger.OnEnter;
            w.alternativePrefab = GameAssets.SaviorPrefab;
            w.TransformedToSavior = GameAssets.TransformedToSavior;
            w.TransformedToAntar = GameAssets.TransformedToAntar;
            w.TimerChangeEvent = GameAssets.TimerChange;
            w.FMODMusicEvent = GameAssets.MusicEvent;
            w.FMODAmbientEvent = GameAssets.AmbientEvent;
        });
        return go;
    }

    /// <summary>The enemies whose EnemyDead the game raised, in order.</summary>
    internal static List<GameObject> DeadEnemies()
    {
        var dead = new List<GameObject>();
        GameAssets.EnemyDead.AddListener(new GameObject("DeathCounter"), (c, go) =>
        {
            dead.Add(go);
            return false;
        });
        return dead;
    }

    /// <summary>A spawner that sends one enemy of the pool out as it wakes, at its own position.</summary>
    internal static PoolInstantiator Spawner(PrefabPoolReference pool, Vector3 at) => Build.Add<PoolInstantiator>(Build.Root("Spawner", at), p =>
    {
        p.pool = pool;
        p.instantiateOnEnable = true;
    });

    [Fact]
    public void J26_the_walker_from_its_pool_takes_the_saviors_hits_dies_and_goes_back_to_its_pool()
    {
        var savior = EnterAsSavior();
        var dead = DeadEnemies();
        PoolInstantiator spawner = null;
        Build.Scene(() => spawner = Spawner(GameAssets.WalkerPool, new Vector3(-8f, 0f)))();
        var walker = Object.FindObjectOfType<EnemyHealth>().gameObject;
        var health = walker.GetComponent<EnemyHealth>();
        var actor = walker.GetComponent<CharacterActor>();

        // It sees the Savior and comes; each slash that reaches it knocks it back and takes health.
        StepUntil(() => Brain(walker) is AIFollowBehaviour, 120, "the walker sees the Savior");
        var healths = new List<float>();
        for (int i = 0; i < 12 && health.health > 0f; i++)
        {
            GameHost.Act("Attack 5");
            for (int f = 0; f < 30; f++)
            {
                EngineStandIn.Step(1);
                if (State(walker) is RecieveHit2D && (healths.Count == 0 || healths[^1] != health.health))
                {
                    healths.Add(health.health);
                    float x = actor.Position.x;
                    GameHost.Act("wait 5");
                    Assert.True(actor.Position.x < x, "knocked back away from the Savior");
                }
            }
        }
        Assert.Equal(new List<float> { 2f, 1f, 0f }, healths);
        StepUntil(() => State(walker) is Dead2D, 30, "the walker dies");
        Assert.Equal(new List<GameObject> { walker }, dead);

        // It fades and goes back to its pool: the spawner's next enemy is the same one.
        StepUntil(() => !walker.activeSelf, 120, "the dead walker leaves");
        Assert.Equal(0f, walker.GetComponentInChildren<SpriteRenderer>(true).color.a, 2);
        spawner.Instantiate();
        Assert.True(walker.activeSelf);
        Assert.Equal(-8f, walker.transform.position.x, 2);
        // Spawned unmirrored, though the hit splashes were mirrored meanwhile.
        Assert.Equal(Vector3.one, walker.transform.localScale);
        TestData.AssertNoErrors();
    }

    /// <summary>The Savior jumps and slashes while the enemy is within reach above, else waits a moment.</summary>
    static void SlashAbove(CharacterActor savior, Transform enemy)
    {
        if (Mathf.Abs(enemy.position.x - savior.Position.x) < 2.5f)
        {
            GameHost.Act("Jump 8");
            GameHost.Act("Attack 3");
            GameHost.Act("wait 20");
        }
        else GameHost.Act("wait 10");
    }

    [Fact]
    public void J26_the_two_faced_fly_chases_the_savior_strikes_from_above_recoils_from_slashes_and_dies()
    {
        var savior = EnterAsSavior();
        var dead = DeadEnemies();
        var fly = Object.Instantiate(GameAssets.TwoFaceFly, new Vector3(-8f, 3f), Quaternion.identity).GetComponent<TwoFaceFly>();
        var attacked = 0;
        fly.harm.OnHarm.AddListener(() => attacked++);

        // It flies to the Savior and strikes him from above.
        StepUntil(() => MediaStandIn.TriggerCount(fly.animator, "Attack") > 0, 300, "the fly attacks");
        Assert.InRange(fly.transform.position.x, savior.Position.x - 1.5f, savior.Position.x + 1.5f);
        StepUntil(() => attacked > 0, 60, "its strike hits the Savior");

        // Slashed, it recoils away from him; at no health it dies, once.
        float health = fly.health;
        for (int i = 0; i < 40 && fly.health == health; i++) SlashAbove(savior, fly.transform);
        Assert.True(fly.health < health);
        Assert.True(fly.transform.position.x < savior.Position.x - 1f, "knocked back away from the Savior");
        for (int i = 0; i < 60 && fly.health > 0f; i++) SlashAbove(savior, fly.transform);
        GameHost.Act("wait 60");
        Assert.Equal(new List<GameObject> { fly.gameObject }, dead);
        Assert.False(fly.harmDetector.active);

        // Its hit splashes were mirrored, the spawns of an instantiator without details are not.
        Build.Scene(() => Spawner(GameAssets.WalkerPool, new Vector3(-12f, 0f)))();
        Assert.Equal(Vector3.one, Object.FindObjectOfType<EnemyHealth>().transform.localScale);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J26_a_kill_bell_ringing_near_the_broken_savior_kills_it_for_good()
    {
        var savior = EnterAsSavior();
        var dead = DeadEnemies();
        var fly = Object.Instantiate(GameAssets.BrokenSaviorFly, new Vector3(-5f, 1.5f), Quaternion.identity).GetComponent<BrokenSaviorFly>();
        EnemyBell bell = null;
        Build.Scene(() => bell = Build.Add<EnemyBell>(Build.Root("KillBell", new Vector3(-8f, 3f)), b =>
        {
            b.KillBell = true;
            b.EffectReach = 8f;
            b.ringTime = 20f;
            b.startRingEvent = Build.Asset<GameObjectGameEvent>("StartRing");
            b.stopRingEvent = Build.Asset<GameObjectGameEvent>("StopRing");
        }))();

        // Near the Savior it grows its harming ball; then the bell rings.
        StepUntil(() => MediaStandIn.TriggerCount(fly.animator, "Attack") > 0, 300, "the broken savior attacks with its head");
        bell.StartRinging();
        GameHost.Act("wait 2");
        Assert.Equal(new List<GameObject> { fly.gameObject }, dead);
        Assert.False(fly.ballCollider.enabled);

        // Slashes no longer reach it: it stays where it died and dies no second time.
        var at = fly.transform.position;
        for (int i = 0; i < 40 && Mathf.Abs(at.x - savior.Position.x) > 1.5f; i++) GameHost.Act($"Horizontal {(at.x > savior.Position.x ? 1 : -1)} 2");
        for (int i = 0; i < 4; i++)
        {
            GameHost.Act("Attack 3");
            GameHost.Act("wait 20");
        }
        Assert.Equal(at, fly.transform.position);
        Assert.Single(dead);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J26_the_green_bug_walks_its_span_stops_to_spit_and_dies_of_three_hits_on_its_shell()
    {
        var savior = EnterAsSavior();
        var dead = DeadEnemies();
        var bug = Object.Instantiate(GameAssets.GreenBug, new Vector3(-7f, 0.5f), Quaternion.identity);
        var shell = bug.GetComponentInChildren<MultiHitObstacle>();
        Assert.Equal(0f, bug.transform.position.y, 3);

        // It walks right to the end of its span (two units), turns, and stops to spit.
        float max = -7f;
        for (int i = 0; i < 240 && Object.FindObjectOfType<Projectile>() == null; i++)
        {
            EngineStandIn.Step(1);
            max = Mathf.Max(max, bug.transform.position.x);
        }
        Assert.NotNull(Object.FindObjectOfType<Projectile>());
        Assert.InRange(max, -5.2f, -4.6f);
        Assert.True(bug.transform.position.x < max - 0.5f, "it turned back");

        // Each slash on its shell counts; the third kills it, once.
        var healths = new List<float>();
        for (int i = 0; i < 40 && shell.health > 0f; i++)
        {
            float x = bug.transform.position.x;
            for (int step = 0; step < 30 && Mathf.Abs(x - savior.Position.x) > 1.5f; step++)
            {
                GameHost.Act($"Horizontal {(x > savior.Position.x ? 1 : -1)} 2");
                x = bug.transform.position.x;
            }
            GameHost.Act($"Horizontal {(x > savior.Position.x ? 0.2 : -0.2)} 1");
            GameHost.Act("Attack 3");
            GameHost.Act("wait 20");
            if (healths.Count == 0 || healths[^1] != shell.health) healths.Add(shell.health);
            if (shell.health == 2f && Object.FindObjectOfType<EnemyHealth>() == null)
            {
                // The first hit, from the right, mirrored its splash; the spawns of an instantiator
                // without details are not.
                Build.Scene(() => Spawner(GameAssets.WalkerPool, new Vector3(5.5f, 1f)))();
                Assert.Equal(Vector3.one, Object.FindObjectOfType<EnemyHealth>().transform.localScale);
            }
        }
        Assert.Equal(new List<float> { 2f, 1f, 0f }, healths.Where(h => h < 3f));
        Assert.Equal(new List<GameObject> { bug }, dead);
        Assert.False(shell.harmDetector.active);
        var at = bug.transform.position;
        GameHost.Act("wait 60");
        Assert.Equal(at.x, bug.transform.position.x, 2);
        TestData.AssertNoErrors();
    }
}
