// J26 for the worms, the specters, the sleeping marmot, Nada, the idle NPC, the staring eye and the fish.
// Their prefabs and scene objects are built here from the values the code reads (placeholders where the
// real data is missing; blank graphics), on the shared enemy builders of start/EnemyPrefabs.cs.
using System.Collections.Generic;
using DV.Events;
using DV.SpriteToolkit;
using DV.Utils;
using FMOD.Studio;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using PowerTools;
using Rewired;
using UnityEngine;
using Xunit;
using static EnemyAITests;

public class EnemyCycleTests
{
    /// <summary>A harm detector on the object that the player's slashes reach (enemies' hits and shots pass).</summary>
    static HarmDetector HitBy(GameObject go)
        => Build.Add<HarmDetector>(go, d => d.Skip = new List<Harm2D.HarmType> { Harm2D.HarmType.Hit, Harm2D.HarmType.EnemyProjectile });

    /// <summary>A sprite flipper of the graphics, turning the sprite by the reference's facing.</summary>
    static Sprite2DFlipper Flipper(GameObject graphics, Transform reference, SpriteRenderer sprite) => Build.Add<Sprite2DFlipper>(graphics, f =>
    {
        Bosses.Field(f, "referenceTransform", reference);
        Bosses.Field(f, "controlledGraphics", new[] { sprite });
    });

    /// <summary>A trigger on the PlayerOnly layer that the player walks into; its OnEnter calls method on target.</summary>
    static TriggerDetector Zone(GameObject go, Vector2 size, Object target, string method)
    {
        go.layer = LayerMask.NameToLayer("PlayerOnly");
        Bosses.Box(go, size, new Vector2(0f, size.y / 2f));
        var t = Build.Add<TriggerDetector>(go, d =>
        {
            d.TriggerOnEnter = true;
            d.FilterByLayer = true;
            d.Layer = GameAssets.PlayerLayer;
        });
        EngineStandIn.AddPersistentListener(t.OnEnter, target, method);
        return t;
    }

    [Fact]
    public void J26_the_idle_npc_turns_to_the_player_the_eye_stares_at_him_while_near_and_the_fish_flee_when_he_comes()
    {
        var player = PlayerMovementTests.EnterStartScene();
        SpriteRenderer npcSprite = null, white = null, veins = null;
        Transform eye = null;
        Fish fish = null;
        var idle = new AnimationClip { name = "Idle" };
        var goBack = new AnimationClip { name = "GoBack" };
        Build.Scene(() =>
        {
            // The NPC stands right of the player.
            var npc = Build.Root("NPC", new Vector3(2f, 0f));
            var graphics = Build.Child(npc, "Graphics");
            npcSprite = Build.Add<SpriteRenderer>(graphics);
            Build.Add<IdleNPC>(npc, n =>
            {
                (n.animator, n.players) = (Build.Add<Animator>(graphics), GameAssets.Players);
                n.spriteFlipper = Flipper(graphics, npc.transform, npcSprite);
            });

            // The eye in the wall left above the player: it stares at him within four units.
            var socket = Build.Root("EyeSocket", new Vector3(-3f, 1.5f));
            var iris = Build.Child(socket, "Eye");
            eye = iris.transform;
            white = Build.Child<SpriteRenderer>(iris, "White");
            veins = Build.Child<SpriteRenderer>(iris, "Veins", r => r.color = new Color(1f, 1f, 1f, 0.6f));
            Build.Add<LookAtTransform>(iris, l =>
            {
                (l.radius, l.delay, l.minDefaultDistance, l.offsetRange) = (0.5f, 0.1f, 4f, new Vector2(0.02f, 0.05f));
                (l.center, l.referencePos, l.whiteEye, l.redVeins) = (socket.transform, socket.transform, white, veins);
                l.Players = GameAssets.Players;
                l.lookingLoop = FMODStandIn.Event("event:/Eye/Looking");
            });

            // The fish in the pond past the step, scared away as the player reaches its bank.
            var go = Build.Root("Fish", new Vector3(9f, 0.5f));
            fish = Build.Add<Fish>(go, f =>
            {
                (f.animator, f.idle, f.goBack) = (Build.Add<SimpleSpriteAnimator>(go), idle, goBack);
                (f.particles, f.distance, f.time) = (Build.Child<ParticleSystem>(go, "Bubbles"), 2f, 1.5f);
            });
            Zone(Build.Root("Bank", new Vector3(3.5f, 0f)), new Vector2(1f, 3f), fish, nameof(Fish.ScareAway));
        })();

        // The NPC faces the player on its left; the eye looks at him once it checks for him.
        GameHost.Act("wait 140");
        Assert.True(npcSprite.flipX, "the NPC faces left");
        Assert.Equal(0f, white.color.a, 2);
        Assert.Equal(1f, veins.color.a, 2);
        Assert.Equal(PLAYBACK_STATE.PLAYING, FMODStandIn.Last("event:/Eye/Looking").State);
        Assert.True(eye.localPosition.x > 0.3f && eye.localPosition.y < -0.1f, $"the eye looks right down at {eye.localPosition}");
        Assert.Same(idle, fish.animator.Clip);

        // He walks past the NPC and away from the eye, onto the fish's bank: they swim off.
        RewiredStandIn.SetAxis("move_h", 1f);
        StepUntil(() => fish.animator.Clip == goBack, 90, "the fish are scared");
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.True(fish.particles.isPlaying);
        GameHost.Act("Horizontal 1 10");
        Assert.True(player.Position.x > 3f);
        GameHost.Act("wait 120");
        Assert.False(npcSprite.flipX, "the NPC faces right");
        Assert.Equal(1f, white.color.a, 2);
        Assert.Equal(0.6f, veins.color.a, 2);
        Assert.NotEqual(PLAYBACK_STATE.PLAYING, FMODStandIn.Last("event:/Eye/Looking").State);
        Assert.True(eye.localPosition.magnitude < 0.1f, $"the eye is back at {eye.localPosition}");
        // The fish swam off along its right and was hidden as its time ran out.
        Assert.False(fish.gameObject.activeSelf);
        Assert.InRange(fish.transform.position.x, 10.5f, 11f);
        TestData.AssertNoErrors();
    }

