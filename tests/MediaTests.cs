using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using FMOD.Studio;
using FMODUnity;
using Lightbug.CharacterControllerPro.Demo;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

public class MediaTests
{
    /// <summary>A character of a cutscene: its Dialogue System trigger and the dialogue trigger its conversation's end is wired back to.</summary>
    static DialogueTrigger Speaker(GameObject cutscene, string name)
    {
        // The trigger, DialogueSystemTrigger and DialogueSystemEvents share one object, so that
        // object's conversation-end event reaches this trigger's DialogueEnded.
        var go = Build.Child(cutscene, name);
        var trigger = Build.Add<DialogueTrigger>(go, t =>
        {
            t.trigger = Build.Add<DialogueSystemTrigger>(go);
            t.players = GameAssets.Players;
        });
        // Wired through EngineStandIn as a persistent listener on onConversationEnd, targeting
        // DialogueEnded on the trigger built just above.
        Build.Add<DialogueSystemEvents>(go, e => EngineStandIn.AddPersistentListener(e.conversationEvents.onConversationEnd, trigger, nameof(DialogueTrigger.DialogueEnded)));
        return trigger;
    }

    /// <summary>A dialogue track of the director's timeline bound to the object, holding one dialogue marker.</summary>
    static void DialogueTrack(PlayableDirector director, Object binding, double time, string conversation, bool controlDirector)
    {
        // Each call makes its own track asset named after the conversation, e.g. "Keeper/Hello
        // Track", holding one marker at the given time.
        var track = Build.Asset<DialogueTrack>(conversation + " Track");
        TimelineStandIn.AddMarker(track, Build.Asset<DialogueMarker>(conversation, m =>
        {
            m.time = time;
            m.conversation = conversation;
            // The assertions below show the effect. The Keeper marker (true) leaves the director
            // paused, and the Cat marker (false) leaves it playing.
            m.controlDirector = controlDirector;
        }));
        TimelineStandIn.AddTrack(director, track, binding);
    }

