/*
 * Drives a staged boss fight in which GameplayLoop runs the coroutine sequence for the current
 * Stage. A ringing bell near bellHarmPoint, polled in Update, or a harm accepted by harmDetector
 * stops all coroutines, increments Stage and restarts the loop. Stages 0–2 and 6–7 pray to start
 * the elevator, shoot and dash. Stages 3 and 8 land him weak and open him to direct harm, later
 * stages take hits, and stages 6 and 11 end each half with a shout. Shooting is split: the loop
 * queues nextShooter and fires an animator trigger, and the AtackMoment animation event fires the
 * queued shooter. pos records his side and picks shooters, dash target, facing and push direction.
 */
using Cinemachine;
using DG.Tweening;
using DV.Events;
using DV.Sets;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using PowerTools;
using Lightbug.CharacterControllerPro.Demo;

public class Jim : MonoBehaviour
{
    public float waitBeforeFloor = 2;
    public float waitBeforeChest = 2;

    public Animator anim;
    public ProjectileShooter shooterChestRight;
    public ProjectileShooter shooterFloorRight;
    public ProjectileShooter shooterChestLeft;
    public ProjectileShooter shooterFloorLeft;
    public AnimationGameEvent AtackMoment;
    public Transform bellHarmPoint;
    public Sprite2DFlipper spriteFlipper;
    public AnimationCurve animCurve;
    public Harm2D harm;

    public Transform positionRight;
    public Transform positionLeft;
    public Transform positionCenter;
    public Transform positionCenterLeft;
    public Transform positionCenterRight;

    public NodeBasedPlatform elevator;

    public UnityEvent ElevatorStart;

    public UnityEvent MidReached;

    public TimeBubblePack HitTimeBubbles;
    public TimerChangeGameEvent HarmedTimeChange;

    /// <summary>
    /// TurnOn shows the aura, shadow and anticipation object, enables the rays after one second,
    /// hides the anticipation and starts the rotation tween 0.75 seconds later. TurnOff hides all
    /// of these and kills the rotation tween.
    /// </summary>
    [Serializable]
    public class Aura
    {
        public DOTweenAnimation rotation;
        public List<LighthouseRay> rays;
        public SpriteRenderer aura;
        public Renderer auraShadow;
        public GameObject anticipation;
        public IEnumerator TurnOn()
        {
            aura.enabled = true;
            anticipation.SetActive(true);
            auraShadow.gameObject.SetActive(true);
            auraShadow.enabled = true;
            yield return new WaitForSeconds(1);
            foreach (var ray in rays)
            {
                ray.enabled = true;
            }
            anticipation.SetActive(false);
            yield return new WaitForSeconds(0.75f);
            rotation.DOPlay();
        }

        public void TurnOff()
        {
            aura.enabled = false;
            auraShadow.gameObject.SetActive(false);
            auraShadow.enabled = false;
            foreach (var ray in rays)
            {
                ray.enabled = false;
            }
            rotation.DOKill();
        }
    }
    public List<Aura> Auras;
    enum Postion { Right, Left, Center, Free }
    /// <summary>
    /// Defaults to Right, the first enum member, so Start faces him right until a hit or dash
    /// changes it.
    /// </summary>
    private Postion pos;

    public List<SimpleEvent> WorldBreakEvents;
    public PlayerSwapper Swapper;
    public PlayerSwapInteractable SwapBack;

    /// <summary>
    /// Index into GameplayLoop's stage table. Values the loop does not match, such as 12 to 19,
    /// make it run nothing.
    /// </summary>
    public int Stage = 0;
    /// <summary>
    /// Set by StartMidGameplay. Stage 6 then skips the hit reaction, shout and MidReached, and only
    /// removes 5 seconds from the timer before shooting.
    /// </summary>
    private bool midStageLoaded = false;

    private Harm2D lastHarm;
    private EnemyBell lastBell;

    public HarmDetector harmDetector;
    public UnityEvent FloorHitEvent;
    public FlyAwayZone flyAwayShout;
    public ParticleSystem flyAwayParticles;
    public GameObject HarmBall;
    public ParticleSystem HarmBallParticles;

    public CharacterActorRuntimeSet Players;
    public UnityEvent FinishedEvent;

