/*
 * Runs a staged boss fight as Unity coroutines. StartGameplay launches GameplayLoop, which picks
 * an attack pattern from currentStageIndex and repeats it. Each attack coroutine fires animator
 * triggers, moves the transform with DOTween, and drives blade walls in an anticipate-then-poke or
 * anticipate-then-shoot order. Hits reach onHarmed through harmDetector. It counts them against
 * the current Stage and, when a threshold is crossed, stops every coroutine on this component and
 * starts HarmedWeak, HideInBell or FinalCry. The first two run GameplayLoop again when they
 * finish, so currentHarmState and currentStageIndex are the shared state that decides both how a
 * hit counts and which pattern plays.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GreatJimFighter : MonoBehaviour
{
    /// <summary>
    /// Decides how onHarmed counts a hit. It is set to Normal in Start, to Weak once the stage's
    /// weak threshold is reached, and to Dead before FinalCry.
    /// </summary>
    HarmState currentHarmState;

    /// <summary>
    /// Right and Left are the endpoints for jumps and dashes. Center's y is the ground height that
    /// every landing and snap moves to.
    /// </summary>
    [Header("Positions")]
    public Transform positionRight;
    public Transform positionLeft;
    public Transform positionCenter;
    [Space]
    public Transform LimitLeft;
    public Transform LimitRight;

    /// <summary>
    /// Added to the landing point's y to give the DOJump target. A separate linear DOMove then
    /// brings the body down to the ground.
    /// </summary>
    public float jumpHeight = 8.0f;

    [Header("Harms")]
    public Harm2D LocalFloorHarm;
    public ParticleSystem LocalFloorHarmParticles;

    /// <summary>
    /// Both events are subscribed once in Awake and fire from animation clips.
    /// </summary>
    public DV.Events.AnimationGameEvent AtackTime;
    public DV.Events.AnimationGameEvent SlashTime;

    public Harm2D JumpingDownHarm;
    public Harm2D SmashGroundHarm;
    public List<PowerTools.SimpleSpriteAnimator> groundSmashSlashs;
    public List<SpriteRenderer> darkenSprites;

    [Header("Blades")]
    public BladeShooterWall topBlades;
    public BladeShooterWall topBladesBig;
    public BladeShooterWall bottomBlades;
    public BladeType JumpAttackBlade;
    public BladeType HitGroundBlade;
    public BladeType TackleBlade;
    public BladeType WaveBlade;
    public BladeType FinalTopBlade;
    public BladeType FinalBottomBlade;

    [Header("Events")]
    public UnityEvent onDeath;

    [Header("Aura")]
    public GameObject auraCover;
    public DV.Events.ObjectGameEvent flashback;

    [Header("References")]
    public Color DeadColor;
    public FMODGameEventTrigger IntroMusicTrigger;
    public FMODGameEventTrigger Hard2MusicTrigger;
    public FMODGameEventTrigger Hard3MusicTrigger;
    public FMODGameEventTrigger Hard4MusicTrigger;
    public FMODGameEventTrigger Bell1MusicTrigger;
    public FMODGameEventTrigger Bell2MusicTrigger;
    public FMODGameEventTrigger EndingMusicTrigger;
    public JimShell jimShell;
    public SpriteRenderer CenterAura;
    public List<FloatArea> floatAreas;
    public GameObject PlayerSwapTrigger;
    public GameObject DeathAura;
    public EnemyTimer enemyTimer;
    public TimeBubblePack HitTimeBubbles;
    public CharacterActorRuntimeSet Players;
    public SpriteRenderer sprite;
    public HarmDetector harmDetector;
    public Animator animator;
    public DV.Events.FloatGameEvent HitFreeze;
    public HitVisualFeedback hitVisualFeedback;
    public Sprite2DFlipper spriteFlipper;
    public TweenControl finalBellsHanger;
    public EnemyBell finalBell;
    public CharacterSoundEffect soundEffects;
    public GameObject worldShake;
    public ParticleSystem worldShakeParticles;
    public ParticleSystem dashParticles;

    /// <summary>
    /// Parameter ids are hashed once per instance and passed to SetTrigger and ResetTrigger.
    /// </summary>
    int enterHitGroundParameter = Animator.StringToHash("HitGroundEnter");
    int againHitGroundParameter = Animator.StringToHash("HitGroundAgain");
    int exitHitGroundParameter = Animator.StringToHash("HitGroundExit");

    int enterHitGroundWaveParameter = Animator.StringToHash("HitGround2Enter");
    int againHitGroundWaveParameter = Animator.StringToHash("HitGround2Again");
    int exitHitGroundWaveParameter = Animator.StringToHash("HitGround2Exit");

    int dieParameter = Animator.StringToHash("Die");
    int preDieParameter = Animator.StringToHash("PreDie");
    int weakParameter = Animator.StringToHash("EnterWeak");

    int exitWeakParameter = Animator.StringToHash("ExitWeak");

    int dashEndParameter = Animator.StringToHash("DashEnd");
    int dashStartParameter = Animator.StringToHash("DashStart");

    int jumpUpParameter = Animator.StringToHash("JumpUp");
    int jumpDownParameter = Animator.StringToHash("JumpDown");

    int enterBellParameter = Animator.StringToHash("EnterBell");
    int exitBellParameter = Animator.StringToHash("ExitBell");

    int enterRoofBlades = Animator.StringToHash("RoofBladesStart");
    int exitRoofBlades = Animator.StringToHash("RoofBladesEnd");


    /// <summary>
    /// Per-stage hit thresholds. Hits in Normal state fill hitsToWeakSoFar until isWeak is true.
    /// Hits in Weak state fill hitsToDoneSoFar until isDone is true, which ends the stage.
    /// </summary>
    [System.Serializable]
    public class Stage
    {
        public int hitsToWeak = 50;
        /// <summary>
        /// NonSerialized, so the counters are not stored with the scene and start at zero.
        /// </summary>
        [System.NonSerialized]
        public int hitsToWeakSoFar;
        public bool isWeak => hitsToWeakSoFar >= hitsToWeak;

        public int hitsToDone = 10;
        [System.NonSerialized]
        public int hitsToDoneSoFar;
        public bool isDone => hitsToDoneSoFar >= hitsToDone;

        /// <summary>
        /// Used by HarmedWeak to set the timer. With hitsToDone 10 and 3 hits already landed, it
        /// gives 7. Only hitsToWeakSoFar is reset on entering Weak, so the done count carries
        /// across weak phases within a stage.
        /// </summary>
        public int hitsToDoneLeft => hitsToDone - hitsToDoneSoFar;
        public int hitsToWeakLeft => hitsToWeak - hitsToWeakSoFar;

        public EnemyWave wave;
    }

    public List<Stage> Stages;
    /// <summary>
    /// Indexes Stages directly, so currentStageIndex must stay within the list. onHarmed advances
    /// it only while it is below Stages.Count - 1.
    /// </summary>
    public Stage currentStage => Stages[currentStageIndex];
    /// <summary>
    /// The inspector value picks the starting stage. GameplayLoop has patterns for 0 to 3, and any
    /// other index plays nothing.
    /// </summary>
    public int currentStageIndex = 2;
    /// <summary>
    /// Makes stage 0's opening dash and triple smash play once. Because it is a field, later
    /// GameplayLoop runs started from HarmedWeak skip them.
    /// </summary>
    bool firstRun = true;


    /// <summary>
    /// Reused list that is cleared before each fill, so a dash does not allocate a new list.
    /// </summary>
    List<BladeShooter> bladesBuffer = new List<BladeShooter>();

    /// <summary>
    /// Read fresh on every access. Coroutines that store it aim at where the player was at that
    /// moment.
    /// </summary>
    public Vector3 playerPosition => Players.getOne().transform.position;

    /// <summary>
    /// Subscribed once for the object's lifetime, unlike onHarmed, which follows enable and
    /// disable.
    /// </summary>
    private void Awake() {
        AtackTime.AddListener(gameObject, onAttackMoment);
        SlashTime.AddListener(gameObject, onSlashMoment);
    }

    /// <summary>
    /// Paired with OnDisable, so a disabled boss receives no hits and is not subscribed twice on
    /// re-enable.
    /// </summary>
    private void OnEnable()
    {
        harmDetector.onHarmed += onHarmed;
    }

    private void OnDisable()
    {
        harmDetector.onHarmed -= onHarmed;
    }

    bool onAttackMoment(DV.Events.Context ctx, AnimationEvent e) {
        return false;
    }

    /// <summary>
    /// Only events whose stringParameter is "GroundSlam" act. They play the default animation on
    /// every slash animator in the list.
    /// </summary>
    bool onSlashMoment(DV.Events.Context ctx, AnimationEvent e) {
        if(e.stringParameter == "GroundSlam") {
            for(int i=0; i<groundSmashSlashs.Count; i++) {
                groundSmashSlashs[i].PlayDefaultAnim();
            }
        }
        return false;
    }

    void triggerFloorHarm() {
    }

    /// <summary>
    /// Hides the timer, shows the aura cover and starts in Normal state. No attack runs until
    /// StartGameplay is called.
    /// </summary>
    private void Start() {
        enemyTimer.ChangeEnabledStatusKeepAura(false);
        auraCover.SetActive(true);
        currentHarmState = HarmState.Normal;
    }

    public void StartGameplay() {
        enemyTimer.ChangeEnabledStatusKeepAura(false);
        StartCoroutine(GameplayLoop());
    }

    /// <summary>
    /// True when the player is farther from positionRight than from positionLeft. With the player
    /// at x 2, right at 8 and left at -8, it compares 6 &gt; 10 and returns false, so the left side
    /// is farther. Ties also give false.
    /// </summary>
    public bool isRightTheFarSide() {
        float pos = playerPosition.x;
        return Mathf.Abs(pos - positionRight.position.x) > Mathf.Abs(pos - positionLeft.position.x);
    }

    /// <summary>
    /// Patterns for stages 0 to 2 never return; they end only when onHarmed calls
    /// StopAllCoroutines. HarmedWeak and HideInBell yield this method directly, so it runs nested
    /// inside them and is stopped with them.
    /// </summary>
    IEnumerator GameplayLoop() {
        switch (currentStageIndex) {
            case (0):
                IntroMusicTrigger.Trigger();
                // Endless loop. The firstRun branch adds the intro only on the first pass of the
                // first run.
                while (true) { 
                    if(firstRun) {
                        yield return InitialDash();
                        yield return SmashGround(3, 2);
                        firstRun = false;
                    }
                    yield return JumpTowardsPlayer(1);
                    yield return JumpTowardsPlayer(1);
                    yield return SmashGround(2, 1);
                }
            case (1):
                Hard2MusicTrigger.Trigger();
                while (true) {
                    // Jumps to the side away from the player, sends a wave from there, then
                    // crosses to the other side for a roof volley and a wave back.
                    bool dest = isRightTheFarSide();
                    yield return JumpToAndFlip(dest, 0.7f);
                    yield return HitWaveFrom(dest, 0.5f);
                    yield return JumpToAndFlip(!dest, 0.7f);
                    yield return SmashGroundRoofComplex(0.35f);
                    yield return HitWaveFrom(!dest, 0.5f);
                    yield return JumpTowardsPlayer(0.7f);
                }
            case (2):
                Hard3MusicTrigger.Trigger();
                while (true) {
                    bool dest = isRightTheFarSide();
                    yield return JumpToAndFlip(dest, 0.35f);
                    yield return DashFrom(dest, 0.35f);
                    // Flipping dest makes the second dash start from the side the first dash ended
                    // on.
                    dest = !dest;
                    yield return DashFrom(dest, 0.35f);
                    dest = !dest;
                    yield return JumpTowardsPlayer(0.35f);
                    yield return JumpTowardsPlayer(0.35f);
                    yield return SmashGroundRoofComplex(0.35f);
                }
            // Runs once: jump to the far side, then mark Dead so later hits only play a sound, and
            // start the ending.
            case (3):
                bool rside = isRightTheFarSide();
                yield return JumpToAndFlip(rside, 0.35f);
                currentHarmState = HarmState.Dead;
                StartCoroutine(FinalCry());
                break;
        }
        
    }

    /// <summary>
    /// Returns the flipper's result. Each caller waits an extra 0.27 s when it is true before
    /// continuing.
    /// </summary>
    bool facePosition(Vector3 pos) {
        return spriteFlipper.SetFacingResult(pos.x > transform.position.x);
    }

    /// <summary>
    /// times counts every smash, including the first. With times 3 the first poke comes after 1 s
    /// and the loop adds two more, each 0.45 + 0.67 s apart, for 3.59 s plus delayAfter. A times of
    /// 1 or less gives a single smash.
    /// </summary>
    IEnumerator SmashGround(int times, float delayAfter) {
        animator.SetTrigger(enterHitGroundParameter);
        bottomBlades.SetBlades(HitGroundBlade);
        bottomBlades.AnticipateBladesIn(transform.position, 7.0f);
        yield return new WaitForSeconds(1f);
        // Started as its own coroutine so the smash timing continues while blades fire. Being on
        // this component, StopAllCoroutines also halts it.
        StartCoroutine(bottomBlades.PokeBladesSuccession(transform.position, 7.0f));
        for(int i=1; i<times; i++) {
            yield return new WaitForSeconds(0.45f);
            bottomBlades.AnticipateBladesIn(transform.position, 7.0f);
            animator.SetTrigger(againHitGroundParameter);
            yield return new WaitForSeconds(0.67f);
            StartCoroutine(bottomBlades.PokeBladesSuccession(transform.position, 7.0f));
        }


        animator.SetTrigger(exitHitGroundParameter);
        yield return new WaitForSeconds(0.35f);
        yield return new WaitForSeconds(delayAfter);
    }

    /// <summary>
    /// Lands 3.5 units inward from the chosen endpoint, clamped to the limits. With right true and
    /// positionRight at x 8, it lands at x 4.5. The blades anticipate and poke around the endpoint
    /// itself, not the landing point.
    /// </summary>
    IEnumerator JumpToAndFlip(bool right, float delayAfter) {

        Vector3 nextPosition = right ? positionRight.position : positionLeft.position;

        if(facePosition(nextPosition)) {
            yield return new WaitForSeconds(0.27f);
        }

        Vector3 offset = (right ? Vector3.left : Vector3.right) * 3.5f;

        float timeToUp = 0.75f;

        

        animator.SetTrigger(jumpUpParameter);
        yield return new WaitForSeconds(0.47f);

        // Off while airborne and back on at landing, so hits cannot land mid-jump.
        harmDetector.active = false;
        bottomBlades.SetBlades(JumpAttackBlade);
        bottomBlades.AnticipateBladesIn(nextPosition, 7.0f);
        Vector3 jumpDestination = clampTolimits(nextPosition + offset, spriteFlipper.Facing.x > 0);
        // DOJump arcs to a point jumpHeight above the landing spot over timeToUp. After a 0.25 s
        // hang, the linear DOMove drops straight down in 0.22 s.
        transform.DOJump(jumpDestination + Vector3.up * jumpHeight, 1, 1, timeToUp);
        yield return new WaitForSeconds(timeToUp);
        animator.SetTrigger(jumpDownParameter);
        yield return new WaitForSeconds(0.25f);
        // The two-argument Vector3 sets z to 0.
        transform.DOMove(new Vector3(jumpDestination.x, positionCenter.position.y), 0.22f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.22f);
        triggerFloorHarm();
        StartCoroutine(bottomBlades.PokeBladesSuccession(nextPosition, 7.0f));
        harmDetector.active = true;
        yield return new WaitForSeconds(0.25f);

        // After landing, turns back toward the arena center.
        if (facePosition(positionCenter.position)) {
            yield return new WaitForSeconds(0.27f);
        }

        yield return new WaitForSeconds(delayAfter);
    }

    /// <summary>
    /// Opening dash toward positionRight. The target x is the endpoint plus Facing.normalized *
    /// -4.8, minus 3 more. Facing (1,0,0) gives positionRight.x - 7.8, eased out over 1.1 s.
    /// </summary>
    IEnumerator InitialDash() {
        animator.SetTrigger(dashStartParameter);
        soundEffects.PlayEffect("slidein");
        yield return new WaitForSeconds(0.58f);

        Vector3 nextPosition = positionRight.position;

        if (facePosition(nextPosition)) {
            yield return new WaitForSeconds(0.27f);
        }

        Vector3 offset = spriteFlipper.Facing.normalized * -4.8f;

        transform.DOMove(new Vector3(nextPosition.x + offset.x - 3f, positionCenter.position.y), 1.1f).SetEase(Ease.OutQuad);

        bladesBuffer.Clear();

        yield return new WaitForSeconds(0.6f);
        dashParticles.Play();
        animator.SetTrigger(dashEndParameter);
        yield return new WaitForSeconds(0.5f);

        if (facePosition(positionCenter.position)) {
            yield return new WaitForSeconds(0.27f);
        }

        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// right names the starting side. The boss dashes to the opposite endpoint, plus 0.8 along its
    /// facing. The tackle blades face the travel direction and anticipate across the whole wall.
    /// </summary>
    IEnumerator DashFrom(bool right, float delayAfter) {

        bottomBlades.SetBlades(TackleBlade);
        bottomBlades.SetFacing(!right);
        bottomBlades.AnticipateBladesIn(Vector3.zero, 100f);

        animator.SetTrigger(dashStartParameter);

        yield return new WaitForSeconds(0.75f);

        Vector3 nextPosition = right ? positionLeft.position : positionRight.position;
        Vector3 offset = spriteFlipper.Facing.normalized * 0.8f;

        transform.DOMove(new Vector3(nextPosition.x +  offset.x, positionCenter.position.y), 1f).SetEase(Ease.OutQuad);
        
        float SpikesOffset = -8f;
        bladesBuffer.Clear();
        bladesBuffer.AddRange(bottomBlades.shooterList);
        // Sort uses the first blade as the comparer, and the comparer reads the static referenceX.
        // That value must be assigned before Sort runs.
        BladeShooter.referenceX = right ? positionRight.position.x : positionLeft.position.x;
        bladesBuffer.Sort(bladesBuffer[0]);


        // lastPokedIndex makes each frame scan only blades after the last one poked.
        int lastPokedIndex = -1;
        float timeDashing = 0.0f;
        bool activatedEnding = false;
        // Each frame pokes at most one blade: the first one past lastPokedIndex whose x lies
        // within about 8 units ahead of the boss, shifted back by offset.x. Blades skipped this
        // way are never poked, and frame rate limits how many fire in the 0.5 s. The end trigger
        // fires in the frame that takes timeDashing past 0.5, for example from 0.49 to 0.51. If
        // the total lands exactly on 0.5, the loop exits without firing it.
        while (timeDashing < 0.5f) {
            for (int i = lastPokedIndex+1; i < bladesBuffer.Count; i++) {
                if ((!right && bladesBuffer[i].transform.position.x < transform.position.x - offset.x - SpikesOffset)
                    || (right && bladesBuffer[i].transform.position.x > transform.position.x - offset.x + SpikesOffset)) {
                    bladesBuffer[i].PokeDash(3.75f);
                    lastPokedIndex = i;
                    break;
                }
            }
            timeDashing += Time.deltaTime;
            if (!activatedEnding && timeDashing > 0.5f) {
                activatedEnding = true;
                animator.SetTrigger(dashEndParameter);
                dashParticles.Play();
            }


            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        if (facePosition(positionCenter.position)) {
            yield return new WaitForSeconds(0.27f);
        }


        yield return new WaitForSeconds(delayAfter);
    }

    /// <summary>
    /// Ending sequence: jump to the arena center, slam a wave, raise the flashback, open float
    /// areas and hang the bells, run both blade choreographies, then wait for the final bell.
    /// </summary>
    IEnumerator FinalCry() {
        harmDetector.active = true;
        topBlades.SetBlades(JumpAttackBlade);
        bottomBlades.SetBlades(WaveBlade);
        Vector3 playerPos = positionCenter.position;


        if (facePosition(playerPos)) {
            yield return new WaitForSeconds(0.27f);
        }
        // Multiplied by zero, so the jump lands exactly on the center x.
        Vector3 offset = spriteFlipper.Facing.normalized * 0.0f;

        float timeToUp = 0.75f;



        animator.SetTrigger(jumpUpParameter);
        yield return new WaitForSeconds(0.47f);

        harmDetector.active = false;
        bottomBlades.AnticipateBladesIn(playerPos, 5.0f);
        transform.DOJump(new Vector3(playerPos.x, positionLeft.position.y, 0) + offset + Vector3.up * jumpHeight, 1, 1, timeToUp);
        yield return new WaitForSeconds(timeToUp);
        animator.SetTrigger(jumpDownParameter);
        yield return new WaitForSeconds(0.25f);
        transform.DOMove(new Vector3(playerPos.x + offset.x, positionCenter.position.y), 0.22f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.22f);

        StartCoroutine(bottomBlades.PokeBladesSuccession(playerPos, 5.0f));
        harmDetector.active = true;

        yield return new WaitForSeconds(0.5f);
        animator.SetTrigger(enterHitGroundWaveParameter);
        // Both triggers are set in the same frame, so the wave slam enters and queues its exit
        // together.
        animator.SetTrigger(exitHitGroundWaveParameter);
        yield return new WaitForSeconds(1.33f);

        flashback.Raise(null);
        Hard4MusicTrigger.Trigger();
        PlayerSwapTrigger.SetActive(true);

        yield return new WaitForSeconds(1f);
        animator.SetTrigger(enterRoofBlades);
        yield return new WaitForSeconds(0.58f);
        finalBellsHanger.GoForward();
        for(int i=0; i<floatAreas.Count; i++) {
            floatAreas[i].SetActiveTo(true);
        }
        yield return new WaitForSeconds(1f);
        animator.SetTrigger(exitRoofBlades);
        yield return new WaitForSeconds(1f);

        bottomBlades.SetBlades(FinalBottomBlade);
        topBlades.SetBlades(FinalTopBlade);
        topBlades.SetFacing(false);
        bottomBlades.SetFacing(false);

        // Both walls get blade types and facing set first, because the choreographies start right
        // after.
        bottomBlades.StartCoreographyFinalCryV2();
        topBlades.StartCoreographyFinalCryV2();

        animator.SetTrigger(preDieParameter);

        worldShake.SetActive(true);
        worldShakeParticles.Play();

        // Polled every frame with no timeout. The sequence stays here until finalBell reports
        // ringing.
        yield return new WaitUntil(() => {
            return finalBell.ringing;
        });

        EndingMusicTrigger.Trigger();

        bottomBlades.StopBladeCoreography();
        topBlades.StopBladeCoreography();

        animator.SetTrigger(dieParameter);

        worldShake.SetActive(false);
        worldShakeParticles.Stop();

        for (int i = 0; i < floatAreas.Count; i++) {
            floatAreas[i].SetActiveTo(false);
        }


        // Die runs as a new coroutine, so this sequence ends here.
        StartCoroutine(Die());
    }

    /// <summary>
    /// Turns off the timer and hits, snaps to the ground and invokes onDeath at once. Only after 10
    /// s does it fade the darken sprites to DeadColor and the center aura to zero over 2 s.
    /// </summary>
    IEnumerator Die() {
        enemyTimer.ChangeEnabledStatusKeepAura(false);
        harmDetector.active = false;

        transform.DOMove(new Vector3(transform.position.x, positionCenter.position.y), 0.1f);
        onDeath.Invoke();
        yield return new WaitForSeconds(10.0f);

        for(int i=0; i < darkenSprites.Count; i++) {
            darkenSprites[i].DOColor(DeadColor, 2.0f);
        }
        CenterAura.DOFade(0.0f, 2.0f);

        yield return new WaitForSeconds(2.0f);
    }

    /// <summary>
    /// Anticipates across the whole bottom wall, waits 1.33 s for the wind-up, then waits on the
    /// wall's own wave coroutine from the given side before exiting.
    /// </summary>
    IEnumerator HitWaveFrom(bool right, float delayAfter) {
        animator.SetTrigger(enterHitGroundWaveParameter);
        bottomBlades.AnticipateBladesIn(Vector3.zero, 100f);
        yield return new WaitForSeconds(1.33f);

        bottomBlades.SetBlades(WaveBlade);
        // Faces the blades away from the start side, so the wave travels across the arena.
        bottomBlades.SetFacing(!right);
        yield return bottomBlades.HitWaveFrom(right ? positionRight.position.x : positionLeft.position.x);
        animator.SetTrigger(exitHitGroundWaveParameter);

        yield return new WaitForSeconds(delayAfter);

    }

    /// <summary>
    /// Three roof volleys from the big wall. The player position is sampled before each
    /// anticipation, so each shot lands where its warning showed, not where the player moved to.
    /// The third volley uses the spaced variant. It runs 3.54 s plus delayAfter.
    /// </summary>
    IEnumerator SmashGroundRoofComplex(float delayAfter) {
        animator.SetTrigger(enterRoofBlades);

        Vector3 pos = playerPosition;

        topBladesBig.AnticipateBladesIn(pos, 1);
        yield return new WaitForSeconds(1.0f);
        topBladesBig.ShootBladesIn(pos, 1);

        yield return new WaitForSeconds(0.25f);
        pos = playerPosition;

        topBladesBig.AnticipateBladesIn(pos, 1);
        yield return new WaitForSeconds(0.67f);
        topBladesBig.ShootBladesIn(pos, 1);
        yield return new WaitForSeconds(0.25f);
        pos = playerPosition;

        topBladesBig.AnticipateSpacedBladesIn(pos, 2, 2);
        yield return new WaitForSeconds(0.67f);
        topBladesBig.ShootSpacedBladesIn(pos, 2, 2);

        yield return new WaitForSeconds(0.25f);
        animator.SetTrigger(exitRoofBlades);
        yield return new WaitForSeconds(0.45f);


        yield return new WaitForSeconds(delayAfter);
    }

    /// <summary>
    /// Same timing as the complex version, but uses the regular top wall and three single volleys.
    /// </summary>
    IEnumerator SmashGroundRoofSimple(float delayAfter) {
        animator.SetTrigger(enterRoofBlades);

        Vector3 pos = playerPosition;

        topBlades.AnticipateBladesIn(pos, 1);
        yield return new WaitForSeconds(1.0f);
        topBlades.ShootBladesIn(pos, 1);

        yield return new WaitForSeconds(0.25f);
        pos = playerPosition;

        topBlades.AnticipateBladesIn(pos, 1);
        yield return new WaitForSeconds(0.67f);
        topBlades.ShootBladesIn(pos, 1);
        yield return new WaitForSeconds(0.25f);
        pos = playerPosition;

        topBlades.AnticipateBladesIn(pos, 1);
        yield return new WaitForSeconds(0.67f);
        topBlades.ShootBladesIn(pos, 1);

        yield return new WaitForSeconds(0.25f);
        animator.SetTrigger(exitRoofBlades);
        yield return new WaitForSeconds(0.45f);


        yield return new WaitForSeconds(delayAfter);
    }

    /// <summary>
    /// Only x is clamped to the range from LimitLeft to LimitRight. y and z pass through, and the
    /// bool is not read.
    /// </summary>
    Vector3 clampTolimits(Vector3 destination, bool right) {
        return new Vector3(Mathf.Clamp(destination.x, LimitLeft.position.x, LimitRight.position.x), destination.y, destination.z);
    }

    /// <summary>
    /// Lands 4.8 units past the player's sampled x in the facing direction, clamped to the limits.
    /// With the player at x 2 and facing right, it targets x 6.8. Blades warn and poke around the
    /// player's sampled position, not the landing point.
    /// </summary>
    IEnumerator JumpTowardsPlayer(float delayAfter) {
        harmDetector.active = true;

        Vector3 playerPos = playerPosition;


        if (facePosition(playerPos)) {
            yield return new WaitForSeconds(0.27f);
        }

        Vector3 offset = spriteFlipper.Facing.normalized * 4.8f;

        float timeToUp = 0.75f;



        animator.SetTrigger(jumpUpParameter);
        yield return new WaitForSeconds(0.47f);

        harmDetector.active = false;
        bottomBlades.SetBlades(JumpAttackBlade);
        bottomBlades.AnticipateBladesIn(playerPos, 10.0f);
        // Height comes from positionLeft's y before jumpHeight is added, and z is forced to 0.
        Vector3 jumpDestination = clampTolimits(new Vector3(playerPos.x, positionLeft.position.y, 0) + offset, spriteFlipper.Facing.x > 0);
        transform.DOJump(jumpDestination + Vector3.up * jumpHeight, 1, 1, timeToUp);
        yield return new WaitForSeconds(timeToUp);
        animator.SetTrigger(jumpDownParameter);
        yield return new WaitForSeconds(0.25f);
        transform.DOMove(new Vector3(jumpDestination.x, positionCenter.position.y), 0.22f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.22f);
        triggerFloorHarm();
        StartCoroutine(bottomBlades.PokeBladesSuccession(playerPos, 10.0f));
        harmDetector.active = true;
        yield return new WaitForSeconds(delayAfter);
    }

    /// <summary>
    /// The boss opens up for about 4.5 s after turning, with the timer showing the hits left. With
    /// hitsToDone 10 and 3 done, the timer has a max of 10, warns at 2.5 and starts at 7. Each weak
    /// hit removes 1 s in onHarmed.
    /// </summary>
    IEnumerator HarmedWeak() {
        enemyTimer.ChangeEnabledStatusKeepAura(true);
        enemyTimer.maxTime = currentStage.hitsToDone;
        enemyTimer.timerWarningTime = currentStage.hitsToDone * 0.25f;
        enemyTimer.setTime(currentStage.hitsToDoneLeft);
        auraCover.SetActive(false);

        if (facePosition(playerPosition)) {
            yield return new WaitForSeconds(0.27f);
        }

        // Clears a leftover ExitWeak trigger so it cannot fire right after entering the weak
        // state.
        animator.ResetTrigger(exitWeakParameter);
        animator.SetTrigger(weakParameter);

        transform.DOMove(new Vector3(transform.position.x, positionCenter.position.y), 0.1f);

        yield return new WaitForSeconds(0.5f);

        harmDetector.active = true;

        yield return new WaitForSeconds(4.0f);

        animator.SetTrigger(exitWeakParameter);
        jimShell.Restore();
        
        currentHarmState = HarmState.Normal;
        enemyTimer.ChangeEnabledStatusKeepAura(false);

        auraCover.SetActive(true);

        // Restarts the current stage's pattern from its top, nested in this coroutine.
        yield return GameplayLoop();
    }

    /// <summary>
    /// Draws the boss behind other sprites and starts the stage wave. It waits until wave.isDone
    /// returns true, then comes back out and restarts the loop for the new stage. onHarmed switches
    /// hits off before this starts, and they come back only 1 s after the exit.
    /// </summary>
    IEnumerator HideInBell(EnemyWave wave) {
        auraCover.SetActive(true);
        sprite.sortingOrder = -10;

        if (facePosition(playerPosition)) {
            yield return new WaitForSeconds(0.27f);
        }
        animator.SetTrigger(enterBellParameter);
        transform.DOMove(new Vector3(transform.position.x, positionCenter.position.y), 0.1f);
        wave.StartWave();
        // Bell music exists only for stage indices 1 and 2. Other indices start the wave with no
        // music change.
        if (currentStageIndex == 1) {
            Bell1MusicTrigger.Trigger();
        }else if (currentStageIndex == 2) {
            Bell2MusicTrigger.Trigger();
        }

        yield return new WaitUntil(wave.isDone);

        sprite.sortingOrder = 0;
        animator.SetTrigger(exitBellParameter);
        transform.DOMove(new Vector3(transform.position.x, positionCenter.position.y), 0.1f);
        yield return new WaitForSeconds(1.0f);
        harmDetector.active = true;

        yield return GameplayLoop();
    }

    /// <summary>
    /// Feedback, time bubbles and HitFreeze run for every hit in every state. Only the counting
    /// depends on currentHarmState.
    /// </summary>
    void onHarmed(Harm2D harm, HarmDetector detector)
    {
        hitVisualFeedback.RunFeedback();
        if (HitTimeBubbles != null && harm.TimeDestination != null)
        {
            HitTimeBubbles.Trigger(harm.TimeDestination, transform, this, Vector3.zero);
        }


        switch (currentHarmState)
        {
            case HarmState.Normal:
                // The counter is increased before the check. With hitsToWeak 50, hits 1 to 49 play
                // the small sound, and the 50th enters Weak and resets the counter for the next
                // Normal phase.
                currentStage.hitsToWeakSoFar++;
                jimShell.Hit();
                if (currentStage.isWeak)
                {
                    soundEffects.PlayEffect("gethit-big");
                    currentHarmState = HarmState.Weak;
                    currentStage.hitsToWeakSoFar = 0;
                    // Halts the running pattern and any blade succession started from this
                    // component. Clearing anticipations leaves no warning on screen for blades
                    // that will not fire.
                    StopAllCoroutines();
                    topBlades.RemoveAnticipations();
                    bottomBlades.RemoveAnticipations();
                    StartCoroutine(HarmedWeak());
                }
                else
                {
                    soundEffects.PlayEffect("gethit-small");
                }
                break;
            case HarmState.Weak:
                currentStage.hitsToDoneSoFar++;
                // One second per hit keeps the timer equal to the hits left.
                enemyTimer.RemoveTime(1.0f);
                if (currentStage.isDone)
                {
                    soundEffects.PlayEffect("gethit-hide");
                    // Hits stay off until HideInBell re-enables them after the wave, or FinalCry
                    // turns them on.
                    harmDetector.active = false;
                    enemyTimer.ChangeEnabledStatusKeepAura(false);
                    StopAllCoroutines();
                    topBlades.RemoveAnticipations();
                    bottomBlades.RemoveAnticipations();
                    // With four stages, indices 0 to 2 advance and hide in the bell. Index 3 goes
                    // to FinalCry. After the increment, currentStage is the next stage, so its
                    // wave is the one started.
                    if (currentStageIndex < Stages.Count - 1)
                    {
                        currentHarmState = HarmState.Normal;
                        jimShell.Restore();
                        currentStageIndex++;
                        StartCoroutine(HideInBell(currentStage.wave));
                    }
                    else
                    {
                        currentHarmState = HarmState.Dead;
                        StartCoroutine(FinalCry());
                    }
                }
                else
                {
                    soundEffects.PlayEffect("gethit-life");
                }
                break;
            // Once Dead, hits only play a sound and count nothing.
            case HarmState.Dead:
                soundEffects.PlayEffect("gethit-small");
                break;
        }


        HitFreeze.Raise(this, DV.Events.EventScope.Local, -1);
    }

    public enum HarmState
    {
        Normal,
        Weak,
        Dead
    }
}
