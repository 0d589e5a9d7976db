using System.Collections.Generic;
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class EventTests
{
    const string TestScene = "Assets/Scenes/Test.unity";

    /// <summary>The player, in the game's Players set, walking right from x = 0; an area trigger at x = 3 whose sender raises `entered` with `scope`.</summary>
    static CharacterActor PlayerAndArea(VoidGameEvent entered, EventScope scope)
    {
        var go = Build.Root("Player");
        Build.Add<BoxCollider2D>(go);
        var player = Build.Add<CharacterActor>(go);
        Build.Add<CharacterActorRuntimeSetElement>(go, m => m.set = GameAssets.Players);

        var area = Build.Root("Area", new Vector3(3f, 0f, 0f));
        Build.Add<BoxCollider2D>(area, c => { c.isTrigger = true; c.size = new Vector2(1f, 4f); });
        var detector = Build.Add<TriggerDetector>(area, d => d.TriggerOnEnter = true);
        Build.Add<TriggerEventSender>(area, s => { s.detector = detector; s.voidGameEvent = entered; s.eventScope = scope; });
        return player;
    }

    static PeriodicEvents.Event Timed(float before, Object target, string method, params object[] args)
    {
        var e = new PeriodicEvents.Event { timeBefore = before, timedEvent = new UnityEvent() };
        EngineStandIn.AddPersistentListener(e.timedEvent, target, method, args);
        return e;
    }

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
            player = PlayerAndArea(entered, EventScope.Everywhere);
            // A gate far away: the event fulfils its condition, which switches its timed events on.
            var gate = Build.Root("Gate", new Vector3(40f, 0f, 0f));
            lamp = Build.Child(gate, "Lamp");
            lamp.SetActive(false);
            var manipulator = Build.Add<PlayerManipulator>(gate, m => m.players = GameAssets.Players);
            timer = Build.Add<PeriodicEvents>(gate, p =>
            {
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
            EngineStandIn.AddPersistentListener(listener.EventResponse, condition, "SetConditionFulfilled", "area");
        })();
        Assert.Same(player, GameAssets.Players.getOne());

        player.Velocity = new Vector3(6f, 0f, 0f);
        for (int i = 0; i < 60 && !timer.enabled; i++) EngineStandIn.Step();
        Assert.True(timer.enabled);
        Assert.InRange(player.transform.position.x, 1.5f, 3f);

        EngineStandIn.Step(18); // 0.3 s: the first timed event took the player out
        Assert.False(player.gameObject.activeSelf);
        Assert.Null(GameAssets.Players.getOne());
        Assert.False(lamp.activeSelf);
        EngineStandIn.Step(12); // 0.5 s: the second one lit the lamp
        Assert.True(lamp.activeSelf);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J36_a_raise_with_scope_Self_reaches_only_the_listener_on_the_object_that_entered()
    {
        GameHost.Boot(TestData.NewFolder(), TestScene);
        var entered = Build.Asset<VoidGameEvent>("AreaEntered");
        CharacterActor player = null;
        GameObject near = null, far = null;
        Build.Scene(() =>
        {
            player = PlayerAndArea(entered, EventScope.Self);
            near = Build.Root("NearMark");
            far = Build.Root("FarMark");
            var onPlayer = Build.Add<VoidGameEventListener>(player.gameObject, l => l.gameEvent = entered);
            EngineStandIn.AddPersistentListener(onPlayer.EventResponse, near, "SetActive", false);
            var elsewhere = Build.Add<VoidGameEventListener>(Build.Root("Elsewhere"), l => l.gameEvent = entered);
            EngineStandIn.AddPersistentListener(elsewhere.EventResponse, far, "SetActive", false);
        })();

        player.Velocity = new Vector3(6f, 0f, 0f);
        EngineStandIn.Step(40);
        Assert.False(near.activeSelf);
        Assert.True(far.activeSelf);
        TestData.AssertNoErrors();
    }
}