    public GameObject GrabbedAntar;

    /// <summary>
    /// Queued by Shoot before each animator trigger and consumed by onAttackMoment when the
    /// animation reaches its attack frame.
    /// </summary>
    private ProjectileShooter nextShooter;
    private bool nextShooterHasParticles;

    public Harm2D LocalFloorHarm;
    public ParticleSystem LocalFloorHarmParticles;

    [Header("Audio")]
    public FMODEvent RayMusic;
    public FMODEvent EndingMusic;
    public FMODEvent ShoutMusic;
    public FMODEvent MarmotCommingMusic;
    public FMODGameEvent MusicOrderEvent;


    protected void Awake()
    {
        // Each attack event of the animation fires onAttackMoment, which shoots whatever Shoot
        // last queued.
        AtackMoment.AddListener(gameObject, new Func<Context, AnimationEvent, bool>(onAttackMoment));
        // Direct harm is ignored until stage 3 or 8 sets the detector active after landing him
        // weak.
        harmDetector.active = false;
    }

    public void StartGameplay()
    {
        StartCoroutine(GameplayLoop());
    }

    public void SetStartStage(int stage)
    {
        Stage = stage;
    }

    /// <summary>
    /// Only records the stage and flag. GameplayLoop still has to be started, for example through
    /// StartGameplay.
    /// </summary>
    public void StartMidGameplay(int stage)
    {
        Stage = stage;
        midStageLoaded = true;
    }

    public void StartGameplayStaged(int stage)
    {
        Stage = stage;
        StartCoroutine(GameplayLoop());
    }

    void Start()
    {
        spriteFlipper.SetFacing(pos == Postion.Right);
    }

    void OnEnable()
    {
        harmDetector.onHarmed += onHarmed;
    }

    void OnDisable()
    {
        harmDetector.onHarmed -= onHarmed;
    }

    /// <summary>
    /// An accepted harm works like a bell hit. It cancels the running sequence, stores the harm for
    /// the next RecieveHit origin, advances Stage and restarts the loop. Time bubbles appear only
    /// when the harm carries a TimeDestination.
    /// </summary>
    void onHarmed(Harm2D harm, HarmDetector detector)
    {
        if (HitTimeBubbles != null && harm.TimeDestination != null)
        {
            HitTimeBubbles.Trigger(harm.TimeDestination, transform, this, Vector3.zero);
        }
        StopAllCoroutines();
        lastHarm = harm;
        Stage++;
        canBellHarm = false;
        StartCoroutine(GameplayLoop());
    }

    bool onAttackMoment(Context ctx, AnimationEvent e)
    {
        // Floor shots also switch on the local floor harm for 0.1 seconds and play its particles.
        nextShooter.ShootMultiplied(nextShooterSpeed);
        if (nextShooterHasParticles && LocalFloorHarm != null)
        {
            LocalFloorHarm.HarmFor(0.1f);
            LocalFloorHarmParticles.Play();
        }
        return false;
    }

    /// <summary>
    /// Polled every frame. Each stage change clears canBellHarm, so the same bell cannot advance
    /// Stage again until Shoot or GoToCenter sets it back.
    /// </summary>
    void Update()
    {
        EnemyBell bell = anyBellsRinging();
        if (bell != null)
        {
            StopAllCoroutines();
            lastBell = bell;
            Stage++;
            canBellHarm = false;
            StartCoroutine(GameplayLoop());
        }
    }
    /// <summary>
    /// Hashing once lets each SetTrigger skip the string lookup.
    /// </summary>
    int shootChestParameter = Animator.StringToHash("ShootChest");
    int shootFloorParameter = Animator.StringToHash("ShootFloor");
    int harmedParameter = Animator.StringToHash("Harmed");
    int dashEndParameter = Animator.StringToHash("DashEnd");
    int dashStartParameter = Animator.StringToHash("DashStart");
    int jumpUpParameter = Animator.StringToHash("JumpUp");
    int jumpDownParameter = Animator.StringToHash("JumpDown");
    int auraInvokeParameter = Animator.StringToHash("AuraInvoke");
    int weakParameter = Animator.StringToHash("Weak");
    int toIdleParameter = Animator.StringToHash("Idle");
    int shoutStartParameter = Animator.StringToHash("ShoutStart");
    int shoutStopParameter = Animator.StringToHash("ShoutStop");
    int prayParameter = Animator.StringToHash("Pray");
    int prayAntarPray = Animator.StringToHash("AntarPray");
    int grabAntarParameter = Animator.StringToHash("GrabAntar");