    /// <summary>The blood specter's prefab: a kinematic body its hits are seen on, its contact harm, graphics with the aura.</summary>
    static GameObject BloodSpecterPrefab()
    {
        var go = EngineStandIn.Prefab("BloodSpecter");
        var body = Build.Add<Rigidbody2D>(go, r => r.bodyType = RigidbodyType2D.Kinematic);
        Bosses.Box(go, new Vector2(1f, 1.5f), new Vector2(0f, 0.75f));
        var detector = HitBy(go);
        var contact = Build.Child(go, "Harm");
        Bosses.Box(contact, new Vector2(1.2f, 1.5f), new Vector2(0f, 0.75f));
        var harm = Build.Add<Harm2D>(contact, h => h.Harming = false);
        var graphics = Build.Child(go, "Graphics");
        var sprite = Build.Add<SpriteRenderer>(graphics);
        Build.Add<BloodSpecter>(go, b =>
        {
            (b.body, b.harm, b.harmDetector, b.sprite) = (body, harm, detector, sprite);
            b.aura = Build.Child<SpriteRenderer>(go, "Aura");
            b.auraFrame = Build.Child<SpriteRenderer>(go, "AuraFrame");
            b.animator = Build.Add<Animator>(graphics);
            b.spriteFlipper = Flipper(graphics, go.transform, sprite);
            b.shaker = Build.Add<ShakeTransform>(graphics, t => t.enabled = false);
            b.hitVisualFeedback = Build.Add<HitVisualFeedback>(graphics);
            b.DashParticles = Build.Child<ParticleSystem>(go, "DashParticles");
            b.bellHarmOrigin = go.transform;
            (b.HitFreeze, b.Players, b.DieTimeBubbles) = (GameAssets.HitFreeze, GameAssets.Players, GameAssets.HitTimeBubbles);
            b.dashImpulse = new BloodSpecter.Impulse { Duration = 0.6f, MaxVelocity = 12f, Curve = AnimationCurve.Linear(0f, 1f, 1f, 1f) };
            b.harmedImpulse = new BloodSpecter.Impulse { Duration = 0.3f, MaxVelocity = 8f, Curve = AnimationCurve.Linear(0f, 1f, 1f, 0f) };
        });
        return go;
    }

