/*
 * Checks the player's basic movement in the start scene through GameHost commands and
 * RewiredStandIn axes. EnterStartScene is the common entry for these tests and for the other test
 * classes. It boots into a fresh TestData folder, raises a global SceneLoad to the start spawn,
 * waits, and returns the player from GameAssets.Players. ClimbOntoLowEdge lifts the player onto
 * the lower of the start scene's stacked one-way edges; the drop-through and hard-fall tests both
 * start from there.
 */
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using Rewired;
using UnityEngine;
using Xunit;

public class PlayerMovementTests
{
    /// <summary>
    /// Boots on the start scene and loads the game's start spawn point there, as a new game does;
    /// returns the spawned player once the scene loader has given control.
    /// </summary>
    internal static CharacterActor EnterStartScene()
    {
        // Each boot gets a new folder, so every test starts from its own data.
        GameHost.Boot(TestData.NewFolder(), GameAssets.StartScene);
        // The first wait lets the start scene come up before the SceneLoad is raised.
        GameHost.Act("wait 60");
        GameAssets.SceneLoad.Raise(null, EventScope.Global, new SceneLoad { spawnPoint = GameAssets.StartSpawn });
        GameHost.Act("wait 150");
        // getOne returns a player from the Players set; here that is the one spawned at
        // StartSpawn.
        return GameAssets.Players.getOne();
    }

    /// <summary>Walks left under the stacked one-way edges and jumps up through the low one onto it.</summary>
    static void ClimbOntoLowEdge(CharacterActor player)
    {
        // 60 steps left put him under the edges, and the jump lands him on the low one at y 1.5.
        GameHost.Act("Horizontal -1 60");
        GameHost.Act("Jump 20");
        GameHost.Act("wait 30");
        Assert.Equal("OneWayEdge Low", player.GroundObject.name);
        Assert.Equal(1.5f, player.Position.y, 2);
    }

    [Fact]
    public void J10_rewired_actions_move_the_player_except_while_control_is_disabled()
    {
        var player = EnterStartScene();
        var sender = Object.FindObjectOfType<SceneLoader>();

        GameAssets.DisablePlayerControl.Raise(sender);
        GameHost.Act("Horizontal 1 30");
        // With control disabled, 30 steps of right input leave x at 0.
        Assert.Equal(0f, player.Position.x);

        GameAssets.EnablePlayerControl.Raise(sender);
        GameHost.Act("Horizontal 1 30");
        Assert.True(player.Position.x > 1.5f, $"x {player.Position.x}");
    }

    [Fact]
    public void J11_holding_right_walks_right_facing_right_and_a_jump_rises_and_lands()
    {
        var player = EnterStartScene();
        var sprite = player.GetComponentInChildren<SpriteRenderer>();
        GameHost.Act("Horizontal -1 10");
        // flipX true means he faces left.
        Assert.True(sprite.flipX);
        // A jump in place keeps the facing.
        GameHost.Act("wait 20");
        GameHost.Act("Jump 20");
        GameHost.Act("wait 60");
        Assert.True(sprite.flipX);

        float x = player.Position.x;
        GameHost.Act("Horizontal 1 30");
        // 30 steps right must move him more than 1.5 and turn him to face right.
        Assert.True(player.Position.x > x + 1.5f, $"x {x} -> {player.Position.x}");
        Assert.True(player.Forward.x > 0f);
        Assert.False(sprite.flipX);

        GameHost.Act("Jump 20");
        // Checked straight after the jump command, while he is still in the air above 1.5.
        Assert.False(player.IsGrounded);
        Assert.True(player.Position.y > 1.5f, $"y {player.Position.y}");
        GameHost.Act("wait 40");
        Assert.True(player.IsGrounded);
        Assert.Equal(0f, player.Position.y, 2);
        Assert.IsType<NormalMovement2D>(player.CharacterStateController.CurrentState);
    }

    [Fact]
    public void J11_holding_down_crouches_to_the_crouch_height()
    {
        var player = EnterStartScene();
        RewiredStandIn.SetAxis("move_v", -1f);
        GameHost.Act("wait 10");
        // Crouched, the body is 0.8 high, half the standing 1.6.
        Assert.Equal(0.8f, player.BodySize.y, 3);

        RewiredStandIn.SetAxis("move_v", 0f);
        GameHost.Act("wait 10");
        Assert.Equal(1.6f, player.BodySize.y, 3);
    }

    [Fact]
    public void J11_down_and_jump_on_a_one_way_edge_drops_through_it()
    {
        var player = EnterStartScene();
        ClimbOntoLowEdge(player);

        RewiredStandIn.SetAxis("move_v", -1f);
        // Jumping with down held drops him through the edge to the Ground at y 0 instead of
        // jumping up.
        GameHost.Act("Jump");
        GameHost.Act("wait 30");
        RewiredStandIn.SetAxis("move_v", 0f);
        Assert.Equal("Ground", player.GroundObject.name);
        Assert.Equal(0f, player.Position.y, 2);
    }

    [Fact]
    public void J11_landing_from_high_is_a_hard_fall_that_blocks_walking()
    {
        var player = EnterStartScene();
        ClimbOntoLowEdge(player);
        GameHost.Act("Jump 20");
        GameHost.Act("wait 30");
        Assert.Equal("OneWayEdge High", player.GroundObject.name);

        // Walking left off the high edge drops him to the ground from far enough up to set the
        // animator's HardFall flag.
        GameHost.Act("Horizontal -1 20");
        GameHost.Act("wait 30");
        Assert.Equal("Ground", player.GroundObject.name);
        Assert.True(player.GetComponentInChildren<Animator>().GetBool("HardFall"));

        float x = player.Position.x;
        GameHost.Act("Horizontal 1 20");
        // Right input while HardFall is set leaves x exactly unchanged.
        Assert.Equal(x, player.Position.x);
    }
}
