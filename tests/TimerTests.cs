/*
 * Drives the Savior's time ring and an enemy ring through frames and checks drain, the time a hit
 * takes, time brought back by bubbles, and running out. Helpers build a time pickup, set the ring
 * through a timer change trigger, record PlayerDead payloads, and hold a move axis until a
 * condition holds. Every test assumes 60 frames per second: "wait n" and Step advance frames, so
 * 59 frames count as about one second. Time values are compared to one decimal place.
 */
using System.Linq;
using DV.Events;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Rewired;
using UnityEngine;
using Xunit;

public class TimerTests
{
    /// <summary>A time pickup at `at`: touching it sends its bubbles to the player's ring.</summary>
    static CollectableTime Pickup(Vector3 at)
    {
        var go = Build.Root("TimePickup", at);
        // The trigger box is 0.6 units square and raised 0.5 above the root's position.
        Build.Add<BoxCollider2D>(go, b =>
        {
            b.isTrigger = true;
            b.size = new Vector2(0.6f, 0.6f);
            b.offset = new Vector2(0f, 0.5f);
        });
        return Build.Add<CollectableTime>(go, c =>
        {
            c.timeBubbles = GameAssets.PickupTimeBubbles;
            c.takeSound = FMODStandIn.Event("event:/Savior/TakeTime");
        });
    }

    /// <summary>Sets the ring to `time` seconds, as a level's timer change trigger does.</summary>
    static void SetRing(float time)
    {
        TimerChangeGameEventTrigger trigger = null;
        // The builder lambda assigns trigger and the result of Build.Scene is invoked at once, so
        // trigger is set before Trigger() raises the Set payload.
        Build.Scene(() => trigger = Build.Add<TimerChangeGameEventTrigger>(Build.Root("RingSetter"), t =>
        {
            t.gameEvent = GameAssets.TimerChange;
            t.payload = new TimerChange { action = TimerChange.Action.Set, time = time };
        }))();
        trigger.Trigger();
    }

    /// <summary>
    /// Returns a reader of the last PlayerDead payload raised after this call, or null until one
    /// arrives. The listener is registered with the scene's SceneLoader and always returns false.
    /// </summary>
    static System.Func<PlayerDead> Deaths()
    {
        PlayerDead dead = null;
        GameAssets.PlayerDead.AddListener(Object.FindObjectOfType<SceneLoader>(), (c, d) => { dead = d; return false; });
        return () => dead;
    }

    /// <summary>
    /// Holds the horizontal axis for at most 120 frames, testing until before each frame, so a
    /// condition that is already true steps nothing. The axis is then zeroed so later waits do not
    /// keep moving the player.
    /// </summary>
    static void Walk(float axis, System.Func<bool> until)
    {
        RewiredStandIn.SetAxis("move_h", axis);
        for (int i = 0; i < 120 && !until(); i++) EngineStandIn.Step(1);
        RewiredStandIn.SetAxis("move_h", 0f);
    }

