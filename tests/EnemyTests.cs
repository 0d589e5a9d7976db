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
        Build.Scene(() =>
        {
            var go = Build.Root("Converter", new Vector3(-2f, 1f));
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
        })();
        GameHost.Act("Horizontal -1 20");
        GameHost.Act("wait 60");
        var savior = GameAssets.Players.getOne();
        Assert.NotSame(boy, savior);
        return savior;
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
}