    /// <summary>The invoker standing at `at`, that teleports to `alternative` when hit; its hits are seen on its body.</summary>
    static SpecterInvoker Invoker(Vector3 at, Vector3 alternative)
    {
        var arena = Build.Root("SpecterRoom");
        var go = Build.Root("SpecterInvoker", at);
        Bosses.Box(go, new Vector2(1f, 2f), new Vector2(0f, 1f));
        var graphics = Build.Child(go, "Graphics");
        return Build.Add<SpecterInvoker>(go, i =>
        {
            i.Prefab = BloodSpecterPrefab();
            (i.InvokeEvery, i.initialWait, i.distance, i.offset, i.reach, i.health) = (3f, 0.5f, 4f, new Vector3(0f, 0.5f), 10f, 3f);
            i.harmDetector = HitBy(go);
            i.Players = GameAssets.Players;
            i.AlternativePosition = Bosses.Point(arena, "Alternative", alternative);
            i.LeftLimit = Bosses.Point(arena, "LeftLimit", new Vector3(-13f, 0f));
            i.RightLimit = Bosses.Point(arena, "RightLimit", new Vector3(11f, 0f));
            (i.teletransportSound, i.invokeSound) = (FMODStandIn.Event("event:/Specter/Teleport"), FMODStandIn.Event("event:/Specter/Invoke"));
            (i.dieSound, i.idleSound) = (FMODStandIn.Event("event:/Specter/Die"), FMODStandIn.Event("event:/Specter/Idle"));
            (i.EnemyDeadEvent, i.DieTimeBubbles, i.HitFreeze) = (GameAssets.EnemyDead, GameAssets.HitTimeBubbles, GameAssets.HitFreeze);
            i.sprite = Build.Add<SpriteRenderer>(graphics);
            i.animator = Build.Add<Animator>(graphics);
            i.hitVisualFeedback = Build.Add<HitVisualFeedback>(graphics);
            i.aura = Build.Child<SpriteRenderer>(go, "Aura");
            i.lineRenderer = Build.Child<LineRenderer>(go, "Line", l => l.positionCount = 2);
            i.lineRendererSecondary = Build.Child<LineRenderer>(go, "Line2", l => l.positionCount = 2);
            i.DisapearParticles = Build.Child<ParticleSystem>(go, "DisapearParticles");
        });
    }

    /// <summary>The Savior walks up to the target (facing it) and slashes once.</summary>
    static void SlashAt(CharacterActor savior, Transform target)
    {
        for (int i = 0; i < 40; i++)
        {
            GameHost.Act($"Horizontal {(target.position.x > savior.Position.x ? 1 : -1)} 2");
            if (Mathf.Abs(target.position.x - savior.Position.x) < 1.5f) break;
        }
        GameHost.Act("Attack 3");
        GameHost.Act("wait 20");
    }