    float nextShooterSpeed = 1;

    bool canBellHarm = true;

    void TurnOffAura(int index)
    {
        Auras[index].TurnOff();
        HarmBallParticles.Stop();
        HarmBall.SetActive(false);
    }

    /// <summary>
    /// Stages 1, 2, 3, 7 and 8 follow bell hits and read lastBell. Stages 4, 5, 6, 9, 10 and 11
    /// follow harms, since those stages leave canBellHarm off while the detector is active, and
    /// read lastHarm.
    /// </summary>
    IEnumerator GameplayLoop()
    {
        if (Stage == 0)
        {

            yield return StartElevator();
            yield return Shoot(0);
        }
        else if (Stage == 1)
        {
            yield return RecieveHit(lastBell.transform);
            yield return Dash();
            yield return StartElevator();
            yield return Shoot(0);

        }
        else if (Stage == 2)
        {

            yield return RecieveHit(lastBell.transform);
            yield return Dash();
            yield return StartElevator();
            // Shoots until the elevator pauses, then lands in the centre and raises aura 0. The
            // next bell hit moves to stage 3.
            yield return Shoot(0, true);
            yield return GoToCenter(0);
        }
        else if (Stage == 3)
        {
            // The bell hit drops him from the raised centre back to floor height with a one-unit
            // push.
            TurnOffAura(0);
            yield return RecieveHitFloor(lastBell.transform, 1f);
            harmDetector.active = true;
            yield return Weak();
        }
        else if (Stage == 4 || Stage == 5)
        {
            yield return RecieveHit(lastHarm.Origin);
            yield return Weak();
        }
        else if (Stage == 6)
        {
            harmDetector.active = false;
            if (!midStageLoaded)
            {
                yield return RecieveHit(lastHarm.harmingActor.transform, tillSide: true);
                yield return Shout(0);

                MidReached.Invoke();
            }
            else
            {
                // Loading straight into the mid stage replaces the hit reaction with a 5-second
                // timer removal.
                HarmedTimeChange.Raise(this, EventScope.Scene, new TimerChange() { delay = 0, time = 5, action = TimerChange.Action.Remove }, gameObject);

            }
            yield return StartElevator();
            yield return Shoot(1);
        }
        else if (Stage == 7)
        {
            yield return RecieveHit(lastBell.transform);
            yield return Dash();
            yield return StartElevator();
            yield return Shoot(1, true);
            yield return GoToCenter(1);
        }
        else if (Stage == 8)
        {
            TurnOffAura(1);
            yield return RecieveHitFloor(lastBell.transform, 1f);
            harmDetector.active = true;
            yield return Weak();
        }
        else if (Stage == 9 || Stage == 10)
        {
            yield return RecieveHit(lastHarm.harmingActor.transform);

            yield return Weak();
        }
        else if (Stage == 11)
        {
            harmDetector.active = false;
            yield return RecieveHit(lastHarm.harmingActor.transform, tillSide: true);
            // Ending music is requested before the final shout, which then also requests
            // ShoutMusic.
            MusicOrderEvent?.Raise(this, EventScope.Scene, EndingMusic);
            yield return Shout(1);
            yield return new WaitForSeconds(0.1f);
            yield return GrabAntar();
            FinishedEvent.Invoke();
        }
        else if (Stage == 20)
        {
            harmDetector.active = false;
            // Stage 20 jumps straight to the ending without pushing the player back or swapping
            // them.
            yield return Shout(1,false);
            yield return new WaitForSeconds(0.1f);
            yield return GrabAntar();
            FinishedEvent.Invoke();
        }
    }

