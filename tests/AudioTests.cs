/*
 * Tests the music and ambience audio path end to end: game-event assets are built, scene objects
 * wire triggers, routers and a MusicTrack to them, EngineStandIn.Step advances frames, and the
 * results are read back from FMODStandIn, the AudioSources and the mixer. Each test boots a fresh
 * data folder into the test scene, then builds its assets before Build.Scene, because the scene's
 * components take those assets as references. The helpers make FMOD events with one float
 * parameter, new-clip orders, and a mixer group whose exposed "volume" parameter the assertions
 * read in decibels.
 */
using System.Linq;
using DV.Events;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class AudioTests
{
    const string TestScene = "Assets/Scenes/Test.unity";

    /// <summary>
    /// An FMODEvent with exactly one float parameter, so enter and exit payloads for the same event
    /// path differ only in that value.
    /// </summary>
    static FMODEvent Event(string path, string parameter, float value) => new FMODEvent
    {
        Event = FMODStandIn.Event(path),
        Params = new[] { new FMODEvent.ParamReferece { Name = parameter, ValueFloat = value } },
    };

    /// <summary>
    /// The clip is created under the given name, which is how Playing later finds the AudioSource
    /// that plays this section.
    /// </summary>
    static TrackOrder NewClip(string name) => new TrackOrder
    {
        action = TrackOrder.Action.NewClip,
        newClip = new ClipOrder { section = Build.Asset<ClipSection>(name, c => c.clip = MediaStandIn.CreateAudioClip(name, 30f)) },
    };

    /// <summary>
    /// The exposed "volume" parameter starts at 0 dB; tests that check fades take the mixer through
    /// the out parameter and read that value.
    /// </summary>
    static AudioMixerGroup MusicGroup(out AudioMixer mixer)
    {
        mixer = MediaStandIn.CreateAudioMixer("Music");
        MediaStandIn.ExposeMixerParameter(mixer, "volume", 0f);
        return MediaStandIn.CreateMixerGroup(mixer, "Music");
    }

    /// <summary>
    /// Single throws when no source, or more than one source, holds a clip of that name, so each
    /// lookup also asserts there is exactly one.
    /// </summary>
    static AudioSource Playing(MusicTrack track, string clip)
        => track.GetComponents<AudioSource>().Single(s => s.clip != null && s.clip.name == clip);

    [Fact]
    public void J35_walking_through_a_cave_area_plays_follows_and_stops_the_steps_and_crossfades_its_music()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        var ambientOrder = Build.Asset<FMODGameEvent>("AmbientOrder");
        var musicOrder = Build.Asset<FMODGameEvent>("MusicOrder");
        var trackOrder = Build.Asset<TrackOrderGameEvent>("MusicTrackOrder");
        var group = MusicGroup(out _);
        Rigidbody2D body = null;
        MusicTrack track = null;
        Build.Scene(() =>
        {
            var player = Build.Root("Player");
            // A kinematic body is moved only by the velocity the test sets, which makes the
            // positions reached per step predictable.
            body = Build.Add<Rigidbody2D>(player, r => r.bodyType = RigidbodyType2D.Kinematic);
            Build.Add<BoxCollider2D>(player);
            Build.Add<FMODMovementPlayer>(player, m =>
            {
                m.trackBody = body;
                m.speedThreshold = 0.01f;
                m.Idle = FMODStandIn.Event("event:/Player/Idle");
                m.Start = FMODStandIn.Event("event:/Player/Start");
                m.Moving = FMODStandIn.Event("event:/Player/Moving");
                m.Stop = FMODStandIn.Event("event:/Player/Stop");
            });

            // The trigger box is 6 wide and centred at x = 6, so it spans x 3 to 9; the walk loops
            // below stop at 5 (inside) and 11 (past the far edge).
            var cave = Build.Root("CaveArea", new Vector3(6f, 0f, 0f));
            Build.Add<BoxCollider2D>(cave, c => { c.isTrigger = true; c.size = new Vector2(6f, 4f); });
            var detector = Build.Add<TriggerDetector>(cave, d => { d.TriggerOnEnter = true; d.TriggerOnExit = true; });
            var area = Build.Add<MusicAmbientAreaFMOD>(cave, a =>
            {
                a.AmbientOrderEvent = ambientOrder;
                a.MusicOrderEvent = musicOrder;
                a.AmbientEventEnter = Event("event:/Ambient/Cave", "Depth", 1f);
                a.AmbientEventExit = Event("event:/Ambient/Cave", "Depth", 0f);
                a.MusicEventEnter = Event("event:/Music/Cave", "Outside", 0f);
                a.MusicEventExit = Event("event:/Music/Cave", "Outside", 1f);
            });
            var toCave = Build.Add<TrackOrderGameEventTrigger>(cave, t => { t.gameEvent = trackOrder; t.payload = NewClip("cave"); });
            var toOutside = Build.Add<TrackOrderGameEventTrigger>(cave, t => { t.gameEvent = trackOrder; t.payload = NewClip("outside"); });
            // Enter and exit each drive two listeners: the area's FMOD orders and a track order
            // that switches the music clip.
            EngineStandIn.AddPersistentListener(detector.OnEnter, area, "OnEnter");
            EngineStandIn.AddPersistentListener(detector.OnEnter, toCave, "Trigger");
            EngineStandIn.AddPersistentListener(detector.OnExit, area, "OnExit");
            EngineStandIn.AddPersistentListener(detector.OnExit, toOutside, "Trigger");

            var audio = Build.Root("Audio");
            Build.Add<FMODEventsRouter>(Build.Child(audio, "Ambient"), r => r.FMODEvent = ambientOrder);
            Build.Add<FMODEventsRouter>(Build.Child(audio, "Music"), r => r.FMODEvent = musicOrder);
            track = Build.Add<MusicTrack>(Build.Child(audio, "MusicTrack"), t => { t.mixerGroup = group; t.actionEvent = trackOrder; });
        })();
        // A few frames let the scene start, so the idle loop is already playing before the player
        // moves.
        EngineStandIn.Step(3);
        var idle = FMODStandIn.Last("event:/Player/Idle");
        Assert.Equal(PLAYBACK_STATE.PLAYING, idle.State);

        // Walking right at 6 units/s: the start step, then the moving loop with the distance per physics step.
        body.velocity = new Vector2(6f, 0f);
        EngineStandIn.Step(10);
        Assert.Equal(PLAYBACK_STATE.STOPPED, idle.State);
        Assert.True(FMODStandIn.Last("event:/Player/Start").Released);
        var moving = FMODStandIn.Last("event:/Player/Moving");
        Assert.Equal(PLAYBACK_STATE.PLAYING, moving.State);
        // 0.12 is 6 units/s over one physics step, which makes that step 0.02 s here.
        Assert.Equal(0.12f, moving.Parameters["Velocity"], 3);

        // Inside the cave: its ambience and music start, the cave clip fades in.
        while (body.position.x < 5f) EngineStandIn.Step();
        var ambience = FMODStandIn.Last("event:/Ambient/Cave");
        Assert.Equal(PLAYBACK_STATE.PLAYING, ambience.State);
        Assert.Equal(1f, ambience.Parameters["Depth"]);
        Assert.Equal(PLAYBACK_STATE.PLAYING, FMODStandIn.Last("event:/Music/Cave").State);
        Assert.True(Playing(track, "cave").isPlaying);
        Assert.InRange(Playing(track, "cave").volume, 0.2f, 0.8f);

        // Out the other side: the same ambience instance takes the outside parameter; the music crossfades.
        while (body.position.x < 11f) EngineStandIn.Step();
        // The exit reuses the instance the enter started: it is the same object, started once,
        // with only Depth changed from 1 to 0.
        Assert.Same(ambience, FMODStandIn.Last("event:/Ambient/Cave"));
        Assert.Equal(1, ambience.StartCount);
        Assert.Equal(0f, ambience.Parameters["Depth"]);
        Assert.Equal(1f, FMODStandIn.Last("event:/Music/Cave").Parameters["Outside"]);
        // The moving loop's 3D position follows the body to within 0.05 units.
        Assert.Equal(body.position.x, moving.Position.x, 0.05f);
        Assert.True(Playing(track, "outside").isPlaying);
        // Right after the exit both clips are playing, which shows the new clip crossfades in
        // rather than cutting the old one off.
        Assert.True(Playing(track, "cave").isPlaying);
        // Sixty more frames finish the crossfade: the cave clip has stopped and the outside clip
        // is at full volume 1.
        EngineStandIn.Step(60);
        Assert.False(Playing(track, "cave").isPlaying);
        Assert.Equal(1f, Playing(track, "outside").volume);

        // Standing still: the moving loop stops with the stop step, and the idle loop starts where the player is.
        body.velocity = Vector2.zero;
        EngineStandIn.Step(3);
        Assert.Equal(PLAYBACK_STATE.STOPPED, moving.State);
        Assert.True(FMODStandIn.Last("event:/Player/Stop").Released);
        Assert.Equal(PLAYBACK_STATE.PLAYING, FMODStandIn.Last("event:/Player/Idle").State);
        // The new idle instance starts where the player stopped, not at its starting point.
        Assert.Equal(body.position.x, FMODStandIn.Last("event:/Player/Idle").Position.x, 0.05f);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J35_a_mute_order_silences_the_music_track_while_a_fade_order_runs()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        var trackOrder = Build.Asset<TrackOrderGameEvent>("MusicTrackOrder");
        var group = MusicGroup(out var mixer);
        TrackOrderGameEventTrigger fade = null, mute = null;
        Build.Scene(() =>
        {
            Build.Add<MusicTrack>(Build.Root("MusicTrack"), t => { t.mixerGroup = group; t.actionEvent = trackOrder; });
            var orders = Build.Root("Orders");
            fade = Build.Add<TrackOrderGameEventTrigger>(orders, t => { t.gameEvent = trackOrder; t.payload = new TrackOrder { action = TrackOrder.Action.Fade, volume = 0.5f, fadeTime = 2f }; });
            mute = Build.Add<TrackOrderGameEventTrigger>(orders, t => { t.gameEvent = trackOrder; t.payload = new TrackOrder { action = TrackOrder.Action.Mute }; });
        })();

        // The fade heads to linear 0.5 over 2 s; after 30 frames the value should sit between 0 dB
        // and the target of about -6 dB.
        fade.Trigger();
        EngineStandIn.Step(30);
        mixer.GetFloat("volume", out float halfway);
        Assert.InRange(halfway, -6f, -1f);
        // Mute overrides the running fade: 30 frames later the parameter is at the -80 dB floor
        // instead of continuing towards -6 dB.
        mute.Trigger();
        EngineStandIn.Step(30);
        mixer.GetFloat("volume", out float muted);
        Assert.Equal(-80f, muted);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J35_a_new_section_starts_at_its_start_sample_and_stays_silent_after_stop()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        var trackOrder = Build.Asset<TrackOrderGameEvent>("MusicTrackOrder");
        var group = MusicGroup(out _);
        MusicTrack track = null;
        TrackOrderGameEventTrigger play = null;
        Build.Scene(() =>
        {
            track = Build.Add<MusicTrack>(Build.Root("MusicTrack"), t => { t.mixerGroup = group; t.actionEvent = trackOrder; });
            play = Build.Add<TrackOrderGameEventTrigger>(Build.Root("Orders"), t => { t.gameEvent = trackOrder; t.payload = NewClip("theme"); });
        })();
        // The start sample is set after Build.Scene, on the section the trigger's payload already
        // holds; 44100 * 10 is ten seconds at 44.1 kHz.
        play.payload.newClip.section.customStart = true;
        play.payload.newClip.section.customStartSample = 44100 * 10;

        play.Trigger();
        EngineStandIn.Step(2);
        // The upper bound allows up to one extra second of playback during the two frames.
        Assert.InRange(Playing(track, "theme").timeSamples, 44100 * 10, 44100 * 11);
        // Stopping the track must leave the section silent, not let it resume on a later frame.
        track.Stop();
        EngineStandIn.Step(2);
        Assert.False(Playing(track, "theme").isPlaying);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J35_half_volume_is_about_minus_six_decibels_and_an_unmute_order_stops_a_mute_fade()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        var trackOrder = Build.Asset<TrackOrderGameEvent>("MusicTrackOrder");
        var group = MusicGroup(out var mixer);
        MusicTrack track = null;
        TrackOrderGameEventTrigger half = null, unmute = null;
        Build.Scene(() =>
        {
            track = Build.Add<MusicTrack>(Build.Root("MusicTrack"), t => { t.mixerGroup = group; t.actionEvent = trackOrder; });
            var orders = Build.Root("Orders");
            half = Build.Add<TrackOrderGameEventTrigger>(orders, t => { t.gameEvent = trackOrder; t.payload = new TrackOrder { action = TrackOrder.Action.SetVolume, volume = 0.5f }; });
            unmute = Build.Add<TrackOrderGameEventTrigger>(orders, t => { t.gameEvent = trackOrder; t.payload = new TrackOrder { action = TrackOrder.Action.UnMute }; });
        })();

        half.Trigger();
        // SetVolume applies at once, with no step needed: 20 · log10(0.5) ≈ -6.02 dB.
        mixer.GetFloat("volume", out float set);
        Assert.Equal(-6.02f, set, 2);
        // Mute(2f) starts a fade towards silence; the unmute order 30 frames into it must cancel
        // it.
        track.Mute(2f);
        EngineStandIn.Step(30);
        unmute.Trigger();
        EngineStandIn.Step(30);
        mixer.GetFloat("volume", out float unmuted);
        // After the unmute the level is back at the set -6.02 dB, so the mute fade has not kept
        // pulling it down.
        Assert.Equal(-6.02f, unmuted, 2);
        TestData.AssertNoErrors();
    }
}
