using System;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Rewired;
using UnityEngine;
using Xunit;

public class EnemyAITests
{
    internal static void StepUntil(Func<bool> done, int frames, string what)
    {
        for (int i = 0; i < frames && !done(); i++) EngineStandIn.Step(1);
        Assert.True(done(), what);
    }

    internal static CharacterAIBehaviour Brain(GameObject enemy) => enemy.GetComponent<CharacterBrain>().getCurrentAIBehaviour();

    internal static CharacterState State(GameObject enemy) => enemy.GetComponent<CharacterStateController>().CurrentState;

    /// <summary>The player jumps while holding a direction for a few frames, until he lands.</summary>
    static void JumpToward(CharacterActor player, float direction)
    {
        RewiredStandIn.SetAxis("move_h", direction);
        GameHost.Act("Jump 12");
        RewiredStandIn.SetAxis("move_h", 0f);
        StepUntil(() => player.IsGrounded, 60, "the player lands");
        GameHost.Act("wait 5");
    }

    [Fact]
    public void J25_the_walker_patrols_between_walls_follows_the_player_it_sees_attacks_him_and_returns_when_he_leaves()
    {
        var player = PlayerMovementTests.EnterStartScene();
        // The walker on the ground between the step's face (x 7) and the end wall (x 12): its patrol
        // turns at both.
        var walker = UnityEngine.Object.Instantiate(GameAssets.Walker, new Vector3(9.5f, 0f), Quaternion.identity);
        var actor = walker.GetComponent<CharacterActor>();
        float min = 9.5f, max = 9.5f;
        for (int i = 0; i < 300; i++)
        {
            EngineStandIn.Step(1);
            min = Mathf.Min(min, actor.Position.x);
            max = Mathf.Max(max, actor.Position.x);
        }
        Assert.InRange(max, 11f, 11.6f);
        Assert.InRange(min, 7.4f, 8f);
        Assert.IsType<AIPatrolBehaviour>(Brain(walker));

        // The player comes within sight on the same ground: the walker follows him up to the step.
        GameHost.Act("Horizontal 1 40");
        StepUntil(() => Brain(walker) is AIFollowBehaviour, 60, "the walker sees the player");
        GameHost.Act("wait 60");
        Assert.InRange(actor.Position.x, 7.4f, 7.6f);
        Assert.True(actor.Forward.x < 0f);

        // Up on the step he is on other ground: the walker goes back to its patrol.
        JumpToward(player, 1f);
        Assert.Equal("Step", player.GroundObject.name);
        StepUntil(() => Brain(walker) is AIPatrolBehaviour, 30, "the walker returns to its patrol");

        // Down beside it: followed, reached and struck.
        GameHost.Act("Horizontal 1 40");
        StepUntil(() => State(walker) is BasicAttack2D, 120, "the walker attacks");
        Assert.IsType<AIAttackBehaviour>(Brain(walker));
        StepUntil(() => player.CharacterStateController.CurrentState is Harmed2D, 60, "the machete hits the player");
        TestData.AssertNoErrors();
    }
}