    /// <summary>
    /// Returns the first ringing bell whose EffectReach covers bellHarmPoint. For example, a bell
    /// 1.5 units away with reach 2 counts. Returns null while canBellHarm is false.
    /// </summary>
    EnemyBell anyBellsRinging()
    {
        if (!canBellHarm)
        {
            return null;
        }
        for (int i = 0; i < EnemyBell.ringingBells.Count; i++)
        {
            EnemyBell bell = EnemyBell.ringingBells[i];
            if (Vector3.Distance(bell.transform.position, bellHarmPoint.position) < bell.EffectReach)
            {
                return bell;
            }
        }
        return null;
    }

    /// <summary>
    /// Turns him to face the hit, plays the harmed trigger, removes about 0.83 seconds from the
    /// timer and pushes him away from the origin over 0.83 seconds. pos becomes the side he is
    /// pushed toward.
    /// </summary>
    IEnumerator RecieveHit(Transform origin, bool tillSide = false)
    {
        float duration = 0.83f;
        bool fromTheRight = origin.transform.position.x > transform.position.x;
        pos = fromTheRight ? Postion.Left : Postion.Right;
        // With tillSide the push reaches the far side anchor. For example, at x=2 hit from the
        // right with positionLeft at x=-3, backDistance is 5 and the relative move is -5.
        // Otherwise the push is 0.5 units.
        float backDistance = tillSide ? Mathf.Abs(transform.position.x - (fromTheRight ? positionLeft.position.x : positionRight.position.x)) : 0.5f;
        float movement = fromTheRight ? -backDistance : backDistance;
        spriteFlipper.SetFacing(!fromTheRight);
        anim.SetTrigger(harmedParameter);

        HarmedTimeChange.Raise(this, EventScope.Scene, new TimerChange() { delay = 0, time = 0.8333333f, action = TimerChange.Action.Remove }, gameObject);
        transform.DOLocalMoveX(movement, duration).SetRelative(true).SetEase(Ease.OutQuad);

        yield return new WaitForSeconds(duration);
    }

    /// <summary>
    /// Like RecieveHit, but pos is left unchanged and the move also drops him vertically to
    /// positionLeft's height, which brings him down from the aura's raised position.
    /// </summary>
    IEnumerator RecieveHitFloor(Transform origin, float backMovementSize = 0.5f)
    {
        float duration = 0.83f;
        bool fromTheRight = origin.transform.position.x > transform.position.x;
        float backDistance = backMovementSize;
        float movement = fromTheRight ? -backDistance : backDistance;
        spriteFlipper.SetFacing(!fromTheRight);
        anim.SetTrigger(harmedParameter);

        HarmedTimeChange.Raise(this, EventScope.Scene, new TimerChange() { delay = 0, time = 0.8333333f, action = TimerChange.Action.Remove }, gameObject);
        transform.DOLocalMove(new Vector2(movement, positionLeft.position.y - transform.position.y), duration).SetRelative(true).SetEase(Ease.OutQuad);

        yield return new WaitForSeconds(duration);
    }

    IEnumerator Weak()
    {
        harm.setHarming(false);
        anim.SetTrigger(weakParameter);
        // Finishes at once. He stays harmless and weak until the next harm advances the stage.
        yield break;
    }

    private bool ElevatorMoving()
    {
        return !elevator.Paused;
    }

    /// <summary>
    /// The prayer animation leads the elevator by 0.67 seconds. The whole sequence lasts about 1.57
    /// seconds.
    /// </summary>
    private IEnumerator StartElevator()
    {
        anim.SetTrigger(prayParameter);
        yield return new WaitForSeconds(0.67f);
        elevator.SetPause(false);
        ElevatorStart.Invoke();
        yield return new WaitForSeconds(0.9f);
    }

    System.Collections.IEnumerator Shout(int worldBreakIndex, bool swapPlayer = true)
    {
        spriteFlipper.SetFacing(pos == Postion.Right);
        anim.SetTrigger(shoutStartParameter);
        yield return new WaitForSeconds(0.67f);
        flyAwayShout.SetActiveTo(true);
        flyAwayParticles.Play();
        if (swapPlayer)
        {
            // The push direction points away from Jim's side: right when he stands left, and left
            // otherwise, including Center.
            Swapper.Swap(Players.getOne(), pos == Postion.Left ? Vector2.right : Vector2.left);
        }
        MusicOrderEvent?.Raise(this, EventScope.Scene, ShoutMusic);
        // The world-break event for this half fires 0.3 seconds into the 2.5-second shout.
        WorldBreakEvents[worldBreakIndex].TriggerEventDelayed(0.3f);
        yield return new WaitForSeconds(2.5f);
        anim.SetTrigger(shoutStopParameter);
        flyAwayShout.SetActiveTo(false);
        flyAwayParticles.Stop();
        yield return new WaitForSeconds(0.5f);
    }

