using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Rewired;
using UnityEngine;
using Xunit;
using static BossTests;
using Object = UnityEngine.Object;

/// <summary>The rules the boss fights rest on: bells' reach, stage counting, the glass's exposure, whom the tentacles take.</summary>
public class BossRuleTests
{
    [Fact]
    public void Bells_reach_only_as_far_as_their_effect_reach_and_one_ring_moves_jim_one_stage()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        Jim jim = null;
        EnemyBell near = null, far = null;
        BellHarmDetector inReach = null, outOfReach = null;
        Build.Scene(() =>
        {
            jim = Bosses.JimArena(Object.FindObjectOfType<PlayerSwapper>(), out near, entrance: false);
            far = Bosses.RungBell(new Vector3(-12f, 2.2f), near.startRingEvent, near.stopRingEvent);
            BellHarmDetector Ears(string name, float x) => Build.Add<BellHarmDetector>(Build.Root(name, new Vector3(x, 1f)), h => h.bellHarmOrigin = h.transform);
            inReach = Ears("InReach", -9f);
            outOfReach = Ears("OutOfReach", 8f);
        })();
        int heard = 0, unheard = 0;
        inReach.OnHarm.AddListener(() => heard++);
        outOfReach.OnHarm.AddListener(() => unheard++);

        // The far bell (eleven units from Jim, three from the near ears, twenty from the others).
        Stand(savior, -10.6f, -1f);
        GameHost.Act("Attack 2");
        GameHost.Act("wait 30");
        Assert.True(far.ringing);
        Assert.Equal(0, jim.Stage);
        Assert.Equal(1, heard);
        Assert.False(inReach.enabled);
        Assert.Equal(0, unheard);

        // The near bell: Jim, three units off, is moved one stage for its two seconds of ringing.
        GameHost.Act("wait 120");
        Stand(savior, -2.9f, -1f);
        GameHost.Act("Attack 2");
        GameHost.Act("wait 130");
        Assert.False(near.ringing);
        Assert.Equal(1, jim.Stage);
        Assert.Equal(0, unheard);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void The_great_jims_weak_spell_ends_after_its_time_keeping_the_weak_hits_made_and_weakening_again_takes_a_full_count()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        GreatJimFighter jim = null;
        EnemyBell bell = null;
        Build.Scene(() => jim = Bosses.GreatJimArena(2, 2, GameAssets.Walker, out bell))();
        GreatJimFighter.HarmState State() => Bosses.Get<GreatJimFighter.HarmState>(jim, "currentHarmState");
        // The Savior slashes him while he stands open on the floor, until `until`.
        void SlashUntil(System.Func<bool> until)
        {
            for (int i = 0; i < 120 && !until(); i++)
            {
                if (savior.CharacterStateController.CurrentState is NormalMovement2D && jim.harmDetector.active && jim.transform.position.y < 0.5f)
                {
                    float x = jim.transform.position.x, side = x < -10f ? 1f : Mathf.Sign(savior.Position.x - x);
                    Stand(savior, x + side * 1.4f, -side);
                    GameHost.Act("Attack 2");
                }
                GameHost.Act("wait 8");
            }
            Assert.True(until());
        }
        GameHost.Act("Horizontal -1 12");

        // Weakened (two slashes), his timer counts the two weak slashes needed down; he takes one.
        SlashUntil(() => State() == GreatJimFighter.HarmState.Weak);
        Assert.Equal(0, jim.currentStage.hitsToWeakSoFar);
        Assert.False(jim.enemyTimer.paused);
        Assert.Equal(2f, jim.enemyTimer.TimeLeft, 0.3f);
        SlashUntil(() => jim.currentStage.hitsToDoneSoFar == 1);

        // Left alone, he recovers four and a half seconds after weakening, in the same stage.
        EnemyAITests.StepUntil(() => State() == GreatJimFighter.HarmState.Normal, 300, "he recovers");
        Assert.Equal(0, jim.currentStageIndex);
        Assert.True(jim.enemyTimer.paused);
        Assert.All(jim.jimShell.pieces, p => Assert.True(p.enabled));