    [Fact]
    public void J22_the_Savior_ring_drains_a_hit_takes_time_a_pickups_bubbles_bring_it_back_and_when_it_is_empty_the_Savior_dies()
    {
        var savior = SwapTests.EnterAsSavior();
        var timer = savior.GetComponentInChildren<PlayerTimer>();
        var dead = Deaths();
        CollectableTime pickup = null;
        Build.Scene(() =>
        {
            CombatTests.Hazard("Bug", savior.Position + new Vector3(2.5f, 0f), Harm2D.HarmType.Hit, 2f);
            pickup = Pickup(savior.Position + new Vector3(-3f, 0f));
        })();
        // 59 frames are about 0.98 s, which rounds to a full second at one decimal.
        float start = timer.TimeLeft;
        GameHost.Act("wait 59");
        Assert.Equal(start - 1f, timer.TimeLeft, 1);

        float before = 0f;
        // The predicate records the time left on each frame before the hit, so before holds the
        // value just ahead of the frame that put the Savior into Harmed2D. The hazard at +2.5
        // takes 2 s.
        Walk(1f, () =>
        {
            if (savior.CharacterStateController.CurrentState is Harmed2D) return true;
            before = timer.TimeLeft;
            return false;
        });
        Assert.Equal(before - 2f, timer.TimeLeft, 1);

        GameHost.Act("wait 40");
        // Walks left to the pickup at -3 until its collider is switched off, which marks it as
        // taken.
        Walk(-1f, () => !pickup.GetComponent<Collider2D>().enabled);
        float taken = timer.TimeLeft;
        var bubbles = Object.FindObjectsOfType<TimeBubble>();
        Assert.Equal(10, bubbles.Length);
        Assert.All(bubbles, b => Assert.True(b.destination == savior.transform, b.destination.name));
        // After 58 frames the bubbles have not added any time yet, so only about a second has
        // drained.
        GameHost.Act("wait 58");
        Assert.Equal(taken - 1f, timer.TimeLeft, 1);
        // After another 40 frames, 98 in all, the expected value counts 1.65 s of drain, and the
        // ten bubbles have landed, adding 3 s between them.
        GameHost.Act("wait 40");
        Assert.Equal(taken - 1.65f + 3f, timer.TimeLeft, 1);
        Assert.Empty(Object.FindObjectsOfType<TimeBubble>());

        // Allows up to 900 frames, 15 s, for the ring to empty and the death to be reported.
        for (int i = 0; i < 900 && dead() == null; i++) EngineStandIn.Step(1);
        Assert.Equal(0f, timer.TimeLeft);
        Assert.Same(savior, dead()?.player);
        Assert.Equal("TimeIsUp", dead().harmEntityName);
        Assert.IsType<Harmed2D>(savior.CharacterStateController.CurrentState);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_hit_on_an_enemy_sends_bubbles_that_add_a_second_to_the_ring_when_they_reach_it()
    {
        var savior = SwapTests.EnterAsSavior();
        var timer = savior.GetComponentInChildren<PlayerTimer>();
        Build.Scene(() => CombatTests.Dummy(savior.Position + new Vector3(1.3f, 0f), 3f))();
        GameHost.Act("wait 60");
        GameHost.Act("Attack");
        GameHost.Act("wait 6");
        float hit = timer.TimeLeft;
        // Six frames after the attack the four bubbles are in flight and the ring is flagged as
        // about to get time.
        Assert.Equal(4, Object.FindObjectsOfType<TimeBubble>().Length);
        Assert.True(timer.aboutToGetTime);

        GameHost.Act("wait 74");
        Assert.False(timer.aboutToGetTime);
        // The expected value is the time at the hit, less 75/60 = 1.25 s of drain, plus the 1 s
        // the bubbles bring.
        Assert.Equal(hit - 75f / 60f + 1f, timer.TimeLeft, 1);
        TestData.AssertNoErrors();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void A_ring_run_out_kills_unless_bubbles_are_on_their_way_then_it_waits_at_zero_for_them(bool bubbles)
    {
        var savior = SwapTests.EnterAsSavior();
        var timer = savior.GetComponentInChildren<PlayerTimer>();
        var dead = Deaths();
        // A pickup at the Savior's own position is taken at once, so its bubbles are in flight
        // when the ring runs out.
        if (bubbles) Build.Scene(() => Pickup(savior.Position))();
        SetRing(0.5f);
        // 50 frames, about 0.83 s, drain the 0.5 s ring. Without bubbles the death follows; with
        // them the ring holds at zero.
        GameHost.Act("wait 50");
        Assert.Equal(0f, timer.TimeLeft);
        Assert.Equal(!bubbles, dead() != null);

        // 30 frames later the bubbles have landed and lifted the ring above 1 s, still with no
        // death.
        GameHost.Act("wait 30");
        Assert.Equal(!bubbles, dead() != null);
        Assert.Equal(bubbles, timer.TimeLeft > 1f);
        TestData.AssertNoErrors();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void A_hit_taking_all_the_time_left_kills_at_once_unless_bubbles_are_on_their_way(bool bubbles)
    {
        var savior = SwapTests.EnterAsSavior();
        var timer = savior.GetComponentInChildren<PlayerTimer>();
        var dead = Deaths();
        Build.Scene(() =>
        {
            CombatTests.Hazard("Bug", savior.Position + new Vector3(1.5f, 0f), Harm2D.HarmType.Hit, 3f);
            if (bubbles) Pickup(savior.Position);
        })();
        // The ring holds exactly the 3 s the hazard takes, so the hit empties it.
        SetRing(3f);
        Walk(1f, () => savior.CharacterStateController.CurrentState is Harmed2D);
        Assert.Equal(!bubbles, dead() != null);
        Assert.Equal(0f, timer.TimeLeft);

        GameHost.Act("wait 35");
        Assert.Equal(!bubbles, dead() != null);
        // Without bubbles the Savior stays harmed; with them the hit ends and normal movement
        // resumes.
        Assert.IsType(bubbles ? typeof(NormalMovement2D) : typeof(Harmed2D), savior.CharacterStateController.CurrentState);
        GameHost.Act("wait 60");
        if (bubbles) Assert.True(timer.TimeLeft > 2f, $"time {timer.TimeLeft}");
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J22_an_enemy_ring_drains_loses_a_hit_at_once_pours_added_time_in_and_runs_out_once()
    {
        PlayerMovementTests.EnterStartScene();
        EnemyTimer timer = null;
        Build.Scene(() =>
        {
            var go = Build.Root("BossRing", new Vector3(5f, 3f));
            // startTime and maxTime are both 3, so the ring starts full.
            timer = Build.Add<EnemyTimer>(go, t =>
            {
                t.startTime = 3f;
                t.maxTime = 3f;
                t.timerWarningTime = 1f;
                t.aura = Build.Child<SpriteRenderer>(go, "Aura");
                t.TimerCircle = Build.Child<LineRenderer>(go, "Circle");
                t.TimerCircleBad = Build.Child<LineRenderer>(go, "CircleBad");
                t.TimerCircleBack = Build.Child<LineRenderer>(go, "CircleBack");
            });
        })();
        int depleted = 0;
        timer.onTimeDepleted += () => depleted++;
        GameHost.Act("wait 59");
        Assert.Equal(2f, timer.TimeLeft, 1);

        // RemoveTime takes effect on the same frame, with no frame stepped.
        timer.RemoveTime(1f);
        Assert.Equal(1f, timer.TimeLeft, 1);
        // AddTime pours in over frames. After 5 frames the ring is between 1 and 2 s. After 19
        // frames all of the added time is in, less about 0.33 s of drain.
        timer.AddTime(1f);
        GameHost.Act("wait 5");
        Assert.InRange(timer.TimeLeft, 1.1f, 1.9f);
        GameHost.Act("wait 14");
        Assert.Equal(2f - 0.33f, timer.TimeLeft, 1);

        // 120 frames empty the ring: onTimeDepleted fires once and the aura is hidden.
        GameHost.Act("wait 120");
        Assert.Equal(0f, timer.TimeLeft);
        Assert.Equal(1, depleted);
        Assert.False(timer.aura.gameObject.activeSelf);
        // Time added after running out is ignored: the ring stays at zero and no second depletion
        // is raised.
        timer.AddTime(1f);
        GameHost.Act("wait 30");
        Assert.Equal(0f, timer.TimeLeft);
        Assert.Equal(1, depleted);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_ring_run_out_then_switched_off_and_on_starts_again_from_its_start_time_and_runs_out_again()
    {
        PlayerMovementTests.EnterStartScene();
        PlayerTimer timer = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Ring", new Vector3(5f, 3f));
            timer = Build.Add<PlayerTimer>(go, t =>
            {
                t.startTime = 1f;
                t.startEnabled = true;
                t.aura = Build.Child<SpriteRenderer>(go, "Aura");
                t.TimerCircle = Build.Child<LineRenderer>(go, "Circle");
                t.TimerCircleBad = Build.Child<LineRenderer>(go, "CircleBad");
                t.TimerCircleBack = Build.Child<LineRenderer>(go, "CircleBack");
            });
        })();
        int depleted = 0;
        timer.onTimeDepleted += () => depleted++;
        // With startTime 1, 90 frames run the ring out once.
        GameHost.Act("wait 90");
        Assert.Equal(1, depleted);

        // Switching the object off and on resets the ring to startTime and restarts the drain.
        // Then 30 frames leave 0.5 s, and 60 more run it out again.
        timer.gameObject.SetActive(false);
        timer.gameObject.SetActive(true);
        Assert.Equal(1f, timer.TimeLeft);
        GameHost.Act("wait 30");
        Assert.Equal(0.5f, timer.TimeLeft, 1);
        GameHost.Act("wait 60");
        Assert.Equal(2, depleted);
        TestData.AssertNoErrors();
    }
}