    public bool PlayerClose()
    {
        // True when the player is within one unit of Jim horizontally.
        return Mathf.Abs(Players.getOne().transform.position.x - transform.position.x) < 1;
    }

    /// <summary>
    /// Swaps pos and slides Jim to the back centre anchor over 6 seconds. GrabbedAntar appears at
    /// the player's x, and the player's Graphics child is hidden while GrabbedAntar slides to the
    /// front anchor. The idle trigger at 5.75 seconds lets the idle blend in as both tweens end at
    /// 6.
    /// </summary>
    private IEnumerator GrabAntar()
    {
        harm.setHarming(false);
        switch (pos)
        {
            case Postion.Right:
                pos = Postion.Left;
                break;
            case Postion.Left:
                pos = Postion.Right;
                break;
            default: break;
        }
        Transform backPosition = positionCenterLeft; Transform frontPosition = positionCenterRight;
        if (pos == Postion.Left)
        {
            backPosition = positionCenterRight; frontPosition = positionCenterLeft;
        }

        anim.SetTrigger(prayAntarPray);

        transform.DOLocalMoveX(backPosition.localPosition.x, 6).SetEase(Ease.InOutQuad);
        Transform player = Players.getOne().gameObject.transform;
        Vector3 safeLocal = GrabbedAntar.transform.localPosition;
        // Offsets the local x by the player's world x minus the parent's world x, so the grabbed
        // object starts at the player's horizontal spot.
        safeLocal.x = player.position.x - GrabbedAntar.transform.parent.position.x;
        GrabbedAntar.transform.localPosition = safeLocal;
        GrabbedAntar.SetActive(true);
        player.Find("Graphics").gameObject.SetActive(false);
        GrabbedAntar.transform.DOLocalMoveX(frontPosition.localPosition.x, 6).SetEase(Ease.InOutQuad);
        yield return new WaitForSeconds(5.75f);
        anim.SetTrigger(toIdleParameter);
        yield return new WaitForSeconds(0.25f);

    }

    /// <summary>
    /// Flips pos and dashes to that side's anchor along animCurve, harming only between the wind-up
    /// and 0.3 seconds after DashEnd. DashEnd fires 0.1 seconds before the 1.4-second move ends.
    /// The whole dash lasts about 2.27 seconds.
    /// </summary>
    private IEnumerator Dash()
    {
        float timeToDash = 0.67f;
        float timeDash = 1.4f;
        switch (pos)
        {
            case Postion.Right:
                pos = Postion.Left;
                break;
            case Postion.Left:
                pos = Postion.Right;
                break;
            default: break;
        }
        Transform nextPosition = positionRight;
        if (pos == Postion.Left)
        {
            nextPosition = positionLeft;
        }

        anim.SetTrigger(dashStartParameter);
        yield return new WaitForSeconds(timeToDash);
        harm.setHarming(true);
        transform.DOLocalMoveX(nextPosition.localPosition.x, timeDash).SetEase(animCurve);
        yield return new WaitForSeconds(timeDash - 0.1f);
        anim.SetTrigger(dashEndParameter);
        yield return new WaitForSeconds(0.3f);
        harm.setHarming(false);
        spriteFlipper.SetFacing(pos == Postion.Right);
    }