    [Fact]
    public void J26_the_invoker_calls_its_specter_on_alternate_sides_to_dash_at_the_savior_the_specter_dies_of_a_slash_the_invoker_teleports_and_dies()
    {
        var savior = EnemyTests.EnterAsSavior();
        var dead = EnemyTests.DeadEnemies();
        SpecterInvoker invoker = null;
        Build.Scene(() => invoker = Invoker(new Vector3(0.5f, 0f), new Vector3(3f, 0f)))();

        // It calls the specter left of the Savior, which dashes right at him and hits him.
        StepUntil(() => Object.FindObjectOfType<BloodSpecter>() != null, 120, "the first specter is called");
        var specter = Object.FindObjectOfType<BloodSpecter>();
        Assert.Equal(savior.Position.x - 4f, specter.transform.position.x, 1);
        Assert.True(invoker.lineRenderer.enabled && invoker.aura.enabled);
        StepUntil(() => savior.CharacterStateController.CurrentState is Harmed2D, 90, "the dash hits the Savior");
        Assert.True(specter.transform.position.x > savior.Position.x - 2f);

        // Done, it goes back to its invoker, which calls it again right of him, dashing left.
        StepUntil(() => !specter.gameObject.activeSelf, 60, "the specter is handed back");
        Assert.False(invoker.aura.enabled);
        StepUntil(() => specter.gameObject.activeSelf, 240, "the specter is called again");
        Assert.Equal(savior.Position.x + 4f, specter.transform.position.x, 1);
        Assert.Equal(Vector2.left, specter.dashDirection);
        Assert.Single(Object.FindObjectsOfType<BloodSpecter>());

        // Slashed, it is pushed away, fades and is handed back.
        SlashAt(savior, specter.transform);
        Assert.False(specter.harmDetector.active);
        StepUntil(() => !specter.gameObject.activeSelf, 60, "the dead specter is handed back");

        // Each slash on the invoker sends it to its other spot; the third kills it.
        var spots = new List<float>();
        for (int i = 0; i < 10 && invoker.health > 0f; i++)
        {
            float health = invoker.health;
            SlashAt(savior, invoker.transform);
            if (invoker.health < health) spots.Add(invoker.transform.position.x);
            GameHost.Act("wait 10");
        }
        Assert.Equal(new List<float> { 3f, 0.5f, 0.5f }, spots);
        Assert.Equal(new List<GameObject> { invoker.gameObject }, dead);
        Assert.Equal(1, MediaStandIn.TriggerCount(invoker.animator, "Die"));
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// The worm: an enemy body whose movement lunges (WormAttack2D) when its brain presses attack, which
    /// it does whenever the reach detector sees the player; hit and death states as every enemy's.
    /// </summary>
    static PrefabPoolReference WormPool(VoidGameEvent lungeDone)
    {
        var worm = GameAssets.EnemyBody("Worm", new Vector2(1.2f, 0.6f), 2f, out var graphics);
        var bite = Build.Child(graphics, "Bite", new Vector3(0.6f, 0.4f, 0f));
        Bosses.Box(bite, new Vector2(1f, 0.8f));
        var harm = Build.Add<Harm2D>(bite, h => h.Harming = false);
        var movement = Build.Add<BasicEnemyMovement2D>(worm, m => m.movementParameters = GameAssets.EnemyMovement);
        var lunge = Build.Add<WormAttack2D>(worm, w =>
        {
            foreach (var (name, value) in new (string, object)[] { ("AnticipationTime", 0.5f), ("initialVelocity", 10f),
                ("movementParameters", GameAssets.EnemyMovement), ("graphicsAnchor", graphics.transform), ("harmArea", harm), ("eventOnFinished", lungeDone) })
                Bosses.Field(w, name, value);
            (w.toolkitReference, w.HarmingProfile) = (Build.Add<SpriteToolkitReference>(graphics), Build.Asset<SpriteToolkitProfile>("WormHarming"));
            (w.DustRight, w.DustLeft) = (Build.Child<ParticleSystem>(worm, "DustRight"), Build.Child<ParticleSystem>(worm, "DustLeft"));
        });
        GameAssets.HitAndDeathStates(worm, graphics, movement);
        movement.TryExitTo = new List<CharacterState> { worm.GetComponent<RecieveHit2D>(), worm.GetComponent<Dead2D>() };
        movement.ActionTransitions = new List<BasicEnemyIdle2D.ActionTransition> { new BasicEnemyIdle2D.ActionTransition { action = "attack", state = lunge } };
        Build.Add<CharacterStateController>(worm, c => c.currentState = movement);
        var reach = GameAssets.Detector(worm, "Reach", new Vector2(0f, 0.7f), new Vector2(8f, 1.4f));
        var wait = Build.Add<AIIdleBehaviour>(worm);
        var press = Build.Add<AIAttackBehaviour>(worm, a => a.actorDetector = reach);
        wait.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(reach, GameAssets.Detected, press) };
        press.Transitions = new List<AIBehaviourTransition> { GameAssets.Transition(lunge, GameAssets.StateExited, null, 0.1f) };
        press.Transitions[0].destinationIsPrevBehaviour = true;
        Build.Add<CharacterBrain>(worm, b => (b.isAI, b.aiBehaviour) = (true, wait));
        return Build.Asset<PrefabPoolReference>("WormPool", p => p.prefab = worm);
    }

