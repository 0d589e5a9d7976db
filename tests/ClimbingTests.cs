/*
 * Drives the player of the start scene through ladders, ledges, ropes and handles built at runtime
 * beside it, and checks its controller state, position and the climbables' callbacks frame by
 * frame. Each test enters the start scene first. It then builds its room inside Build.Scene, whose
 * returned delegate the trailing () runs at once, so the room exists before any frame is stepped.
 * Input comes from axes set with Hold and from actions sent through GameHost.Act, whose "wait n"
 * steps frames. The tests set each held axis back to 0 themselves once a move is done.
 */
using Lightbug.CharacterControllerPro.Core;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// J12-J15: ladders, ledges, ropes and handles, in rooms built next to the player of the start scene
/// (standing at (0,0) on ground whose top is y 0).
/// </summary>
public class ClimbingTests
{
    /// <summary>
    /// Compares states by the type name of the controller's current state, so the assertions can
    /// name states as strings such as "LadderClimbing2D".
    /// </summary>
    static string State(CharacterActor player) => player.CharacterStateController.CurrentState.GetType().Name;

    /// <summary>
    /// Writes one input axis through RewiredStandIn; the tests later write 0 to the same axis to
    /// let go.
    /// </summary>
    static void Hold(string axis, float value) => RewiredStandIn.SetAxis(axis, value);

    /// <summary>Runs frames until the condition holds (at most `frames`); whether it does.</summary>
    static bool Within(int frames, System.Func<bool> condition)
    {
        // Steps one frame per turn and checks before each step, so a condition already true runs
        // no frames; one that turns true after 3 frames stops after 3 waits.
        for (int i = 0; i < frames && !condition(); i++) GameHost.Act("wait 1");
        // Checks once more after the loop, so the result reflects the state after the last frame
        // run; a condition never met after `frames` waits gives false.
        return condition();
    }

    /// <summary>
    /// Uses Euclidean distance, so the tolerance bounds the combined error over x, y and z, not
    /// each axis on its own.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
        => Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// A static ground block whose box is centered on `center`; for example, a center of (3, 1.5)
    /// with a size of (2, 3) spans x 2 to 4 and y 0 to 3.
    /// </summary>
    static void Solid(string name, Vector2 center, Vector2 size)
    {
        var go = Build.Root(name, center);
        // The "Ground" layer is one of the layers in the ladder's floorMask, so these blocks count
        // as floors at a ladder's top.
        go.layer = LayerMask.NameToLayer("Ground");
        Build.Add<BoxCollider2D>(go, b => b.size = size);
    }

    /// <summary>A one-way edge two units wide times its x scale, as the start scene places them.</summary>
    static void Edge(string name, Vector3 position, float xScale)
    {
        var go = Build.Root(name, position);
        // One-way edges sit on "GroundOneWay" and get a OneWayEdge that refers to the players, so
        // the player can climb up through them from below and stand on them.
        go.layer = LayerMask.NameToLayer("GroundOneWay");
        // Only x is scaled, so the default edge's width is multiplied while it stays flat; a scale
        // of 0.75 gives 1.5 units by the width stated above.
        go.transform.localScale = new Vector3(xScale, 1f, 1f);
        Build.Add<EdgeCollider2D>(go);
        Build.Add<OneWayEdge>(go, e => e.Reference = GameAssets.Players);
    }

    // ------------------------------------------------------------------ J12 ladders