    /// <summary>
    /// Jumps to 4 units above the centre, then slams down to floor height at the centre x while
    /// harming, with FloorHitEvent fired mid-slam. After a second he rises back to the centre,
    /// takes Center as pos, reopens bell hits and turns on the harm ball, ray music and the chosen
    /// aura.
    /// </summary>
    private IEnumerator GoToCenter(int auraIndex)
    {
        float timeToUp = 1.5f;
        anim.SetTrigger(jumpUpParameter);
        yield return new WaitForSeconds(0.67f);
        transform.DOJump(positionCenter.position + Vector3.up * 4, 1, 1, timeToUp);
        yield return new WaitForSeconds(timeToUp);
        anim.SetTrigger(jumpDownParameter);
        yield return new WaitForSeconds(0.25f);
        harm.setHarming(true);
        transform.DOMove(new Vector3(positionCenter.position.x, positionLeft.position.y), 0.2f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.1f);
        FloorHitEvent.Invoke();
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForSeconds(1);
        anim.SetTrigger(auraInvokeParameter);
        transform.DOMove(positionCenter.position, 1f);
        pos = Postion.Center;
        yield return new WaitForSeconds(1);
        canBellHarm = true;
        HarmBall.SetActive(true);
        HarmBallParticles.Play();
        MusicOrderEvent?.Raise(this, EventScope.Scene, RayMusic);
        yield return Auras[auraIndex].TurnOn();
    }

    /// <summary>
    /// Loops forever. It exits only through a break when stopOnElevatorStop is set and the elevator
    /// has paused, which is checked after each shot. Otherwise it runs until a hit calls
    /// StopAllCoroutines.
    /// </summary>
    private IEnumerator Shoot(int stage, bool stopOnElevatorStop = false)
    {
        canBellHarm = true;
        harm.setHarming(false);
        while (true)
        {
            if (stage == 0)
            {
                nextShooterSpeed = 1.5f;
                nextShooterHasParticles = true;
                // Center and Free use the left shooters, because only Right selects the right
                // ones.
                nextShooter = pos == Postion.Right ? shooterFloorRight : shooterFloorLeft;
                anim.SetTrigger(shootFloorParameter);
                // With the default waitBeforeFloor of 2, a stage-0 cycle of three floor shots
                // waits 2.5, 2.5 and 4 seconds, so 9 seconds in all.
                yield return new WaitForSeconds(waitBeforeFloor + 0.5f);
                if (stopOnElevatorStop && !ElevatorMoving())
                {
                    break;
                }

                nextShooterSpeed = 1.5f;
                nextShooterHasParticles = true;
                nextShooter = pos == Postion.Right ? shooterFloorRight : shooterFloorLeft;
                anim.SetTrigger(shootFloorParameter);
                yield return new WaitForSeconds(waitBeforeFloor + 0.5f);
                if (stopOnElevatorStop && !ElevatorMoving())
                {
                    break;
                }

                nextShooterSpeed = 1.5f;
                nextShooterHasParticles = true;
                nextShooter = pos == Postion.Right ? shooterFloorRight : shooterFloorLeft;
                anim.SetTrigger(shootFloorParameter);
                yield return new WaitForSeconds(waitBeforeFloor + 2);
                if (stopOnElevatorStop && ElevatorMoving() == false)
                {
                    break;
                }
            }
            else if (stage == 1)
            {
                // Stage 1 fires one floor shot followed by two chest shots at normal speed,
                // without floor particles for the chest shots.
                nextShooterSpeed = 1f;
                nextShooterHasParticles = true;
                nextShooter = pos == Postion.Right ? shooterFloorRight : shooterFloorLeft;
                anim.SetTrigger(shootFloorParameter);
                yield return new WaitForSeconds(waitBeforeChest);

                if (stopOnElevatorStop && !ElevatorMoving())
                {
                    break;
                }

                nextShooterSpeed = 1f;
                nextShooterHasParticles = false;
                nextShooter = pos == Postion.Right ? shooterChestRight : shooterChestLeft;
                anim.SetTrigger(shootChestParameter);

                nextShooterSpeed = 1f;
                nextShooterHasParticles = false;
                yield return new WaitForSeconds(waitBeforeChest);

                if (stopOnElevatorStop && !ElevatorMoving())
                {
                    break;
                }
                nextShooter = pos == Postion.Right ? shooterChestRight : shooterChestLeft;
                anim.SetTrigger(shootChestParameter);

                yield return new WaitForSeconds(waitBeforeFloor);

                if (stopOnElevatorStop && !ElevatorMoving())
                {
                    break;
                }
            }
        }
    }
}