        // Weakening again takes two slashes; then the one weak slash still missing ends the stage.
        SlashUntil(() => jim.currentStage.hitsToWeakSoFar == 1);
        Assert.Equal(GreatJimFighter.HarmState.Normal, State());
        SlashUntil(() => State() == GreatJimFighter.HarmState.Weak);
        Assert.Equal(1f, jim.enemyTimer.TimeLeft, 0.3f);
        SlashUntil(() => jim.currentStageIndex == 1);
        Assert.Equal(2, jim.Stages[0].hitsToDoneSoFar);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_ray_on_the_robots_glass_cuts_its_smash_short_and_the_glass_counts_its_exposure_across_separate_hits()
    {
        var savior = SwapTests.EnterAsSavior();
        StillRing();
        GameObject robot = null;
        BigRobotGlass glass = null;
        LighthouseRay ray = null;
        Build.Scene(() => robot = Bosses.BigRobotArena(out glass, out ray, rayX: 1f))();
        ray.enabled = false;
        var smash = robot.GetComponent<BigRobotHostileSmash2D>();
        GameHost.Act("Horizontal -1 12");
        EnemyAITests.StepUntil(() => EnemyAITests.State(robot) is BigRobotHostileSmash2D, 300, "it smashes");

        // The ray comes on over it mid-smash: it is held harmed, its arms back at rest and
        // unelectrified.
        GameHost.Act("wait 40");
        Assert.True(smash.LeftArmElectricityHarm.Harming);
        ray.enabled = true;
        GameHost.Act("wait 2");
        Assert.IsType<BigRobotHostileHarmed2D>(EnemyAITests.State(robot));
        Assert.Equal(0f, smash.LeftArm.transform.localEulerAngles.z, 0.01f);
        Assert.False(smash.LeftArmElectricityHarm.Harming);
        Assert.False(FMODStandIn.Last("event:/Bosses/BigRobot/Smash").IsPlaying);

        // A second and a half of it cracks the glass once; off, the robot goes on.
        GameHost.Act("wait 88");
        Assert.Equal(1, MediaStandIn.TriggerCount(glass.glassAnim, "Crack"));
        ray.enabled = false;
        GameHost.Act("wait 2");
        Assert.Equal(BigRobotGlass.State.Safe, glass.currentState);
        Assert.IsType<BasicEnemyMovement2D>(EnemyAITests.State(robot));

        // Another second and a half of it breaks the glass: three seconds in all.
        ray.enabled = true;
        GameHost.Act("wait 85");
        Assert.Equal(BigRobotGlass.State.RecievingHit, glass.currentState);
        GameHost.Act("wait 10");
        Assert.Equal(BigRobotGlass.State.Broken, glass.currentState);
        Assert.Equal(2, MediaStandIn.TriggerCount(glass.glassAnim, "Crack"));
        TestData.AssertNoErrors();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void The_listening_big_bells_tentacles_take_whoever_walks_under_it_with_their_own_animation(bool asSavior)
    {
        var player = asSavior ? SwapTests.EnterAsSavior() : PlayerMovementTests.EnterStartScene();
        StillRing();
        BigBell bell = null;
        Build.Scene(() => bell = Bosses.BigBellArena(out _, out _))();
        PlayerDead dead = null;
        GameAssets.PlayerDead.AddListener(bell.gameObject, (c, d) => { dead = d; return false; });
        RewiredStandIn.SetAxis("move_h", -1f);
        EnemyAITests.StepUntil(() => player.CharacterStateController.CurrentState is Harmed2D, 120, "the tentacles take him");
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.False(bell.playerDetector.TriggerOnEnter);
        Assert.Equal(asSavior, bell.TentaclesAnimator.IsPlaying);
        Assert.Equal(!asSavior, bell.TentaclesAnimatorAntar.IsPlaying);
        Assert.NotNull(FMODStandIn.Last("event:/Bosses/BigBell/Attack"));
        EnemyAITests.StepUntil(() => dead != null, 240, "he dies");
        Assert.Equal("Tentacles", dead.harmEntityName);
        TestData.AssertNoErrors();
    }
}