    [Fact]
    public void J26_the_worm_lunges_at_the_savior_near_it_again_and_again_until_his_slashes_kill_it_and_it_goes_back_to_its_pool()
    {
        var savior = EnemyTests.EnterAsSavior();
        var dead = EnemyTests.DeadEnemies();
        var lungeDone = Build.Asset<VoidGameEvent>("WormLungeDone");
        GameHost.Act("Horizontal 1 40");
        Assert.True(savior.Position.x > 1.5f);
        PoolInstantiator spawner = null;
        Build.Scene(() => spawner = EnemyTests.Spawner(WormPool(lungeDone), new Vector3(3.4f, 0f)))();
        var worm = Object.FindObjectOfType<WormAttack2D>().gameObject;
        // The lunge's end is told to the worm itself.
        int lunges = 0;
        lungeDone.AddListener(worm, (c, v) => { lunges++; return false; });
        var actor = worm.GetComponent<CharacterActor>();
        var bite = worm.GetComponentInChildren<Harm2D>();

        // It turns to the Savior and winds up, still and harmless, then lunges up at him, biting.
        StepUntil(() => State(worm) is WormAttack2D, 60, "the worm starts its lunge");
        Assert.True(actor.Forward.x < 0f);
        GameHost.Act("wait 20");
        Assert.False(bite.Harming);
        Assert.Equal(Vector3.zero, actor.Velocity);
        StepUntil(() => bite.Harming, 30, "the worm lunges");
        GameHost.Act("wait 2");
        Assert.True(actor.Velocity.x < 0f && actor.Velocity.y > 0f, $"up at him: {actor.Velocity}");
        Assert.True(worm.transform.Find("DustLeft").GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(1, MediaStandIn.TriggerCount(worm.GetComponentInChildren<Animator>(), "Attack"));
        StepUntil(() => savior.CharacterStateController.CurrentState is Harmed2D, 30, "the bite hits the Savior");

        // Done, it falls back to its movement; while he stays near it lunges again.
        StepUntil(() => State(worm) is BasicEnemyMovement2D, 60, "the lunge ends");
        Assert.False(bite.Harming);
        Assert.False(actor.alwaysNotGrounded);
        Assert.Equal(1, lunges);
        StepUntil(() => lunges == 2, 180, "it lunges again");

        // His slashes kill it; it fades and goes back to its pool.
        for (int i = 0; i < 12 && dead.Count == 0; i++) SlashAt(savior, worm.transform);
        Assert.Equal(new List<GameObject> { worm }, dead);
        StepUntil(() => !worm.activeSelf, 120, "the dead worm leaves");
        spawner.Instantiate();
        Assert.True(worm.activeSelf);
        GameHost.Act("wait 2");
        Assert.IsType<BasicEnemyMovement2D>(State(worm));
        TestData.AssertNoErrors();
    }

    /// <summary>
    /// The big worm under the ground between x -1 and 3.5: it surfaces where the player it sees (past x 0)
    /// will be (its anchor, with jaws that harm, its body that deadly harms kill, patch and drag block).
    /// </summary>
    static BigWorm BigWormUnder()
    {
        var room = Build.Root("BigWormRoom");
        var detection = Build.Child(room, "Detection", new Vector3(2.25f, 0f, 0f));
        detection.layer = LayerMask.NameToLayer("PlayerOnly");
        Bosses.Box(detection, new Vector2(4.5f, 3f), new Vector2(0f, 1.5f));
        var anchor = Build.Child(room, "Worm", new Vector3(1f, 0f, 0f));
        var jaws = Build.Child(anchor, "Jaws");
        Bosses.Box(jaws, new Vector2(1f, 2f), new Vector2(0f, 1f));
        var body = Build.Child(anchor, "Body");
        Bosses.Box(body, new Vector2(1f, 2.5f), new Vector2(0f, 1.25f));
        var block = Build.Child(anchor, "DragBlock");
        Build.Add<BoxCollider2D>(block, b => b.size = new Vector2(1f, 0.4f));
        return Build.Add<BigWorm>(room, w =>
        {
            (w.anim, w.actorDetector) = (Build.Add<Animator>(anchor), Build.Add<AIActorDetector>(detection));
            (w.harmDetector, w.harmArea) = (Build.Add<TriggerDetector>(body), Build.Add<Harm2D>(jaws));
            (w.wormAnchor, w.feedbackAnchor) = (anchor.transform, Build.Child(room, "Feedback", new Vector3(1f, 0f)).transform);
            (w.exitPatch, w.DragBlock) = (Build.Child<SpriteRenderer>(anchor, "ExitPatch"), block);
            w.anticipationParticles = Build.Child<ParticleSystem>(anchor, "Anticipation");
            w.shake = Build.Add<Cinemachine.CinemachineImpulseSource>(anchor);
            (w.predictExitAfter, w.anticipationTime, w.outsideTime, w.waitBetweenExits) = (0.5f, 0.5f, 1.5f, 1f);
            w.preparingSound = FMODStandIn.Event("event:/BigWorm/Preparing");
            w.from = Bosses.Point(room, "From", new Vector3(-1f, 0f));
            w.to = Bosses.Point(room, "To", new Vector3(3.5f, 0f));
        });
    }

    [Fact]
    public void J26_the_big_worm_surfaces_ahead_of_the_savior_it_sees_goes_back_in_shrugs_off_slashes_and_dies_of_a_falling_rock()
    {
        var savior = EnemyTests.EnterAsSavior();
        BigWorm worm = null;
        Build.Scene(() => worm = BigWormUnder())();
        var anchor = worm.wormAnchor;
        int exits = 0;
        worm.OnExit.AddListener(() => exits++);

        // It waits, then watches; the Savior walks right into sight: it prepares where he will be.
        Assert.True(worm.currentState == BigWorm.State.Waiting && worm.exitPatch.color.a == 0f && !worm.DragBlock.activeSelf);
        StepUntil(() => worm.currentState == BigWorm.State.Detecting, 100, "the worm watches");
        RewiredStandIn.SetAxis("move_h", 1f);
        StepUntil(() => worm.currentState == BigWorm.State.Anticipation, 60, "the worm sees the Savior");
        float ahead = savior.Center.x + savior.Velocity.x * 0.5f;
        Assert.True(savior.Velocity.x > 1f);
        Assert.Equal(ahead, anchor.position.x, 2);
        Assert.Equal(ahead, worm.feedbackAnchor.position.x, 2);
        Assert.True(worm.anticipationParticles.isPlaying);
        Assert.Equal(PLAYBACK_STATE.PLAYING, FMODStandIn.Last("event:/BigWorm/Preparing").State);
        Assert.False(worm.harmArea.Harming);

        // Out as he gets there: its jaws harm him, the patch shows, the drag block stands; then it goes back in.
        StepUntil(() => worm.currentState == BigWorm.State.Outside, 40, "the worm surfaces");
        RewiredStandIn.SetAxis("move_h", 0f);
        Assert.True(worm.harmArea.Harming && worm.exitPatch.color.a == 1f && worm.DragBlock.activeSelf && exits == 1);
        Assert.False(worm.anticipationParticles.isEmitting);
        StepUntil(() => savior.CharacterStateController.CurrentState is Harmed2D, 30, "the jaws hit the Savior");
        StepUntil(() => worm.currentState == BigWorm.State.Waiting, 100, "the worm goes back in");
        Assert.Equal(1, MediaStandIn.TriggerCount(worm.anim, "GoIn"));
        Assert.False(worm.DragBlock.activeSelf || worm.harmArea.Harming);
        GameHost.Act("wait 100");
        Assert.Equal(0f, worm.exitPatch.color.a, 2);

        // Out again: slashes do not hurt it; a rock falling on it kills it, for good.
        StepUntil(() => worm.currentState == BigWorm.State.Outside, 240, "the worm surfaces again");
        SlashAt(savior, anchor);
        Assert.Equal(BigWorm.State.Outside, worm.currentState);
        Build.Scene(() =>
        {
            var rock = Build.Root("Rock", anchor.position + new Vector3(0f, 5f));
            Build.Add<Rigidbody2D>(rock);
            Build.Add<BoxCollider2D>(rock, b => b.size = new Vector2(0.6f, 0.6f));
            Build.Add<Harm2D>(rock, h => h.harmType = Harm2D.HarmType.DeadlyHit);
        })();
        StepUntil(() => worm.currentState == BigWorm.State.Die, 60, "the rock kills the worm");
        Assert.False(worm.harmArea.Harming);
        Assert.Equal(1, MediaStandIn.TriggerCount(worm.anim, "Die"));
        GameHost.Act("wait 20");
        Assert.False(worm.DragBlock.activeSelf);
        GameHost.Act("wait 150");
        Assert.Equal(BigWorm.State.Die, worm.currentState);
        Assert.Equal(2, exits);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J26_the_sleeping_marmot_wakes_as_the_player_comes_near_and_moves_once_its_wake_up_clip_ends()
    {
        PlayerMovementTests.EnterStartScene();
        var wakeUpFinished = Build.Asset<AnimationGameEvent>("MarmotWakeUpFinished");
        var prefab = GameAssets.EnemyBody("Marmot", new Vector2(1f, 0.8f), 1f, out var graphics);
        // Its wake-up clip tells its end to the marmot.
        var clips = graphics.GetComponent<Animator>().runtimeAnimatorController;
        MediaStandIn.AddTriggerTransition(clips, "Awake", "WakeUp");
        MediaStandIn.SetStateLength(clips, "WakeUp", 0.5f);
        MediaStandIn.AddStateEvent(clips, "WakeUp", 0.5f, a => wakeUpFinished.Raise(null, EventScope.Local, new AnimationEvent(), a.transform.root.gameObject));
        Build.Add<BasicEnemyMovement2D>(prefab, m => m.movementParameters = GameAssets.EnemyMovement);
        var asleep = Build.Add<MarmotSleep>(prefab, m => m.WakeUpFinished = wakeUpFinished);
        Bosses.Field(asleep, "movementParameters", GameAssets.EnemyMovement);
        Build.Add<CharacterStateController>(prefab, c => c.currentState = asleep);
        Build.Add<CharacterBrain>(prefab, b => b.isAI = true);
        var marmot = Object.Instantiate(prefab, new Vector3(3f, 0f), Quaternion.identity);
        var sleep = marmot.GetComponent<MarmotSleep>();
        Build.Scene(() => Zone(Build.Root("MarmotDen", new Vector3(3f, 0f)), new Vector2(3f, 2f), sleep, nameof(MarmotSleep.WakeUp)))();
        var animator = marmot.GetComponentInChildren<Animator>();

        // Asleep it lies still; the player walks into its den and it wakes.
        GameHost.Act("wait 30");
        Assert.IsType<MarmotSleep>(State(marmot));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("IdleSleep"));
        GameHost.Act("Horizontal 1 15");
        Assert.Equal(1, MediaStandIn.TriggerCount(animator, "Awake"));
        Assert.IsType<MarmotSleep>(State(marmot));
        StepUntil(() => State(marmot) is BasicEnemyMovement2D, 40, "the marmot is awake");

        // Awake, it wakes no more: the player leaving and coming back does nothing.
        GameHost.Act("Horizontal -1 30");
        GameHost.Act("Horizontal 1 30");
        Assert.Equal(1, MediaStandIn.TriggerCount(animator, "Awake"));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J26_the_rolling_marmot_turns_to_a_player_far_on_its_left_comes_up_to_him_and_rolls_at_him()
    {
        PlayerMovementTests.EnterStartScene();
        var flipDone = Build.Asset<AnimationGameEvent>("MarmotFlipDone");
        var rollStart = Build.Asset<AnimationGameEvent>("MarmotStartRollAttack");
        Marmot marmot = null;
        Build.Scene(() =>
        {
            var go = Build.Root("Marmot", new Vector3(40f, 0f));
            marmot = Build.Add<Marmot>(go, m =>
            {
                // Its turn and its roll's start are told by their clips, 0.2 s in.
                m.animator = Bosses.Animator(go, "Idle", "Flip", "RollDone");
                Bosses.ClipEvent(m.animator, "Flip", 0.2f, flipDone);
                Bosses.ClipEvent(m.animator, "Roll", 0.2f, rollStart);
                (m.FlipDone, m.StartRollAttack, m.Players) = (flipDone, rollStart, GameAssets.Players);
                m.spriteFlipper = Bosses.Flipper(go, out _);
                (m.RightParticles, m.LeftParticles) = (Bosses.Particles(go, "Right"), Bosses.Particles(go, "Left"));
                m.canChasePlayer = true;
            });
        })();

        // The player stands 40 units to its left: it turns and comes 29 units toward him.
        GameHost.Act("wait 240");
        Assert.Equal(11f, marmot.transform.position.x, 1);
        // Its roll goes at him, 30 units along its facing, with the left particles (both were
        // playing since they woke).
        marmot.RightParticles.Stop();
        marmot.LeftParticles.Stop();
        marmot.AttackRoll();
        GameHost.Act("wait 240");
        Assert.Equal(-19f, marmot.transform.position.x, 1);
        Assert.True(marmot.LeftParticles.isPlaying);
        Assert.False(marmot.RightParticles.isPlaying);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void J26_nada_keeps_away_from_the_player_stops_far_enough_and_rises_out_of_reach_when_he_comes_to_the_edge()
    {
        var player = PlayerMovementTests.EnterStartScene();
        // Nada's prefab: her movement, the rise, and the brain that fears the player.
        var prefab = GameAssets.EnemyBody("Nada", new Vector2(0.8f, 1.4f), 1f, out _);
        var movement = Build.Add<BasicEnemyMovement2D>(prefab, m => m.movementParameters = GameAssets.EnemyMovement);
        var moveUp = Build.Add<NadaMoveUp>(prefab, m =>
        {
            Bosses.Field(m, "moveUpTime", 1f);
            Bosses.Field(m, "movementUpCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Bosses.Field(m, "upParticles", Build.Child<ParticleSystem>(prefab, "UpParticles"));
        });
        Build.Add<CharacterStateController>(prefab, c => c.currentState = movement);
        var fear = Build.Add<AINadaFearPlayer>(prefab, f =>
            (f.Players, f.movement2D, f.StartMovingDistance, f.StopMovingDistance) = (GameAssets.Players, movement, 3f, 6f));
        Build.Add<CharacterBrain>(prefab, b => (b.isAI, b.aiBehaviour) = (true, fear));

        // In the scene: the limit past which she would flee for good; the edge where she stands makes her jump out.
        Build.Scene(() =>
        {
            fear.leftLimit = Bosses.Point(Build.Root("NadaPath"), "LeftLimit", new Vector3(11.5f, 0f));
            fear = Object.Instantiate(prefab, new Vector3(-5f, 0f), Quaternion.identity).GetComponent<AINadaFearPlayer>();
            Zone(Build.Root("Edge", new Vector3(-5f, 0f)), new Vector2(1f, 3f), fear, nameof(AINadaFearPlayer.JumpOut));
        })();
        var nada = fear.gameObject;
        int flyAways = 0, ups = 0;
        fear.FlyedAway.AddListener(() => flyAways++);
        Bosses.Get<UnityEngine.Events.UnityEvent>(nada.GetComponent<NadaMoveUp>(), "OnMoveUp").AddListener(() => ups++);
        var actor = nada.GetComponent<CharacterActor>();

        // Far enough, she stays and faces the player; he comes within three units and she walks away.
        GameHost.Act("wait 30");
        Assert.Equal(-5f, actor.Position.x, 2);
        Assert.True(actor.Forward.x > 0f);
        GameHost.Act("Horizontal -1 25");
        float gap = player.Position.x - actor.Position.x;
        Assert.True(gap < 3f, $"gap {gap}");
        GameHost.Act("wait 90");
        gap = player.Position.x - actor.Position.x;
        Assert.InRange(gap, 6f, 7f);
        float x = actor.Position.x;
        GameHost.Act("wait 30");
        Assert.Equal(x, actor.Position.x, 2);

        // He comes to the edge where she stood: she rises out of reach.
        GameHost.Act("Horizontal -1 40");
        Assert.IsType<NadaMoveUp>(State(nada));
        Assert.Equal(1, flyAways);
        Assert.Equal(1, ups);
        Assert.True(actor.Position.y < 5f);
        GameHost.Act("wait 70");
        Assert.Equal(x, actor.Position.x, 2);
        Assert.Equal(5f, actor.Position.y, 2);
        Assert.True(nada.transform.Find("UpParticles").GetComponent<ParticleSystem>().isPlaying);
        TestData.AssertNoErrors();
    }
}