    [Fact]
    public void Each_dialogue_track_starts_its_markers_conversation_on_the_trigger_it_is_bound_to()
    {
        GameHost.Boot(TestData.NewFolder(), GameAssets.StartScene);
        PlayableDirector director = null;
        DialogueTrigger keeper = null, cat = null;
        Build.Scene(() =>
        {
            var cutscene = Build.Root("Cutscene");
            director = Build.Add<PlayableDirector>(cutscene);
            keeper = Speaker(cutscene, "Keeper");
            cat = Speaker(cutscene, "Cat");
        })();
        // A length of 3 s covers both markers, at 0.5 and 1.5.
        TimelineStandIn.SetDuration(director, 3.0);
        // Bound as the track's field holds it: the Keeper's object, the Cat's trigger.
        DialogueTrack(director, keeper.gameObject, 0.5, "Keeper/Hello", true);
        DialogueTrack(director, cat, 1.5, "Cat/Meow", false);
        // One frame passes before Play.
        GameHost.Act("wait 1");

        director.Play();
        GameHost.Act("wait 40");
        Assert.Equal("Keeper/Hello", DialogueManager.lastConversationStarted);
        Assert.Same(keeper, SaveGameManager.Instance.lastDialogueTrigger);
        Assert.Equal(PlayState.Paused, director.state);
        // Compared to one decimal place: the director is held at about the Keeper marker's time.
        Assert.Equal(0.5, director.time, 1);

        // Ending the Keeper conversation fires DialogueEnded. The director then plays on through
        // the Cat marker at 1.5 and keeps playing, so time passes 1.6.
        DialogueManager.StopConversation();
        GameHost.Act("wait 70");
        Assert.Equal("Cat/Meow", DialogueManager.lastConversationStarted);
        Assert.Same(cat, SaveGameManager.Instance.lastDialogueTrigger);
        Assert.Equal(PlayState.Playing, director.state);
        Assert.True(director.time > 1.6, $"time {director.time}");
        DialogueManager.StopConversation();
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_horizontal_camera_magnet_weighs_by_the_distance_along_x_inside_its_band_and_nothing_above_it()
    {
        var player = PlayerMovementTests.EnterStartScene();
        CinemachineTargetGroup group = null;
        CameraMagnet magnet = null;
        Build.Scene(() =>
        {
            // One runtime set asset is shared by the target group's element and the magnet, which
            // is how the magnet reaches the group.
            var groups = Build.Asset<CinemachineTargetGroupRuntimeSet>("TargetGroups");
            var groupGo = Build.Root("TargetGroup");
            group = Build.Add<CinemachineTargetGroup>(groupGo);
            Build.Add<CinemachineTargetGroupRuntimeSetElement>(groupGo, e => e.set = groups);
            magnet = Build.Add<CameraMagnet>(Build.Root("Magnet", new Vector3(-6f, 0f)), m =>
            {
                m.ActorReferenceSet = GameAssets.Players;
                m.TargetGroupSet = groups;
                m.distanceType = CameraModifier.DistanceType.Horizontal;
                // With reach 1 and transition 2, the expected weight is 1 within 1 of x -6,
                // falling linearly to 0 at 3. For example, dx 2 gives 1 - (2 - 1) / 2 = 0.5, the
                // formula asserted at 210.
                m.reach = 1f;
                m.transition = 2f;
                m.secondaryReach = 2f;
                m.reactionSpeed = 0.05f;
                m.transitionWeight = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            });
        })();
        // Single throws unless the group holds exactly one entry for the magnet's transform.
        float Weight() => group.m_Targets.Single(t => t.target == magnet.transform).weight;
        GameHost.Act("wait 30");
        // The player starts far to the right of x -6, so the weight is 0.
        Assert.Equal(0f, Weight());

        GameHost.Act("Horizontal -1 40");
        GameHost.Act("wait 30");
        float dx = player.Position.x + 6f;
        // After 40 frames of walking left, the player must be inside the transition, 1 to 3 from
        // the magnet.
        Assert.InRange(dx, 1f, 3f);
        Assert.Equal(1f - (dx - 1f) / 2f, Weight(), 2);

        GameHost.Act("Horizontal -1 20");
        GameHost.Act("wait 30");
        // Walking further left brings the player within the reach of 1, so the weight is full.
        Assert.Equal(1f, Weight(), 2);

        // On the low edge right above it, 1.5 up: outside its band of 2, though 1.5 away.
        GameHost.Act("Jump 20");
        GameHost.Act("wait 30");
        Assert.Equal(1.5f, player.Position.y, 2);
        Assert.InRange(player.Position.x + 6f, -1f, 1f);
        // Along x the player is within the reach of 1, which alone would give weight 1; the 0
        // comes from the height.
        Assert.Equal(0f, Weight(), 2);
        TestData.AssertNoErrors();
    }

    /// <summary>The newest one-shot of the event: started once, released, with the listener's distance range (and placed where given).</summary>
    static FMODStandIn.InstanceRecord OneShot(string path, Vector2? at)
    {
        // Last gives the newest instance of the event path. The checks require exactly one start,
        // a release, the given position, and the listener's static minimum and maximum distances.
        var sound = FMODStandIn.Last(path);
        Assert.NotNull(sound);
        Assert.Equal(1, sound.StartCount);
        Assert.True(sound.Released, path);
        // The Vector2 cast gives z 0, so the sound must lie in the 2D plane.
        if (at.HasValue) Assert.Equal((Vector3)at.Value, sound.Position);
        Assert.Equal(FollowCameraAudioListener.minDistance, sound.Properties[EVENT_PROPERTY.MINIMUM_DISTANCE]);
        Assert.Equal(FollowCameraAudioListener.maxDistance, sound.Properties[EVENT_PROPERTY.MAXIMUM_DISTANCE]);
        return sound;
    }

    [Fact]
    public void Jump_landing_and_lever_sound_where_they_happen_and_the_lever_starts_the_lift_whose_sound_follows_it_until_it_stops()
    {
        var player = PlayerMovementTests.EnterStartScene();
        // The sounds the player prefab's movement would hold.
        var movement = player.GetComponent<NormalMovement2D>();
        movement.jumpSoundEvent = FMODStandIn.Event("event:/Player/Jump");
        movement.fallGroundSoundEvent = FMODStandIn.Event("event:/Player/Land");
        // The camera set fed to FollowCameraAudioListener, with the main camera added.
        var cameras = Build.Asset<DV.Sets.TransformRuntimeSet>("Cameras");
        cameras.Add(Camera.main.transform);
        NodeBasedPlatform lift = null;
        Build.Scene(() =>
        {
            var listener = Build.Root("Listener", new Vector3(0f, 0f, -5f));
            Build.Add<StudioListener>(listener);
            Build.Add<FollowCameraAudioListener>(listener, f => f.Follow = cameras);

            // A lift waiting at the bottom until the lever is pulled, then going up 2 in a second; its motor clunks on the pull.
            var liftGo = Build.Root("Lift", new Vector3(9f, 2f));
            lift = Build.Add<NodeBasedPlatform>(liftGo, n =>
            {
                n.sequenceType = NodeBasedPlatform.SequenceType.OneWay;
                n.startPaused = true;
                // Node positions are offsets from the lift's start at y 2, so the second node ends
                // at y 4, the value asserted at 327.
                n.actionsList.Add(new NodeBasedPlatform.PlatformNode { position = Vector3.zero });
                n.actionsList.Add(new NodeBasedPlatform.PlatformNode { position = new Vector3(0f, 2f), targetTime = 1f });
            });
            // Plays the moving event while the platform moves; 297 shows there is none before the
            // pull.
            Build.Add<NodePlatformSounds>(liftGo, n => n.movingPlatform = FMODStandIn.Event("event:/Lift/Moving"));
            var motor = Build.Add<CharacterSoundEffect>(liftGo, c =>
            {
                c.position = liftGo.transform;
                c.Effects = new List<CharacterSoundEffect.CharacterSoundEffectParameters>
                {
                    new CharacterSoundEffect.CharacterSoundEffectParameters
                    {
                        // This reference string is the argument the lever's listener passes to
                        // PlayEffect at 293.
                        reference = "clunk",
                        FOMDEvent = new FMODEvent { Event = FMODStandIn.Event("event:/Lift/Clunk") },
                        Volume = 0.5f,
                    },
                };
            });

            var leverGo = Build.Root("Lever", new Vector3(1.5f, 0f));
            Build.Add<BoxCollider2D>(leverGo, b =>
            {
                b.isTrigger = true;
                b.size = new Vector2(3f, 2f);
                // The box centred at x 1.5 and y 1 spans x 0 to 3 and y 0 to 2 on the ground
                // beside the lever.
                b.offset = new Vector2(0f, 1f);
            });
            var lever = Build.Add<SwitchInteractable>(leverGo, l =>
            {
                l.InteractAnimation = new PlayAnimation2D.AnimationRequest { Name = "Interact", ExitOnFinished = true };
                l.delayToFollowTransform = 0.2f;
                l.interactFMOD = FMODStandIn.Event("event:/Lever/Pull");
            });
            // The lever's OnInteract gets two persistent listeners, in order: unpause the lift,
            // then play the "clunk" effect.
            EngineStandIn.AddPersistentListener(lever.OnInteract, lift, nameof(NodeBasedPlatform.SetPause), false);
            EngineStandIn.AddPersistentListener(lever.OnInteract, motor, nameof(CharacterSoundEffect.PlayEffect), "clunk");
        })();
        GameHost.Act("wait 2");
        // The listener has set a non-zero minimum distance by now, the value OneShot compares
        // against.
        Assert.True(FollowCameraAudioListener.minDistance > 0f);
        Assert.Null(FMODStandIn.Last("event:/Lift/Moving"));

        // A running jump: the sound takes the player's place, facing and velocity.
        Rewired.RewiredStandIn.SetAxis("move_h", 1f);
        GameHost.Act("wait 10");
        GameHost.Act("Jump 1");
        var jump = OneShot("event:/Player/Jump", null);
        Assert.Equal(0f, jump.Position.y);
        // The jump sound is at most 0.2 behind the player after the jump frame.
        Assert.InRange(jump.Position.x, player.Position.x - 0.2f, player.Position.x);
        // The sound's velocity is the run's 6 along x with no vertical part.
        Assert.Equal(new Vector3(6f, 0f), new Vector3(jump.Attributes.velocity.x, jump.Attributes.velocity.y));
        Assert.Equal(1f, jump.Attributes.forward.x);
        Rewired.RewiredStandIn.SetAxis("move_h", 0f);
        GameHost.Act("wait 60");
        var land = OneShot("event:/Player/Land", player.Position);
        // The landing sound carries a FallHeight parameter between 1 and 20.
        Assert.InRange(land.Parameters["FallHeight"], 1f, 20f);

        // The pull: the lever's click at once, the lift a second later; its sound follows it up and stops where it stops.
        GameHost.Act("Interact");
        GameHost.Act("wait 15");
        OneShot("event:/Lever/Pull", new Vector2(1.5f, 0f));
        // 15 frames after the pull, the lever's click has played but the lift's moving sound has
        // not started.
        Assert.Null(FMODStandIn.Last("event:/Lift/Moving"));
        GameHost.Act("wait 60");
        Assert.Equal(0.5f, OneShot("event:/Lift/Clunk", new Vector2(9f, 2f)).Volume);
        var moving = FMODStandIn.Last("event:/Lift/Moving");
        Assert.Equal(PLAYBACK_STATE.PLAYING, moving.State);
        // Partway up, the lift is between its start at 2 and its end at 4.
        Assert.InRange(lift.transform.position.y, 2.1f, 3.9f);
        // The moving sound's position follows the lift's height to two decimals.
        Assert.Equal(lift.transform.position.y, moving.Position.y, 2);

        GameHost.Act("wait 60");
        Assert.True(lift.Paused);
        Assert.Equal(4f, lift.transform.position.y, 2);
        Assert.Equal(PLAYBACK_STATE.STOPPED, moving.State);
        // Exactly one moving instance was made, so the sound was started once for the whole trip.
        Assert.Single(FMODStandIn.Instances, i => i.Path == "event:/Lift/Moving");
        TestData.AssertNoErrors();
    }
}
