/*
 * Tests of camera behaviour: which Cinemachine virtual camera is live, and the target group
 * weights set by magnets and group members. They also cover room covers fading, camera movers
 * shifting the live camera's offset, the main camera's 16:9 viewport and the audio listener
 * following the camera. The helpers build area cameras and target groups registered in a runtime
 * set, which is how magnets find the group to weight. Each test advances frames through
 * `GameHost.Act` before asserting, and ends with `TestData.AssertNoErrors`.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DV.Events;
using DV.Sets;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.U2D;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Name of the live virtual camera on the first active brain, or null when none is live.
    /// </summary>
    static string Live() => CinemachineCore.Instance.GetActiveBrain(0).ActiveVirtualCamera?.VirtualCameraGameObject.name;

    /// <summary>An area camera following the given target (null: the players).</summary>
    static VirtualCameraHandler AreaCamera(string name, Vector3 position, CinemachineTargetGroup group = null)
    {
        var go = Build.Root(name, position);
        Build.Add<CinemachineVirtualCamera>(go);
        return Build.Add<VirtualCameraHandler>(go, h =>
        {
            h.TargetGroup = group;
            // The handler is given the Players actor set.
            h.ActorSets.Add(GameAssets.Players);
        });
    }

    /// <summary>A target group registered in a new runtime set.</summary>
    static CinemachineTargetGroupRuntimeSet TargetGroup(out CinemachineTargetGroup group)
    {
        // The group joins this new set through its element component; a magnet is pointed at the
        // set, not at the group.
        var set = Build.Asset<CinemachineTargetGroupRuntimeSet>("TargetGroups");
        var go = Build.Root("TargetGroup");
        group = Build.Add<CinemachineTargetGroup>(go);
        Build.Add<CinemachineTargetGroupRuntimeSetElement>(go, e => e.set = set);
        return set;
    }

    /// <summary>
    /// Single throws unless the member's transform appears in the group exactly once.
    /// </summary>
    static float Weight(CinemachineTargetGroup group, Component member) => group.m_Targets.Single(t => t.target == member.transform).weight;

    [Fact]
    public void J34_walking_through_a_transition_makes_the_rooms_camera_live_and_a_magnets_weight_follows_the_distance()
    {
        var player = PlayerMovementTests.EnterStartScene();
        CinemachineTargetGroup group = null;
        CameraMagnet magnet = null;
        Build.Scene(() =>
        {
            var groups = TargetGroup(out group);
            // The room camera at x 5 frames the group that the magnet weights.
            var room = AreaCamera("CM Room", new Vector3(5f, 1f, -10f), group);
            var transition = Build.Root("Transition", new Vector3(2f, 0f));
            Build.Add<BoxCollider2D>(transition, b => b.isTrigger = true);
            // The prefab's detector reacts to nothing but what CameraTransition switches on.
            var detector = Build.Add<TriggerDetector>(transition, d =>
            {
                d.triggerEnterBackward = d.triggerEnterUpward = false;
                d.triggerExitForward = d.triggerExitDownward = false;
            });
            Build.Add<CameraTransition>(transition, t =>
            {
                t.onEnter = room;
                // Exiting returns to the start scene's own camera, found by its name "CM Start".
                t.onExit = Object.FindObjectsOfType<VirtualCameraHandler>().Single(h => h.name == "CM Start");
                t.detector = detector;
            });
            // Magnet at x 6 with reach 2, transition 2 and a linear curve: the test expects weight
            // 1 within 2 units, falling to 0 at 4. At a distance of 3 that gives 1 - (3 - 2) / 2 =
            // 0.5.
            magnet = Build.Add<CameraMagnet>(Build.Root("Magnet", new Vector3(6f, 0f)), m =>
            {
                m.ActorReferenceSet = GameAssets.Players;
                m.TargetGroupSet = groups;
                m.reach = 2f;
                m.transition = 2f;
                m.reactionSpeed = 0.05f;
                m.transitionWeight = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            });
        })();
        GameHost.Act("wait 1");
        Assert.Equal("CM Start", Live());
        // At the start the player is beyond the magnet's range, so its entry in the group has
        // weight 0.
        Assert.Equal(0f, Weight(group, magnet));

        GameHost.Act("Horizontal 1 60");
        GameHost.Act("wait 30");
        Assert.Equal("CM Room", Live());
        float distance = 6f - player.Position.x;
        // The walk must end inside the transition band, between 2 and 4 units from the magnet.
        Assert.InRange(distance, 2f, 4f);
        Assert.Equal(1f - (distance - 2f) / 2f, Weight(group, magnet), 2);

        GameHost.Act("Horizontal -1 60");
        GameHost.Act("wait 30");
        // Walking back past the transition at x 2 makes the start camera live again, and the
        // magnet's weight falls back to 0.
        Assert.True(player.Position.x < 1f, $"x {player.Position.x}");
        Assert.Equal("CM Start", Live());
        Assert.Equal(0f, Weight(group, magnet), 2);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_rooms_camera_going_live_uncovers_the_room_and_enables_its_components_and_leaving_covers_it_again()
    {
        PlayerMovementTests.EnterStartScene();
        VirtualCameraHandler room = null;
        SpriteRenderer wall = null;
        ParticleSystem dust = null;
        Light2D lamp = null;
        Build.Scene(() =>
        {
            // The cover holds a wall sprite and dust particles. The room lists a lamp that
            // CameraActivationControl switches on and off, and the room's camera handler controls
            // the cover.
            var coverGo = Build.Root("Cover", new Vector3(5f, 1f));
            wall = Build.Child<SpriteRenderer>(coverGo, "Wall");
            dust = Build.Child<ParticleSystem>(coverGo, "Dust");
            var cover = Build.Add<RoomCover>(coverGo, c =>
            {
                c.Sprites = new List<Renderer> { wall };
                c.Particles = new List<ParticleSystem> { dust };
            });
            var roomGo = Build.Root("Room", new Vector3(5f, 1f));
            lamp = Build.Child<Light2D>(roomGo, "Lamp");
            Build.Add<CameraActivationControl>(roomGo, c => c.Components = new List<Component> { lamp });
            var camera = Build.Child(roomGo, "CM Room", new Vector3(0f, 0f, -10f));
            Build.Add<CinemachineVirtualCamera>(camera);
            room = Build.Add<VirtualCameraHandler>(camera, h => h.ControlsCover = cover);
        })();
        GameHost.Act("wait 1");
        // The lamp stays off while the room's camera is not live.
        Assert.False(lamp.enabled);

        // The room is entered directly, with no transition trigger involved.
        room.Enter();
        GameHost.Act("wait 50");
        Assert.Equal("CM Room", Live());
        Assert.True(lamp.enabled);
        // When the room camera goes live, the cover's wall is fully transparent and its dust stops
        // emitting.
        Assert.Equal(0f, wall.color.a);
        Assert.False(dust.isEmitting);

        room.Exit();
        GameHost.Act("wait 50");
        Assert.Equal("CM Start", Live());
        Assert.False(lamp.enabled);
        Assert.Equal(1f, wall.color.a);
        Assert.True(dust.isEmitting);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_room_left_at_once_before_its_shape_has_faded_out_keeps_the_shape_covering()
    {
        PlayerMovementTests.EnterStartScene();
        RoomCover cover = null;
        SpriteShapeRenderer shape = null;
        Build.Scene(() =>
        {
            var coverGo = Build.Root("Cover", new Vector3(5f, 1f));
            shape = Build.Child<SpriteShapeRenderer>(coverGo, "Shape");
            cover = Build.Add<RoomCover>(coverGo, c =>
            {
                c.Sprites = new List<Renderer> { shape };
                c.Particles = new List<ParticleSystem>();
            });
        })();
        GameHost.Act("wait 1");

        // Entering starts the fade-out, and 10 frames in the shape is only partly transparent.
        cover.EnterRoom();
        GameHost.Act("wait 10");
        Assert.InRange(shape.color.a, 0.01f, 0.99f);
        // Leaving at once during the fade must leave the shape fully opaque, not let the fade
        // finish.
        cover.ExitRoomInstant(0f);
        GameHost.Act("wait 60");
        Assert.Equal(1f, shape.color.a);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_target_group_member_keeps_its_objects_in_the_group_weightless_while_disabled_and_drops_inactive_ones()
    {
        // This test boots the start scene directly instead of calling EnterStartScene.
        GameHost.Boot(TestData.NewFolder(), GameAssets.StartScene);
        var enemies = Build.Asset<GameObjectRuntimeSet>("Enemies");
        var changed = Build.Asset<VoidGameEvent>("EnemiesChanged");
        CinemachineTargetGroup group = null;
        CameraTargetGroupMember member = null;
        GameObject bell = null;
        Build.Scene(() =>
        {
            TargetGroup(out group);
            var lamp = Build.Root("Lamp", new Vector3(2f, 1f));
            bell = Build.Root("Bell", new Vector3(6f, 3f));
            // The crab joins the enemies set before the member is built, so it is included in the
            // first update.
            enemies.Add(Build.Root("Crab", new Vector3(4f, 0f)));
            member = Build.Add<CameraTargetGroupMember>(Build.Root("Framing"), m =>
            {
                m.TargetGroup = group;
                m.gameObjectsToInclude = new List<CameraTargetGroupMember.GameObjectMember>
                {
                    new CameraTargetGroupMember.GameObjectMember { member = lamp, weight = 2f, targetSize = 1f },
                    new CameraTargetGroupMember.GameObjectMember { member = bell, weight = 3f, targetSize = 2f },
                };
                m.gameObjectsSetsToInclude = new List<CameraTargetGroupMember.GameObjectSetMember>
                {
                    new CameraTargetGroupMember.GameObjectSetMember { members = enemies, weight = 1f, targetSize = 1f },
                };
                m.updateMembersOn = new List<VoidGameEvent> { changed };
            });
        })();
        float[] Weights() => group.m_Targets.Select(t => t.weight).ToArray();
        GameHost.Act("wait 1");
        // Weights appear in order: the lamp and the bell from the object list, then the crab from
        // the set.
        Assert.Equal(new[] { 2f, 3f, 1f }, Weights());
        // The expected centre is the weight-averaged position: x = (2·2 + 6·3 + 4·1) / 6 = 26/6,
        // and y = (1·2 + 3·3 + 0·1) / 6 = 11/6.
        Assert.Equal(26f / 6f, group.transform.position.x, 3);
        Assert.Equal(11f / 6f, group.transform.position.y, 3);

        member.enabled = false;
        // Disabling the member zeroes every weight at once, with no frame run, but keeps all three
        // entries.
        Assert.Equal(new[] { 0f, 0f, 0f }, Weights());
        member.enabled = true;
        Assert.Equal(new[] { 2f, 3f, 1f }, Weights());

        bell.SetActive(false);
        // Raising the update event rebuilds the list, leaving out the bell now that it is
        // inactive.
        changed.Raise(null);
        Assert.Equal(new[] { "Lamp", "Crab" }, group.m_Targets.Select(t => t.target.name));
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// A room camera with an offset, entered, and a camera mover a unit left of the player's start that
    /// shifts it 3 up at full weight.
    /// </summary>
    static (CinemachineCameraOffset, CameraMover) MoverRoom()
    {
        VirtualCameraHandler room = null;
        CinemachineCameraOffset offset = null;
        CameraMover mover = null;
        Build.Scene(() =>
        {
            // The room camera at x 0 carries an offset extension that the mover drives. The mover
            // has reach 1 and transition 1, so the expected weight falls from 1 to 0 between 1 and
            // 2 units away.
            room = AreaCamera("CM Room", new Vector3(0f, 1f, -10f));
            offset = Build.Add<CinemachineCameraOffset>(room.gameObject);
            mover = Build.Add<CameraMover>(Build.Root("Mover", new Vector3(-1f, 0f)), m =>
            {
                m.ActorReferenceSet = GameAssets.Players;
                m.reach = 1f;
                m.transition = 1f;
                m.reactionSpeed = 0.05f;
                m.transitionWeight = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                m.extensionOffset = new Vector3(0f, 3f, 0f);
            });
        })();
        // Entering makes the room camera live, which the offset only affects on the live camera.
        room.Enter();
        return (offset, mover);
    }

    [Fact]
    public void A_camera_mover_shifts_the_live_cameras_offset_by_its_weight()
    {
        var player = PlayerMovementTests.EnterStartScene();
        var (offset, _) = MoverRoom();
        GameHost.Act("wait 30");
        Assert.Equal(3f, offset.m_Offset.y, 2);
        // The brain's camera sits 3 above the player, so the offset reaches the rendered view.
        Assert.Equal(3f, CinemachineCore.Instance.GetActiveBrain(0).transform.position.y - player.Position.y, 2);

        GameHost.Act("Horizontal 1 60");
        GameHost.Act("wait 30");
        // Sixty frames of walking right take the player out of the mover's range, and the offset
        // returns to 0.
        Assert.Equal(0f, offset.m_Offset.y, 2);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_camera_mover_switched_off_at_once_gives_the_camera_back_its_offset()
    {
        PlayerMovementTests.EnterStartScene();
        var (offset, mover) = MoverRoom();
        GameHost.Act("wait 30");
        Assert.Equal(3f, offset.m_Offset.y, 2);

        // A zero-length transition removes the mover's offset entirely within the next 30 frames.
        mover.DisableWithTransition(0f);
        GameHost.Act("wait 30");
        Assert.Equal(0f, offset.m_Offset.y, 2);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void The_main_camera_keeps_16_9_in_any_window_and_the_audio_listener_follows_it()
    {
        GameHost.Boot(TestData.NewFolder(), GameAssets.StartScene);
        var camera = Camera.main;
        var cameras = Build.Asset<TransformRuntimeSet>("Cameras");
        // The main camera is registered in the set that the listener follows.
        cameras.Add(camera.transform);
        Build.Scene(() =>
        {
            var listener = Build.Root("Listener", new Vector3(0f, 0f, -5f));
            Build.Add<StudioListener>(listener);
            Build.Add<FollowCameraAudioListener>(listener, f => f.Follow = cameras);
        })();
        GameHost.Act("wait 1");
        Assert.Equal(new Rect(0f, 0f, 1f, 1f), camera.rect);

        Screen.SetResolution(1024, 768, false);
        GameHost.Act("wait 1");
        // At 1024×768 a 16:9 image is 576 pixels tall, which is 0.75 of the window, leaving bars
        // of 0.125 at the top and bottom.
        Assert.Equal(new Rect(0f, 0.125f, 1f, 0.75f), camera.rect);
        Screen.SetResolution(2560, 1080, false);
        GameHost.Act("wait 1");
        // At 2560×1080 a 16:9 image is 1920 pixels wide, which is 0.75 of the window, starting
        // 0.125 from the left.
        Assert.Equal(0.75f, camera.rect.width, 3);
        Assert.Equal(0.125f, camera.rect.x, 3);

        var listener = FollowCameraAudioListener.MainListener.transform;
        // The listener takes the camera's x and y but keeps its own z of -5.
        Assert.Equal(new Vector3(camera.transform.position.x, camera.transform.position.y, -5f), listener.position);
        // The expected minimum distance is 10 · tan 30° · 16/9, about 10.26, and the maximum is 15
        // beyond it, about 25.26.
        Assert.Equal(10f * Mathf.Tan(30f * Mathf.Deg2Rad) * 16f / 9f, FollowCameraAudioListener.minDistance, 3);
        Assert.Equal(FollowCameraAudioListener.minDistance + 15f, FollowCameraAudioListener.maxDistance);
        TestData.AssertNoErrors();
    }
}
