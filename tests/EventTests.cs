/*
 * Checks how game events travel: a trigger area raises a VoidGameEvent, listeners pass it into
 * ConditionedEvent and LockedEvent components, and a PeriodicEvents timer fires its timed
 * UnityEvents after their delays. Each test boots the test scene in a new data folder, builds its
 * objects through Build.Scene, and advances time with EngineStandIn.Step. By the step comments
 * below, 12 steps are 0.2 s, so one step is 1/60 s. Each test ends with TestData.AssertNoErrors.
 */
using System.Collections.Generic;
using System.Linq;
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class EventTests
{
    const string TestScene = "Assets/Scenes/Test.unity";

    /// <summary>
    /// Builds one timed event whose UnityEvent calls the method named by `method` on `target` with
    /// `args`, registered through EngineStandIn.AddPersistentListener.
    /// </summary>
    static PeriodicEvents.Event Timed(float before, Object target, string method, params object[] args)
    {
        var e = new PeriodicEvents.Event { timeBefore = before, timedEvent = new UnityEvent() };
        EngineStandIn.AddPersistentListener(e.timedEvent, target, method, args);
        return e;
    }

    /// <summary>
    /// Follows the whole chain: the player enters the area, the raise reaches the far gate's
    /// listener, the one condition "area" is fulfilled, the enabler switches the timer on, and the
    /// timer's two events fire in turn.
    /// </summary>
    [Fact]
    public void J36_entering_an_area_reaches_a_far_gate_whose_timed_events_take_the_player_out_of_the_set()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        var entered = Build.Asset<VoidGameEvent>("AreaEntered");
        CharacterActor player = null;
        PeriodicEvents timer = null;
        GameObject lamp = null;
        Build.Scene(() =>
        {
            // The player, in the game's Players set, and an area ahead whose sender raises `entered` everywhere.
            var go = Build.Root("Player");
            Build.Add<BoxCollider2D>(go);
            player = Build.Add<CharacterActor>(go);
            Build.Add<CharacterActorRuntimeSetElement>(go, m => m.set = GameAssets.Players);
            var area = Build.Root("Area", new Vector3(3f, 0f, 0f));
            Build.Add<BoxCollider2D>(area, c => { c.isTrigger = true; c.size = new Vector2(1f, 4f); });
            var detector = Build.Add<TriggerDetector>(area, d => d.TriggerOnEnter = true);
            Build.Add<TriggerEventSender>(area, s => { s.detector = detector; s.voidGameEvent = entered; s.eventScope = EventScope.Everywhere; });

            // A gate far away: the event fulfils its condition, which switches its timed events on.
            var gate = Build.Root("Gate", new Vector3(40f, 0f, 0f));
            lamp = Build.Child(gate, "Lamp");
            // The lamp starts inactive, so seeing it active later shows that the second timed
            // event ran.
            lamp.SetActive(false);
            var manipulator = Build.Add<PlayerManipulator>(gate, m => m.players = GameAssets.Players);
            timer = Build.Add<PeriodicEvents>(gate, p =>
            {
                // The timer starts disabled, so its events can only run once the condition chain
                // enables it.
                p.enabled = false;
                p.periodicEvents = new List<PeriodicEvents.EventSequence>
                {
                    new PeriodicEvents.EventSequence { events = new List<PeriodicEvents.Event>
                    {
                        Timed(0.2f, manipulator, "DisableCurrentPlayer"),
                        Timed(0.2f, lamp, "SetActive", true),
                    } },
                };
            });
            var enabler = Build.Add<ComponentEnabler>(gate, e => e.components = new List<Component> { timer });
            var condition = Build.Add<ConditionedEvent>(gate, c => c.conditions = new List<string> { "area" });
            EngineStandIn.AddPersistentListener(condition.OnAllConditionsFulfilled, enabler, "EnableAll");
            var listener = Build.Add<VoidGameEventListener>(gate, l => l.gameEvent = entered);
            // The listener's response calls SetConditionFulfilled("area"). This is the gate's only
            // condition, so the first raise fulfils them all.
            EngineStandIn.AddPersistentListener(listener.EventResponse, condition, "SetConditionFulfilled", "area");
        })();
        Assert.Same(player, GameAssets.Players.getOne());

        // The player moves at 6 units/s toward the area at x 3. The loop stops at the step the
        // timer is enabled, or after 60 steps (one second). The position check then shows this
        // happened as the player reached the area.
        player.Velocity = new Vector3(6f, 0f, 0f);
        for (int i = 0; i < 60 && !timer.enabled; i++) EngineStandIn.Step();
        Assert.True(timer.enabled);
        Assert.InRange(player.transform.position.x, 1.5f, 3f);

        EngineStandIn.Step(18); // 0.3 s: the first timed event took the player out
        Assert.False(player.gameObject.activeSelf);
        // Disabling the player also takes it out of the Players set, so getOne finds nobody.
        Assert.Null(GameAssets.Players.getOne());
        Assert.False(lamp.activeSelf);
        EngineStandIn.Step(12); // 0.5 s: the second one lit the lamp
        Assert.True(lamp.activeSelf);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J36_timed_events_switched_off_and_on_while_waiting_go_on_once_and_not_twice()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        PeriodicEvents timer = null;
        Build.Scene(() => timer = Build.Add<PeriodicEvents>(Build.Root("Timer"), p =>
            p.periodicEvents = new List<PeriodicEvents.EventSequence>
            {
                new PeriodicEvents.EventSequence { events = new List<PeriodicEvents.Event> { new PeriodicEvents.Event { timeBefore = 0.5f, timedEvent = new UnityEvent() } } },
            }))();
        int fired = 0;
        timer.periodicEvents[0].events[0].timedEvent.AddListener(() => fired++);

        EngineStandIn.Step(12); // 0.2 s
        timer.enabled = false;
        EngineStandIn.Step();
        timer.enabled = true;
        // 108 steps are 1.8 s after the switch on. That covers three half-second waits (0.5, 1.0,
        // 1.5 s) and not a fourth. A firing from the wait before the switch, or a second timer
        // running, would change the count.
        EngineStandIn.Step(108); // 2 s: once every half second from the switch on
        Assert.Equal(3, fired);
        TestData.AssertNoErrors();
    }

    /// <summary>A door on the object that unlocks when the object's listener of `entered` gets a raise.</summary>
    static GameObject Door(GameObject go, VoidGameEvent entered)
    {
        var door = Build.Add<LockedEvent>(go, d => d.unityEvent = new UnityEvent());
        var listener = Build.Add<VoidGameEventListener>(go, l => l.gameEvent = entered);
        // The response calls setLock(false), so a door ends unlocked only if its own listener
        // heard the raise. The theory reads the set of unlocked doors.
        EngineStandIn.AddPersistentListener(listener.EventResponse, door, "setLock", false);
        return go;
    }

    [Theory]
    [InlineData(EventScope.Self, "Body")]
    [InlineData(EventScope.ParentToChildren, "Body Lamp")]
    [InlineData(EventScope.Containee, "Player Body")]
    [InlineData(EventScope.Local, "Player Body Lamp")]
    [InlineData(EventScope.Scene, "Player Body Lamp Far")]
    public void J36_a_raise_aimed_at_the_body_that_entered_reaches_the_listeners_its_scope_covers(EventScope scope, string reached)
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        var entered = Build.Asset<VoidGameEvent>("AreaEntered");
        Rigidbody2D body = null;
        Build.Scene(() =>
        {
            // The player's body (a child of the player, with a lamp below it) walks into the area.
            var player = Door(Build.Root("Player"), entered);
            var bodyObject = Door(Build.Child(player, "Body"), entered);
            Door(Build.Child(bodyObject, "Lamp"), entered);
            body = Build.Add<Rigidbody2D>(bodyObject, r => r.bodyType = RigidbodyType2D.Kinematic);
            Build.Add<BoxCollider2D>(bodyObject);
            Door(Build.Root("Far", new Vector3(40f, 0f, 0f)), entered);
            var area = Build.Root("Area", new Vector3(3f, 0f, 0f));
            Build.Add<BoxCollider2D>(area, c => c.isTrigger = true);
            var detector = Build.Add<TriggerDetector>(area, d => d.TriggerOnEnter = true);
            Build.Add<TriggerEventSender>(area, s => { s.detector = detector; s.voidGameEvent = entered; s.eventScope = scope; });
        })();
        // A second scene with its own door is loaded additively, so each case also shows that the
        // raise stays out of it.
        EngineStandIn.RegisterScene("Assets/Scenes/Other.unity", Build.Scene(() => Door(Build.Root("OtherScene"), entered)));
        SceneManager.LoadScene("Assets/Scenes/Other.unity", LoadSceneMode.Additive);
        EngineStandIn.Step();

        // The kinematic body moves at 6 units/s. Over 40 steps (about 0.67 s) it travels about 4
        // units, from x 0 through the area at x 3.
        body.velocity = new Vector2(6f, 0f);
        EngineStandIn.Step(40);
        // Names are sorted on both sides, so the order in which doors unlocked does not matter.
        var unlocked = Object.FindObjectsOfType<LockedEvent>().Where(d => !d.locked).Select(d => d.name).OrderBy(n => n);
        Assert.Equal(reached.Split(' ').OrderBy(n => n), unlocked);
        TestData.AssertNoErrors();
    }
}
