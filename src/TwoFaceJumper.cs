/*
 * Drives a boss through scripted attack stages made of jumps, floor slams and projectile volleys.
 * StartChase launches one of three stage coroutines; each stage sets currentState to Jumping or
 * Shooting, fires an animator trigger, then waits until the state changes. Animation events call
 * back into onJumpMoment, onShootMoment and onDoneShooting, which run the tweened jump or fire the
 * queued shooters and usually set the state back to Idle, which releases the waiting stage. The
 * player's height relative to two detection centers picks a zone that gates and aims some attacks.
 * Die stops every coroutine and pins the state at Dead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using DV.Events;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class TwoFaceJumper : MonoBehaviour
{
    [Header("Detection")]
    public Transform DetectionUpCenter;
    public Transform DetectionDownCenter;
    public BoxCollider2D CloseArea;
    public float UpHeight = 2;
    public float DownHeight = 2;
    public float JumpLength = 4;

    [Header("Shooters")]
    public ProjectileShooter shooterUpLeft;
    public ProjectileShooter shooterUpRight;
    public ProjectileShooter shooterDownRight;
    public ProjectileShooter shooterDownLeft;

    [Header("Harms")]
    public Harm2D FloorHarm;
    public Harm2D HarmDown;
    public Harm2D BodyHarm;
    public Harm2D HarmDownLeft;
    public Harm2D HarmDownRight;

    public Transform RightLimit;
    public Transform LeftLimit;

    public enum DetectionZone { UpLeft, DownLeft, UpRight, DownRight, Down, Up, Close, None };
    public enum State { Idle, Jumping, Shooting, Dead };

    [Header("References")]
    public Rigidbody2D body;
    public BreakableMultihit BreakableFloor;
    public ParticleSystem FloorHarmParticles;
    public ParticleSystem FloorFallDust;
    public CinemachineImpulseSource ShakeFloor;
    public Animator animator;

    public AnimationGameEvent DoneShooting;
    public AnimationGameEvent ShootMoment;
    public AnimationGameEvent JumpMoment;

    public CharacterActorRuntimeSet Players;
    /// <summary>
    /// Looked up through the runtime set on every access rather than cached; PlayerDetection treats
    /// a null result as no player.
    /// </summary>
    private CharacterActor player => Players.getOne();

    public CharacterSoundEffect characterSoundEffects;

    [Header("Sound")]
    public EventReference ShootUpPrepare;
    public EventReference ShootUp;
    public EventReference ShootDownPrepare;
    public EventReference ShootDown;

    public EventReference JumpPrepare;
    public EventReference JumpRise;
    public EventReference JumpFall;
    public EventReference JumpFlyStart;
    public EventReference JumpFlyEnd;
    public EventReference JumpLand;

    public EventReference FallStart;
    public EventReference FallLand;

    [Header("Events")]
    public UnityEvent OnHitGround;

    /// <summary>
    /// Parameter names are hashed once per class, so each SetTrigger call passes an int instead of
    /// a string.
    /// </summary>
    private static int planarSpeedParameter = Animator.StringToHash("PlanarSpeed");
    private static int horizontalAxisParameter = Animator.StringToHash("HorizontalAxis");
    private static int shootUpParameter = Animator.StringToHash("ShootUp");
    private static int shootDownParameter = Animator.StringToHash("ShootDown");
    private static int jumpUpParameter = Animator.StringToHash("JumpUp");
    private static int jumpDownParameter = Animator.StringToHash("JumpDown");
    private static int fallingParameter = Animator.StringToHash("Falling");
    private static int dieParameter = Animator.StringToHash("Die");

    /// <summary>
    /// Handshake between the stage coroutines and the animation-event handlers: a stage sets
    /// Jumping or Shooting and waits, and a handler sets Idle when the move ends.
    /// </summary>
    public State currentState;
    /// <summary>
    /// Written by a stage just before the JumpUp trigger, and read later by JumpToDestination when
    /// the JumpMoment event arrives.
    /// </summary>
    private Vector3 jumpDestination;
    
    /// <summary>
    /// Filled by Shoot and read by onShootMoment, which fires these shooters and picks the up or
    /// down shot sound.
    /// </summary>
    private bool nextShootisUp = false;
    List<ProjectileShooter> nextShooters = new List<ProjectileShooter>();
    
    protected void Awake()
    {
        currentState = State.Idle;
        // The handlers return true after handling the event.
        DoneShooting.AddListener(this.gameObject, onDoneShooting);
        ShootMoment.AddListener(this.gameObject, onShootMoment);
        JumpMoment.AddListener(this.gameObject, onJumpMoment);
    }

    private void Start()
    {

    }

    private bool onShootMoment(Context ctx, AnimationEvent e)
    {
        // Animation shoot events arriving outside a volley fire nothing. The shot sound plays once
        // per queued shooter, so the Up and Down volleys play it twice.
        if (currentState == State.Shooting)
        {
            for (int i = 0; i < nextShooters.Count; i++)
            {
                nextShooters[i].Shoot();
                if (nextShootisUp)
                {
                    ShootUp.PlayOneShot(transform);
                } else
                {
                    ShootDown.PlayOneShot(transform);
                }
            }
        }
        return true;
    }

    private bool onJumpMoment(Context ctx, AnimationEvent e)
    {
        // The tween only starts when a stage has asked for a jump, so a stray JumpMoment event
        // does not move the boss.
        if (currentState == State.Jumping)
        {
            StartCoroutine(JumpToDestination());
        }
        return true;
    }

    private IEnumerator JumpToDestination()
    {
        float Jump_Duration = 1f;
        // The boss arcs over 1 second to a point 4 units above the landing spot, then drops
        // straight down those 4 units in 0.3 seconds.
        transform.DOJump(jumpDestination + Vector3.up * 4f, 1f, 1, Jump_Duration);
        JumpRise.PlayOneShot(transform);
        yield return new WaitForSeconds(Jump_Duration);
        animator.SetTrigger(jumpDownParameter);
        JumpFall.PlayOneShot(transform);
        // The downward harm is active only during the drop and is switched off after the slam.
        HarmDown.setHarming(true);
        // Side harms pulse when the landing point lies past a limit. For example, with RightLimit
        // at x=10 and a destination at x=12, HarmDownRight harms for 0.3 seconds.
        if (RightLimit != null && jumpDestination.x > RightLimit.position.x)
        {
            HarmDownRight.HarmFor(0.3f);
        }

        if (LeftLimit != null && jumpDestination.x < LeftLimit.position.x)
        {
            HarmDownLeft.HarmFor(0.3f);
        }

        transform.DOMove(jumpDestination, 0.3f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.3f);
        FloorSlam();

        var fusted = false;
        // The floor is hit only when the boss lands within half a jump length of its center, so
        // within 2 units when JumpLength is 4.
        if (BreakableFloor != null && Vector3.Distance(BreakableFloor.transform.position, transform.position) < JumpLength / 2)
        {
            BreakableFloor.Hit();
            // If this hit breaks the floor, the boss sinks 20 units over 1.2 seconds. The flag
            // keeps the state at Jumping, so a stage waiting on JumpFinished stays blocked.
            if (BreakableFloor.IsBroken)
            {
                animator.SetTrigger(fallingParameter);
                transform.DOMove(jumpDestination + Vector3.down * 20, 1.2f).SetEase(Ease.Linear);
                fusted = true;
            }
        }

        HarmDown.setHarming(false);

        if (!fusted)
        {
            // After a normal landing the state stays Jumping for one more second, so the stage's
            // next move waits out this recovery.
            yield return new WaitForSeconds(1);
            currentState = State.Idle;
        }
        else
        {
            HarmDownLeft.setHarming(false);
            HarmDownRight.setHarming(false);
            BodyHarm.setHarming(false);
        }
        
    }

    /// <summary>
    /// The harm pulse, its particles and the camera shake need FloorHarm to be assigned, while the
    /// dust and OnHitGround run in every case. StageOne passes false so that FallLand can play
    /// instead of JumpLand.
    /// </summary>
    private void FloorSlam(bool playSound = true)
    {
        if (FloorHarm != null)
        {
            FloorHarm.HarmFor(0.1f);
            FloorHarmParticles?.Play();
            ShakeFloor?.GenerateImpulse();
        }

        FloorFallDust?.Play();
        OnHitGround.Invoke();
        if (playSound)
        {
            JumpLand.PlayOneShot(transform);
        }
    }

    private bool onDoneShooting(Context ctx, AnimationEvent e)
    {
        // Guards against an animation event that arrives after Die.
        if (currentState != State.Dead)
        {
            currentState = State.Idle;
        }
        return true;
    }

    /// <summary>
    /// The up band is tested first, so a player inside both bands counts as up. Both bands take
    /// left or right from the up center's x. For example, with the up center at y=5, UpHeight 2 and
    /// the player's center at y=6, the gap is 1, which is less than 2, so the player is in an up
    /// zone. This property never returns Up, Down or Close.
    /// </summary>
    private DetectionZone PlayerDetection
    {
        get
        {
            if (player == null)
            {
                return DetectionZone.None;
            }

            Vector3 upCenter = DetectionUpCenter.position;

            if (Math.Abs(upCenter.y - player.Center.y) < UpHeight)
            {
                if (upCenter.x < player.Position.x)
                {
                    return DetectionZone.UpRight;
                }
                else
                {
                    return DetectionZone.UpLeft;
                }
            }

            if (Math.Abs(DetectionDownCenter.position.y - player.Center.y) < DownHeight)
            {
                if (upCenter.x < player.Position.x)
                {
                    return DetectionZone.DownRight;
                }
                else
                {
                    return DetectionZone.DownLeft;
                }
            }


            return DetectionZone.None;

        }
    }

    /// <summary>
    /// This and JumpFinished serve as WaitUntil predicates, which are polled each frame.
    /// </summary>
    private bool ShootingFinished()
    {
        return currentState != State.Shooting;
    }

    private bool PlayerDetected()
    {
        return PlayerDetection != DetectionZone.None;
    }

    private bool JumpFinished()
    {
        return currentState != State.Jumping;
    }

    /// <summary>
    /// Values of i other than 1, 2 or 3 start no stage but still enable the sound effects.
    /// </summary>
    public void StartChase(int i)
    {
        if (characterSoundEffects != null)
        {
            characterSoundEffects.enabled = true;
        }
        if ( i == 1)
        {
            StartCoroutine(StageOne());
        }
        if (i == 2)
        {
            StartCoroutine(StageTwo());
        }
        if (i == 3)
        {
            StartCoroutine(StageThree());
        }
    }

    /// <summary>
    /// When zone is None, the shot aims at the player's current zone. The switch has no case for
    /// None or Close, so nextShooters is then left empty, yet the state still becomes Shooting
    /// until DoneShooting arrives.
    /// </summary>
    private IEnumerator Shoot(DetectionZone zone = DetectionZone.None)
    {
        DetectionZone shootDirection = zone;
        if (shootDirection == DetectionZone.None)
        {
            shootDirection = PlayerDetection;
        }
        // Cleared on every volley so that shooters from the previous volley do not fire again.
        nextShooters.Clear();
        switch (shootDirection)
        {
            case DetectionZone.UpLeft:
                nextShooters.Add(shooterUpLeft);
                ShootUpPrepare.PlayOneShot(transform);
                nextShootisUp = true;
                animator.SetTrigger(shootUpParameter);
                break;
            case DetectionZone.UpRight:
                nextShooters.Add(shooterUpRight);
                ShootUpPrepare.PlayOneShot(transform);
                nextShootisUp = true;
                animator.SetTrigger(shootUpParameter);
                break;
            case DetectionZone.DownLeft:
                nextShooters.Add(shooterDownLeft);
                ShootDownPrepare.PlayOneShot(transform);
                nextShootisUp = false;
                animator.SetTrigger(shootDownParameter);
                break;
            case DetectionZone.DownRight:
                nextShooters.Add(shooterDownRight);
                ShootDownPrepare.PlayOneShot(transform);
                nextShootisUp = false;
                animator.SetTrigger(shootDownParameter);
                break;
            case DetectionZone.Down:
                nextShooters.Add(shooterDownLeft);
                nextShooters.Add(shooterDownRight);
                ShootDownPrepare.PlayOneShot(transform);
                nextShootisUp = false;
                animator.SetTrigger(shootDownParameter);
                break;
            case DetectionZone.Up:
                nextShooters.Add(shooterUpLeft);
                nextShooters.Add(shooterUpRight);
                ShootUpPrepare.PlayOneShot(transform);
                nextShootisUp = true;
                animator.SetTrigger(shootUpParameter);
                break;
        }
        currentState = State.Shooting;
        yield return new WaitUntil(ShootingFinished);
    }

    /// <summary>
    /// Makes four jumps to the right, each JumpLength long, without waiting for the player. Each
    /// destination is measured from the current position, so starting at x=0 with JumpLength 4 the
    /// landings are at 4, 8, 12 and 16.
    /// </summary>
    private IEnumerator StageTwo()
    {
        WaitUntil detectPlayer = new WaitUntil(PlayerDetected);
        WaitUntil jumpFinish = new WaitUntil(JumpFinished);

        int Jump_Count = 4;
        float jumpDistance = JumpLength;

        currentState = State.Idle;
        
        while (Jump_Count > 0)
        {
            int t = Jump_Count--;
            Vector2 direction = Vector2.right * jumpDistance;

            jumpDestination = transform.position + (Vector3)direction;

            currentState = State.Jumping;
            animator.SetTrigger(jumpUpParameter);
            JumpPrepare.PlayOneShot(transform);
           
            yield return jumpFinish;
        }
        
        currentState = State.Idle;
    }

    /// <summary>
    /// Slams 17 units down onto the floor, then repeats a cycle: wait for the player, fire down, up
    /// and down volleys, then make two jumps toward the player's side.
    /// </summary>
    private IEnumerator StageThree()
    {
        WaitUntil detectPlayer = new WaitUntil(PlayerDetected);
        WaitUntil jumpFinish = new WaitUntil(JumpFinished);

        // Start falling to the floor
        animator.SetTrigger(jumpDownParameter);
        transform.DOMove(transform.position + Vector3.down * 17f, 0.35f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.35f);
        BreakableFloor.Hit();
        JumpLand.PlayOneShot(transform);
        ShakeFloor?.GenerateImpulse();

        while (currentState != State.Dead)
        {
            currentState = State.Idle;
            yield return detectPlayer;
            yield return Shoot(DetectionZone.Down);
            yield return Shoot(DetectionZone.Up);
            yield return Shoot(DetectionZone.Down);

            int Jump_Count = 2;
            while (Jump_Count > 0)
            {
                Jump_Count--;
                currentState = State.Idle;
                yield return detectPlayer;

                Vector2 direction = Vector2.right * JumpLength;
                // The jump goes left when the player is left of the boss, and right otherwise,
                // including when they share the same x.
                if (player.Position.x < transform.position.x)
                {
                    direction = -direction;
                }

                jumpDestination = transform.position + (Vector3)direction;

                currentState = State.Jumping;
                animator.SetTrigger(jumpUpParameter);
                JumpPrepare.PlayOneShot(transform);

                yield return jumpFinish;
            }
        }
    }

    /// <summary>
    /// The intro drop covers 17 units in 0.6 seconds. The JumpDown trigger fires 0.15 seconds
    /// before touchdown so the landing pose matches the slam. After a one-second pause the boss
    /// jumps in place, since the destination is its current position, and then the cycle begins.
    /// </summary>
    private IEnumerator StageOne()
    {
        WaitUntil playerDetected = new WaitUntil(PlayerDetected);
        WaitUntil jumpFinished = new WaitUntil(JumpFinished);

        currentState = State.Idle;
        float t = 0.6f;
        animator.SetTrigger(fallingParameter);
        // Start falling to the floor
        transform.DOMove(transform.position + Vector3.down * 17f, t).SetEase(Ease.Linear);
        FallStart.PlayOneShot(transform);

        yield return new WaitForSeconds(t - 0.15f);
        animator.SetTrigger(jumpDownParameter);
        yield return new WaitForSeconds(0.15f);
        FloorSlam(false);
        FallLand.PlayOneShot(transform);

        yield return new WaitForSeconds(1f);
        

        jumpDestination = transform.position;
        currentState = State.Jumping;
        animator.SetTrigger(jumpUpParameter);
        JumpPrepare.PlayOneShot(transform);
        yield return jumpFinished;
        // Start attack cycle

        int Jump_Count = 2;
        // The first two jumps go left; after that the sign flips and the count becomes 3 on each
        // pass. With JumpLength 4 from x=0, the landings are -4 and -8, then -4, 0 and 4, then 0,
        // -4 and -8.
        float jumpDirection = -JumpLength;

        // The volley side alternates on each cycle, starting on the right, and does not depend on
        // where the player is.
        bool toRight = true;

        while (currentState != State.Dead)
        {
            currentState = State.Idle;
            while (Jump_Count > 0)
            {
                int t2 = Jump_Count--;
                yield return playerDetected;

                Vector2 direction = Vector2.right * jumpDirection;

                jumpDestination = transform.position + (Vector3)direction;

                currentState = State.Jumping;
                animator.SetTrigger(jumpUpParameter);
                JumpPrepare.PlayOneShot(transform);
                yield return jumpFinished;
            }
            jumpDirection = -jumpDirection;
            Jump_Count = 3;
            // Before the two volleys the boss waits for the player and pauses 0.3 seconds.
            yield return playerDetected;
            yield return new WaitForSeconds(0.3f);
            yield return Shoot(toRight ? DetectionZone.DownRight : DetectionZone.DownLeft);
            yield return new WaitForSeconds(0.3f);
            yield return Shoot(toRight ? DetectionZone.UpRight : DetectionZone.UpLeft);
            yield return new WaitForSeconds(1f);
            toRight = !toRight;
        }
    }

    public void Die()
    {
        // Stops the stage and any running JumpToDestination. DOTween tweens that have already
        // started are not coroutines and are not stopped here.
        StopAllCoroutines();
        currentState = State.Dead;
        animator.SetTrigger(dieParameter);
    }

    /// <summary>
    /// Calls the virtual hook once per physics step; the base method is empty, so only an override
    /// changes anything.
    /// </summary>
    private void FixedUpdate()
    {
        UpdateAnimatorParamaters();
    }

    public virtual void UpdateAnimatorParamaters()
    {
        
    }
}