    /// <summary>
    /// A ladder's grab area from `bottom` up `height` units. It finds the floor at its top (a one-way
    /// edge, or floors on both sides, between which it puts its top edge prefab).
    /// </summary>
    static Ladder2D Ladder(Vector3 bottom, float height)
    {
        // The prefab for the ladder's top edge gets the same one-way layer and components as Edge,
        // so the edge the ladder places between floors behaves like a one-way floor.
        var topEdge = EngineStandIn.Prefab("LadderTopEdge");
        topEdge.layer = LayerMask.NameToLayer("GroundOneWay");
        Build.Add<EdgeCollider2D>(topEdge);
        Build.Add<OneWayEdge>(topEdge, e => e.Reference = GameAssets.Players);

        var go = Build.Root("Ladder", bottom);
        // The grab area is a trigger 1 unit wide, so the player can overlap it without being
        // blocked by it.
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(1f, height);
            // Offsetting by half the height puts the box's bottom at `bottom`; a height of 4 from
            // y 0 spans y 0 to 4, which reaches past floors whose top is at y 3.5.
            b.offset = new Vector2(0f, height / 2f);
        });
        return Build.Add<Ladder2D>(go, l =>
        {
            // The ladder searches these three layers for the floor at its top, which covers both
            // the Solid blocks and the one-way edges built here.
            l.floorMask = LayerMask.GetMask("Ground", "GroundOneWay", "GroundGhost");
            l.TopEdgePrefab = topEdge;
        });
    }

    /// <summary>A ladder at x 1 from the ground up through a one-way floor at y 3.5.</summary>
    static Ladder2D LadderUpToEdge()
    {
        Ladder2D ladder = null;
        Build.Scene(() =>
        {
            // The edge at y 3.5 lies inside the 4-unit grab area, which ends at y 4, so the ladder
            // finds it as the floor at its top.
            Edge("Ladder Top", new Vector3(1f, 3.5f), 0.75f);
            ladder = Ladder(new Vector3(1f, 0f), 4f);
        })();
        return ladder;
    }

    /// <summary>Walks to the ladder at x 1 and climbs until y passes `height`.</summary>
    static void ClimbTo(CharacterActor player, float height)
    {
        // Steps the player over to the ladder at x 1 before up is held, so the climb starts from
        // the ground.
        GameHost.Act("Horizontal 1 12");
        Hold("move_v", 1f);
        // Capped at 120 frames, so a player that never climbs leaves the helper instead of
        // looping; callers then fail on their own asserts.
        for (int i = 0; i < 120 && player.Position.y < height; i++) GameHost.Act("wait 1");
        // Releasing up here keeps later input in the tests that call ClimbTo from being read as a
        // climb.
        Hold("move_v", 0f);
    }

    [Fact]
    public void J12_up_at_a_ladder_climbs_it_and_climbs_out_onto_the_floor_at_its_top()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var ladder = LadderUpToEdge();
        int grabbed = 0, dropped = 0;
        ladder.onGrabbed = (a, l) => grabbed++;
        ladder.onDropped = (a, l) => dropped++;
        // TopReference matches the y of the one-way edge at 3.5, the floor the ladder found at its
        // top.
        Assert.Equal(3.5f, ladder.TopReference.y, 3);

        GameHost.Act("Horizontal 1 12");
        Hold("move_v", 1f);
        GameHost.Act("wait 8");
        Assert.Equal("LadderClimbing2D", State(player));
        // Grabbing does not move the player up; its feet stay at ground level, y 0.
        Assert.Equal(0f, player.Position.y, 3);
        Assert.Equal(1, grabbed);

        GameHost.Act("wait 40");
        float y = player.Position.y;
        Assert.True(y > 1f, $"y {y}");
        GameHost.Act("wait 20");
        // Takes two samples 20 frames apart to check that the climb keeps rising, by more than 0.8
        // units, and did not stop after the first few frames.
        Assert.True(player.Position.y > y + 0.8f, $"y {y} -> {player.Position.y}");

        GameHost.Act("wait 60");
        Hold("move_v", 0f);
        Assert.Equal("NormalMovement2D", State(player));
        // Climbing out ends on the edge itself, named "Ladder Top", at the ladder's x, and
        // onDropped fires once for that exit.
        Assert.Equal("Ladder Top", player.GroundObject.name);
        Near(new Vector3(1f, 3.5f), player.Position);
        Assert.Equal(1, dropped);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J12_down_at_a_ladder_top_between_two_floors_climbs_down_and_steps_off_at_the_bottom()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Ladder2D ladder = null;
        Build.Scene(() =>
        {
            // The floors span x -3.0 to 0.6 and 1.4 to 5.0, with tops at y 3.5, which leaves a gap
            // 0.8 wide around the ladder at x 1.
            Solid("Floor Left", new Vector2(-1.2f, 3f), new Vector2(3.6f, 1f));
            Solid("Floor Right", new Vector2(3.2f, 3f), new Vector2(3.6f, 1f));
            ladder = Ladder(new Vector3(1f, 0f), 4f);
        })();
        // The ladder bridges the gap between the floors with its top edge, just under their top.
        Assert.NotNull(ladder.TopEdge);
        // The top edge sits 0.003 under the floors' top (3.5 - 3.497), centered at the ladder's x.
        Near(new Vector3(1f, 3.497f), ladder.TopEdge.transform.position, 0.001f);
        Assert.Equal(3.497f, ladder.TopReference.y, 3);

        // Teleporting puts the player on the left floor, so walking right takes it over the
        // ladder's top edge.
        player.Teleport(new Vector3(0f, 3.5f));
        GameHost.Act("Horizontal 1 12");
        Hold("move_v", -1f);
        GameHost.Act("wait 2");
        Assert.Equal("LadderClimbing2D", State(player));
        // The grab puts the player one unit under the top reference (3.497 - 1 = 2.497).
        Assert.Equal(2.497f, player.Position.y, 3);
        GameHost.Act("wait 20");
        // The same y 20 frames later, with down still held, shows the player does not start down
        // at once after the grab.
        Assert.Equal(2.497f, player.Position.y, 3);

        GameHost.Act("wait 30");
        Assert.True(player.Position.y < 1.5f, $"y {player.Position.y}");
        GameHost.Act("wait 40");
        Hold("move_v", 0f);
        Assert.Equal("NormalMovement2D", State(player));
        // The climb ends standing on the scene's ground at the ladder's foot, (1, 0).
        Near(new Vector3(1f, 0f), player.Position);
        Assert.Equal("Ground", player.GroundObject.name);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J12_down_at_a_ladder_top_in_a_solid_floor_climbs_down_through_it()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Ladder2D ladder = null;
        Build.Scene(() =>
        {
            // One floor covers x -2 to 4 and y 2.5 to 3.5, so it holds the ladder's top with no
            // gap in it.
            Solid("Floor", new Vector2(1f, 3f), new Vector2(6f, 1f));
            ladder = Ladder(new Vector3(1f, 0f), 4f);
        })();
        // The floor gets a top edge of the ladder's own, just under its top.
        Assert.NotNull(ladder.TopEdge);
        // Here too the top reference is 3.497, under the solid floor's top at y 3.5.
        Assert.Equal(3.497f, ladder.TopReference.y, 3);

        player.Teleport(new Vector3(0f, 3.5f));
        GameHost.Act("Horizontal 1 12");
        Hold("move_v", -1f);
        GameHost.Act("wait 2");
        Assert.Equal("LadderClimbing2D", State(player));
        // Ninety frames of down take the player all the way through the floor and the ladder to
        // the ground.
        GameHost.Act("wait 90");
        Hold("move_v", 0f);
        Assert.Equal("NormalMovement2D", State(player));
        Near(new Vector3(1f, 0f), player.Position);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J12_jump_down_drops_off_a_ladder_that_holds_again_only_after_a_while_and_jump_sideways_flies_off()
    {
        var player = PlayerMovementTests.EnterStartScene();
        LadderUpToEdge();
        ClimbTo(player, 1.5f);
        float y = player.Position.y;
        // Down held with Jump is the combination that lets go of the ladder.
        Hold("move_v", -1f);
        GameHost.Act("Jump");
        Assert.Equal("NormalMovement2D", State(player));
        // Up is held at once while still in the grab area, so the state checks below show the
        // ladder does not grab again straight away.
        Hold("move_v", 1f);
        GameHost.Act("wait 10");
        Assert.Equal("NormalMovement2D", State(player));
        // The player has fallen more than 0.2 units during those 10 frames.
        Assert.True(player.Position.y < y - 0.2f, $"y {y} -> {player.Position.y}");
        GameHost.Act("wait 30");
        // With up still held, the ladder grabs the player again within 30 more frames.
        Assert.Equal("LadderClimbing2D", State(player));

        GameHost.Act("wait 20");
        Hold("move_v", 0f);
        // A sideways axis with Jump, and no down held, leaves the ladder with a jump to the right,
        // which carries the player past x 2.5 within 10 frames.
        Hold("move_h", 1f);
        GameHost.Act("Jump");
        Hold("move_h", 0f);
        Assert.Equal("NormalMovement2D", State(player));
        GameHost.Act("wait 10");
        Assert.True(player.Position.x > 2.5f, $"x {player.Position.x}");
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ J13 ledges

    /// <summary>Jumps right at a block 2 wide and `height` high (3: within reach) whose left face is at x 2.</summary>
    static CharacterActor JumpAtLedge(bool ceiling = false, float height = 3f)
    {
        var player = PlayerMovementTests.EnterStartScene();
        Build.Scene(() =>
        {
            // The block is centered at half its height, so it rests on the ground at y 0 with its
            // top at `height` and its left face at x 2.
            Solid("Ledge", new Vector2(3f, height / 2f), new Vector2(2f, height));
            // The ceiling spans x 2 to 5 and y 4 to 4.5, only one unit above a ledge of height 3;
            // that room is too low for the player to climb onto the ledge.
            if (ceiling) Solid("Ceiling", new Vector2(3.5f, 4.25f), new Vector2(3f, 0.5f));
        })();
        Hold("move_h", 1f);
        // The run to the right and the jump are started together, so the jump meets the block's
        // left face.
        GameHost.Act("Jump 40");
        Hold("move_h", 0f);
        // Ten more frames let the player settle, in a hang or on the ground, before the caller
        // asserts.
        GameHost.Act("wait 10");
        return player;
    }

    [Fact]
    public void J13_jumping_at_a_ledge_hangs_from_it_and_up_climbs_onto_it()
    {
        var player = JumpAtLedge();
        Assert.Equal("LedgeHang2D", State(player));
        // Hands on the corner (2, 3): the feet 1.7 below it, the body 0.45 off the wall.
        Near(new Vector3(1.55f, 1.3f), player.Position);
        // The hang stays at the same spot for 30 frames, with nothing held.
        GameHost.Act("wait 30");
        Assert.Equal("LedgeHang2D", State(player));
        Near(new Vector3(1.55f, 1.3f), player.Position);

        Hold("move_v", 1f);
        // Up is held for only 10 frames, and the climb continues after it is released.
        GameHost.Act("wait 10");
        Hold("move_v", 0f);
        Assert.Equal("LedgeHang2D", State(player));
        GameHost.Act("wait 70");
        Assert.Equal("NormalMovement2D", State(player));
        // After the climb the feet stand on the ledge at (2.5, 3), half a unit in from its corner.
        Near(new Vector3(2.5f, 3f), player.Position);
        Assert.Equal("Ledge", player.GroundObject.name);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J13_jumping_beside_a_wall_too_high_to_reach_hangs_nowhere_and_lands_beside_it()
    {
        // Eight units of block is higher than the player's reach on the jump.
        var player = JumpAtLedge(height: 8f);
        Assert.Equal("NormalMovement2D", State(player));
        GameHost.Act("wait 60");
        Assert.Equal("NormalMovement2D", State(player));
        Assert.True(player.IsGrounded);
        // The player lands 0.4 left of the wall face at x 2, having never hung.
        Near(new Vector3(1.6f, 0f), player.Position);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J13_down_drops_from_the_ledge_to_the_ground()
    {
        var player = JumpAtLedge();
        Assert.Equal("LedgeHang2D", State(player));
        Hold("move_v", -1f);
        GameHost.Act("wait 2");
        // Down leaves the hang within 2 frames.
        Assert.Equal("NormalMovement2D", State(player));
        GameHost.Act("wait 40");
        Hold("move_v", 0f);
        // The player falls straight down from the hang spot to y 0 at x 1.55.
        Near(new Vector3(1.55f, 0f), player.Position);
        Assert.Equal("Ground", player.GroundObject.name);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J13_with_no_room_on_the_ledge_up_keeps_hanging_and_a_ledge_switched_off_lets_go()
    {
        var player = JumpAtLedge(ceiling: true);
        Assert.Equal("LedgeHang2D", State(player));
        Hold("move_v", 1f);
        GameHost.Act("wait 90");
        Hold("move_v", 0f);
        // Up held for 90 frames still leaves the player hanging at the same spot.
        Assert.Equal("LedgeHang2D", State(player));
        Near(new Vector3(1.55f, 1.3f), player.Position);

        // Turning off the ledge's collider ends the hang; the player falls to the ground at y 0.
        GameObject.Find("Ledge").GetComponent<BoxCollider2D>().enabled = false;
        GameHost.Act("wait 40");
        Assert.Equal("NormalMovement2D", State(player));
        Assert.Equal(0f, player.Position.y, 3);
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ J14 ropes

    /// <summary>
    /// A chain hanging from a hook at `top`: `links` capsule links half a unit long, each hinged to the
    /// one above (the first to the hook), as the rope prefab places them, drawn by a line.
    /// </summary>
    static GameObject Chain(Vector3 top, int links)
    {
        var go = Build.Root("Rope", top);
        // The root's kinematic body is the hook that the first link hangs from.
        var hook = Build.Add<Rigidbody2D>(go, b => b.bodyType = RigidbodyType2D.Kinematic);
        Build.Add<LineRenderer>(go);
        for (int i = 0; i < links; i++)
        {
            // Link i's center sits at y -0.25 - 0.5·i relative to the root; for example, link 0 at
            // -0.25 and link 7 at -3.75, so 8 links end 4 units under the hook.
            var link = Build.Child(go, i == links - 1 ? "Link (last)" : $"Link ({i})", new Vector3(0f, -0.25f - 0.5f * i));
            var body = Build.Add<Rigidbody2D>(link, b => b.mass = 5f);
            Build.Add<CapsuleCollider2D>(link, c =>
            {
                c.isTrigger = true;
                c.size = new Vector2(0.2f, 0.5f);
            });
            Build.Add<HingeJoint2D>(link, h =>
            {
                // The anchor at the link's top end (+0.25 of its 0.5 length) hinges it where the
                // link above ends.
                h.anchor = new Vector2(0f, 0.25f);
                h.connectedBody = hook;
                h.useLimits = true;
            });
            // Moving `hook` on to this link makes the next link hinge to it, so the links form a
            // chain.
            hook = body;
        }
        return go;
    }

    /// <summary>A rope of that chain; the level sets its Length.</summary>
    static Rope2D Rope(Vector3 top, int links, int length)
    {
        var go = Chain(top, links);
        return Build.Add<Rope2D>(go, r =>
        {
            // Length is set apart from the links placed, so a rope may be given more or fewer
            // links than its Length.
            r.Length = length;
            // The root's body is passed in as the rope's attachment.
            r.atachedTo = go.GetComponent<Rigidbody2D>();
            r.RopeRenderer = go.GetComponent<LineRenderer>();
        });
    }

    /// <summary>A rope at x 2.5 from y 5; the player waits until the rope has settled (its first 60 physics steps).</summary>
    static Rope2D RopeRoom(int links, int length, out CharacterActor player)
    {
        player = PlayerMovementTests.EnterStartScene();
        Rope2D rope = null;
        Build.Scene(() => rope = Rope(new Vector3(2.5f, 5f), links, length))();
        // The 80 frames of waiting let the chain settle before the test acts.
        GameHost.Act("wait 80");
        return rope;
    }

    [Fact]
    public void J14_jumping_at_a_rope_grabs_it_swings_it_climbs_it_and_leaves_with_the_jump()
    {
        var rope = RopeRoom(8, 8, out var player);
        int grabbed = 0, dropped = 0;
        rope.onGrabbed = (a, r) => grabbed++;
        rope.onDropped = (a, r) => dropped++;

        Hold("move_h", 1f);
        // Jump is pressed and held through the frames counted by Within, and released only once
        // the player is climbing.
        RewiredStandIn.Press("jump");
        Assert.True(Within(40, () => State(player) == "RopeClimbing2D"));
        RewiredStandIn.Release("jump");
        Hold("move_h", 0f);
        Assert.Equal(1, grabbed);

        // The run-up swings the rope to the right, and the player with it; it swings back.
        float most = 0f;
        for (int i = 0; i < 40; i++)
        {
            GameHost.Act("wait 1");
            most = Mathf.Max(most, player.Position.x);
            // On each frame the link closest to the player's center stays within 0.15 on x of the
            // player's position, so the player moves with the swinging link.
            Assert.True(Mathf.Abs(rope.getClosestLinks(player.Center)[0].transform.position.x - player.Position.x) < 0.15f);
        }
        Assert.True(most > 3f, $"x up to {most}");
        // DeltaAngle maps the hinge's 0–360 euler z to a signed angle, so a swing of more than 10
        // degrees counts either way round 0.
        Assert.True(Mathf.DeltaAngle(0f, rope.TopHinge.transform.eulerAngles.z) > 10f);
        GameHost.Act("wait 30");
        // Thirty frames later x is at least 0.3 back from its furthest point: the swing returned.
        Assert.True(player.Position.x < most - 0.3f, $"x {player.Position.x}");

        float y = player.Position.y;
        Hold("move_v", 1f);
        GameHost.Act("wait 90");
        Hold("move_v", 0f);
        Assert.Equal("RopeClimbing2D", State(player));
        Assert.True(player.Position.y > y + 1f, $"y {y} -> {player.Position.y}");
        // Climbing stops at the rope's top: the player's top stays within 0.1 of TopY.
        Assert.True(player.Top.y <= rope.TopY + 0.1f, $"top {player.Top.y}, rope top {rope.TopY}");

        float x = player.Position.x;
        Hold("move_h", -1f);
        GameHost.Act("Jump");
        Hold("move_h", 0f);
        Assert.Equal("NormalMovement2D", State(player));
        Assert.Equal(1, dropped);
        GameHost.Act("wait 10");
        // The jump to the left carries the player more than 1.5 units left within 10 frames.
        Assert.True(player.Position.x < x - 1.5f, $"x {x} -> {player.Position.x}");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J14_down_and_jump_lets_go_of_the_rope_and_falls_past_it_and_up_grabs_it_again_from_the_ground()
    {
        var rope = RopeRoom(10, 10, out var player);
        // Ten links from y 5 end at 5 - 10 × 0.5 = 0, so the rope reaches the ground.
        Assert.Equal(0f, rope.BottomY, 1);
        // Walks into the rope holding up.
        Hold("move_h", 1f);
        Hold("move_v", 1f);
        Assert.True(Within(60, () => State(player) == "RopeClimbing2D"));
        Hold("move_h", 0f);
        GameHost.Act("wait 90");
        float y = player.Position.y;
        Assert.True(y > 1f, $"y {y}");

        Hold("move_v", -1f);
        GameHost.Act("Jump");
        Hold("move_v", 0f);
        for (int i = 0; i < 40; i++)
        {
            GameHost.Act("wait 1");
            // The state is checked on every one of the 40 frames, so the rope does not grab the
            // player on its way past it.
            Assert.Equal("NormalMovement2D", State(player));
        }
        Assert.True(player.IsGrounded);
        Assert.Equal(0f, player.Position.y, 2);

        // Walking back to the swinging rope holding up grabs it from the ground.
        Hold("move_v", 1f);
        Hold("move_h", -1f);
        Assert.True(Within(90, () => State(player) == "RopeClimbing2D"));
        Hold("move_h", 0f);
        Hold("move_v", 0f);
        TestData.AssertNoErrors();
    }

    [Theory]
    [InlineData(10)]
    [InlineData(6)]
    public void J14_a_rope_is_rebuilt_to_the_length_its_level_gives(int linksPlaced)
    {
        var rope = RopeRoom(linksPlaced, 8, out var player);
        // The rope holds 8 links, as its Length of 8 sets, whether 10 or 6 were placed.
        Assert.Equal(8, rope.GetComponentsInChildren<CapsuleCollider2D>().Length);
        // A bottom of 5 - 8 × 0.5 = 1 matches those 8 links.
        Assert.Equal(1f, rope.BottomY, 1);
        // The line has 10 points for the 8 links.
        Assert.Equal(10, rope.RopeRenderer.positionCount);

        Hold("move_h", 1f);
        GameHost.Act("Jump 20");
        Hold("move_h", 0f);
        GameHost.Act("wait 60");
        Assert.Equal("RopeClimbing2D", State(player));
        // The line's last point follows the bottom hinge.
        Near(rope.BottomHinge.transform.position, rope.RopeRenderer.GetPosition(9));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J14_a_rope_without_a_line_renderer_is_set_up_and_can_be_grabbed()
    {
        var player = PlayerMovementTests.EnterStartScene();
        Rope2D rope = null;
        Build.Scene(() =>
        {
            var go = Chain(new Vector3(2.5f, 5f), 8);
            rope = Build.Add<Rope2D>(go, r =>
            {
                r.Length = 8;
                r.atachedTo = go.GetComponent<Rigidbody2D>();
            });
        })();
        GameHost.Act("wait 80");
        // With no renderer assigned, the setup still runs: the top hinge's limit max is 100.
        Assert.Equal(100f, rope.TopHinge.hinge.limits.max);

        Hold("move_h", 1f);
        GameHost.Act("Jump 20");
        Hold("move_h", 0f);
        GameHost.Act("wait 60");
        Assert.Equal("RopeClimbing2D", State(player));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J14_a_rope_renderer_draws_its_chain_and_keeps_it_under_its_threshold()
    {
        PlayerMovementTests.EnterStartScene();
        RopeRenderer drawn = null;
        Transform threshold = null;
        Build.Scene(() =>
        {
            var chain = Chain(new Vector3(-3f, 5f), 4);
            drawn = Build.Add<RopeRenderer>(chain, r => r.lineRenderer = chain.GetComponent<LineRenderer>());
            threshold = Build.Root("Threshold", new Vector3(0f, 4f)).transform;
        })();
        GameHost.Act("wait 1");
        var line = drawn.lineRenderer;
        // A chain of 4 links gives 6 points.
        Assert.Equal(6, line.positionCount);
        Near(new Vector3(-3f, 5f), line.GetPosition(0));
        // Point 2 is at y 4.5, where link 0 meets link 1, and point 5 is at y 3, the bottom of the
        // fourth link (5 - 4 × 0.5).
        Near(new Vector3(-3f, 4.5f), line.GetPosition(2));
        Near(new Vector3(-3f, 3f), line.GetPosition(5));

        drawn.FixedThreshold = threshold;
        GameHost.Act("wait 1");
        // Once the threshold is set, point 0 reads the chain's bottom at y 3, and points 4 and 5
        // stop at the threshold's y 4 instead of reaching the hook at y 5.
        Near(new Vector3(-3f, 3f), line.GetPosition(0));
        Near(new Vector3(-3f, 4f), line.GetPosition(4));
        Near(new Vector3(-3f, 4f), line.GetPosition(5));
        TestData.AssertNoErrors();
    }

    // ------------------------------------------------------------------ J15 handles

    /// <summary>A handle at (1.5, 3.6) on a rail down to y 2.3.</summary>
    static Handle2D HandleRoom(bool returnToTop, bool disableOnBottom)
    {
        Handle2D handle = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Handle", new Vector3(1.5f, 3.6f));
            // Freezing rotation keeps the handle upright while it slides.
            Build.Add<Rigidbody2D>(go, b => b.freezeRotation = true);
            Build.Add<SliderJoint2D>(go, j =>
            {
                // With auto-configuration off, the connected anchor keeps (1.5, 2.3), so the rail
                // runs 1.3 units down from the handle at y 3.6.
                j.autoConfigureConnectedAnchor = false;
                j.connectedAnchor = new Vector2(1.5f, 2.3f);
            });
            Build.Add<CircleCollider2D>(go, c =>
            {
                c.isTrigger = true;
                c.radius = 0.3f;
            });
            handle = Build.Add<Handle2D>(go, h =>
            {
                h.returnToTop = returnToTop;
                h.disableOnBottom = disableOnBottom;
                // Both curves map 0 to 0 and 1 to 1.
                h.sliderLoosenessScale = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                h.returnSpeedScale = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            });
        })();
        return handle;
    }

    /// <summary>Jumps up from x 1.5 into the handle, and hangs until it has come down the rail.</summary>
    static void RideHandleDown(CharacterActor player, Handle2D handle)
    {
        GameHost.Act("Horizontal 1 10");
        RewiredStandIn.Press("jump");
        Assert.True(Within(30, () => State(player) == "HandleHang2D"));
        RewiredStandIn.Release("jump");
        GameHost.Act("wait 12");
        Assert.Equal("HandleHang2D", State(player));
        Assert.True(handle.transform.position.y < 3.45f, $"handle y {handle.transform.position.y}");
        // While hanging, the player's feet stay 1.8 under the handle, give or take 0.1.
        Assert.True(Mathf.Abs(handle.transform.position.y - 1.8f - player.Position.y) < 0.1f);
        GameHost.Act("wait 40");
        Assert.Equal("HandleHang2D", State(player));
        Near(new Vector3(1.5f, 2.3f), handle.transform.position);
        // At the rail's end the handle rests at y 2.3, so the feet are at 2.3 - 1.8 = 0.5.
        Near(new Vector3(1.5f, 0.5f), player.Position);
    }

    [Fact]
    public void J15_grabbing_a_handle_hangs_from_it_down_its_rail_and_the_handle_returns_when_let_go()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var handle = HandleRoom(returnToTop: true, disableOnBottom: false);
        int grabbed = 0;
        handle.onGrabbed = (a, h) => grabbed++;
        RideHandleDown(player, handle);
        Assert.Equal(1, grabbed);

        GameHost.Act("Jump");
        Assert.Equal("NormalMovement2D", State(player));
        GameHost.Act("wait 60");
        Assert.Equal("Ground", player.GroundObject.name);
        // Within 60 frames of the jump, the handle has gone back up past y 3.4.
        Assert.True(handle.transform.position.y > 3.4f, $"handle y {handle.transform.position.y}");
        GameHost.Act("wait 120");
        // A further 120 frames bring it to the top at 3.6, still at x 1.5, since the rail is
        // vertical.
        Assert.Equal(3.6f, handle.transform.position.y, 2);
        Assert.Equal(1.5f, handle.transform.position.x, 3);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J15_a_handle_let_go_at_the_bottom_goes_back_up_and_locks_at_the_top()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var handle = HandleRoom(returnToTop: true, disableOnBottom: false);
        // A return that still pushes at the top, so the handle gets there.
        handle.returnSpeedScale = AnimationCurve.Linear(0f, 0.5f, 1f, 1f);
        RideHandleDown(player, handle);
        GameHost.Act("Jump");
        GameHost.Act("wait 240");
        // Locked at the top, the slider no longer runs its motor.
        Assert.False(handle.slider2D.useMotor);
        Assert.Equal(3.6f, handle.transform.position.y, 3);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J15_a_handle_that_disables_at_the_bottom_stays_there_and_cannot_be_grabbed_again()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var handle = HandleRoom(returnToTop: false, disableOnBottom: true);
        RideHandleDown(player, handle);
        Hold("move_v", -1f);
        GameHost.Act("Jump");
        Hold("move_v", 0f);
        GameHost.Act("wait 60");
        // With disableOnBottom set and returnToTop off, the handle is deactivated once let go at
        // the bottom.
        Assert.True(handle.deactivated);

        Hold("move_v", 1f);
        GameHost.Act("Jump 20");
        for (int i = 0; i < 40; i++)
        {
            GameHost.Act("wait 1");
            // Jumping up with up held never hangs from the handle on any of the 40 frames.
            Assert.Equal("NormalMovement2D", State(player));
        }
        Hold("move_v", 0f);
        // The handle has stayed at the rail's bottom.
        Near(new Vector3(1.5f, 2.3f), handle.transform.position);
        TestData.AssertNoErrors();
    }
}
