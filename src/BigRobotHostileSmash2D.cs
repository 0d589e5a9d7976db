/*
 * Runs a big robot enemy's timed arm-smash attack as a character state. The state is entered on
 * the frame the jump action starts. EnterBehaviour then starts attackCoroutine, which raises the
 * arms, swings them down, raises SmashGround, launches two electricity balls, brings the arms back
 * and finally marks the attack Done. CheckExitTransition polls every frame: a hit on the top glass
 * leaves for BigRobotHostileHarmed2D, and Done leaves for BasicEnemyMovement2D. ExitBehaviour
 * stops the coroutine and turns off harm, particles and sound, so an interrupted attack leaves
 * nothing running.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using DG.Tweening;
using Lightbug.Utilities;

[AddComponentMenu("Character/States/BigRobotHostile Smash 2D")]
public class BigRobotHostileSmash2D : CharacterState
{    

    /// <summary>
    /// Used only to build the gravity processor in Start.
    /// </summary>
    [SerializeField]
    protected NormalMovementParameters movementParameters;

    //Balls pathing
    public List<Transform> pathRight;
    public List<Transform> pathLeft;
    public DV.Events.VoidGameEvent SmashGround;

    [Space]

    // Arms
    public GameObject LeftArm;
    public GameObject RightArm;

    //Elctricicty balls
    public DV.Utils.PrefabPoolReference electricityPool;
    public ParticleSystem LeftArmElectricity;
    public ParticleSystem RightArmElectricity;
    public Harm2D LeftArmElectricityHarm;
    public Harm2D RightArmElectricityHarm;

    public BigRobotGlass TopGlass;

    [Space]
    public float anticipationTime = 2f;
    public float attackTime = 0.5f;
    public float returnTime = 2f;
    public float TimeUp = .5f;
    public float TimeDown = 1f;

    public float electricitySpeed = 10f;

    public enum State
    {
        Anticipating,
        Attacking,
        Returning,
        Done
    }


    /// <summary>
    /// Captured in Start and restored at the start of every attack, so each swing begins from the
    /// same arm pose.
    /// </summary>
    private Vector3 leftArmStartPos;
    private Vector3 rightArmStartPos;

    private GravityProcessor gravityProcessor;

    /// <summary>
    /// Advanced only by attackCoroutine and ExitBehaviour; CheckExitTransition watches for Done.
    /// </summary>
    private State currentState;


    [Space]
    public EventReference attacking;
    protected FMODEventPlayer soundPlayer;

    protected override void Awake()
    {
        base.Awake();
        // Reuses an existing player on this object if there is one.
        soundPlayer = gameObject.GetOrAddComponent<FMODEventPlayer>();
    }

    protected override void Start()
    {
        base.Start();

        // Must exist before the first UpdateBehaviour, which calls it every frame.
        gravityProcessor = new GravityProcessor(CharacterActor, movementParameters, this);

        leftArmStartPos = LeftArm.transform.localPosition;
        rightArmStartPos = RightArm.transform.localPosition;


        // The arms deal no damage until the anticipation phase of an attack switches them on.
        LeftArmElectricityHarm.Harming = false;
        RightArmElectricityHarm.Harming = false;
    }

    /// <summary>
    /// Takes two balls from the pool, gives each its own path and points each at the other through
    /// collidesWith.
    /// </summary>
    void launchBalls()
    {
        DV.Utils.PrefabPool pool = electricityPool.getPrefabPool();
        ElectricityBall newRight = pool.GetPrefab<ElectricityBall>(true);
        ElectricityBall newLeft = pool.GetPrefab<ElectricityBall>(true);
        newRight.path = pathRight;
        newLeft.path = pathLeft;
        newRight.collidesWith = newLeft;
        newLeft.collidesWith = newRight;
        // For an actor at (10, 0, 0), the right ball starts at (12, 0, 0) and the left ball at (8,
        // 0, 0).
        newRight.transform.position = CharacterActor.Position + Vector3.right*2f;
        newLeft.transform.position = CharacterActor.Position - Vector3.right*2f;
    }

    public override void CheckExitTransition()
    {
        // The glass check runs first, so a hit interrupts the attack even on the frame it reaches
        // Done.
        if (TopGlass.currentState == BigRobotGlass.State.RecievingHit)
        {
            CharacterStateController.EnqueueTransition<BigRobotHostileHarmed2D>();
            return;
        }

        if (currentState == State.Done)
        {
            CharacterStateController.EnqueueTransition<BasicEnemyMovement2D>();
        }
    }

    public override bool CheckEnterTransition(CharacterState fromState)
    {
        CharacterActions _characterActions = CharacterActions;
        // Only the frame the jump action starts counts; holding it does not re-enter the state.
        if (_characterActions.jump.Started)
        {
            return true;
        }

        return false;
    }

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {   
        StartCoroutine(attackCoroutine());
    }

    /// <summary>
    /// With the default timings the attack lasts 2 + 0.5 + 0.5 + 1 + 2 = 6 seconds.
    /// </summary>
    public IEnumerator attackCoroutine()
    {
        currentState = State.Anticipating;

        CharacterActor.Velocity = Vector2.zero;

        // The rotations below are relative, so the pose is reset and old tweens are killed first;
        // otherwise an interrupted attack would add its leftover angle to the new one.
        LeftArm.transform.localPosition = leftArmStartPos;
        RightArm.transform.localPosition = rightArmStartPos;
        LeftArm.transform.localRotation = Quaternion.Euler(Vector3.zero);
        RightArm.transform.localRotation = Quaternion.Euler(Vector3.zero);

        LeftArm.transform.DOKill();
        RightArm.transform.DOKill();

        // The wind-up turns the left arm by -45 and the right by +45 degrees; the swing then adds
        // +65 and -65, which leaves them at +20 and -20.
        LeftArm.transform.DOLocalRotate(new Vector3(0, 0, -45), anticipationTime).SetRelative().SetEase(Ease.OutQuad);
        RightArm.transform.DOLocalRotate(new Vector3(0, 0, 45), anticipationTime).SetRelative().SetEase(Ease.OutQuad);

        LeftArmElectricityHarm.Harming = true;
        RightArmElectricityHarm.Harming = true;
        LeftArmElectricity.Play();
        RightArmElectricity.Play();
        soundPlayer.Play(attacking, CharacterActor.transform);

        // Waits TimeUp past the end of the wind-up tween, holding the raised pose.
        yield return new WaitForSeconds(anticipationTime + TimeUp);

        currentState = State.Attacking;

        LeftArm.transform.DOKill();
        RightArm.transform.DOKill();

        LeftArm.transform.DOLocalRotate(new Vector3(0, 0, 65), attackTime).SetRelative().SetEase(Ease.Linear);
        RightArm.transform.DOLocalRotate(new Vector3(0, 0, -65), attackTime).SetRelative().SetEase(Ease.Linear);

        yield return new WaitForSeconds(attackTime);

        // Fires once the swing tween has had its full attackTime.
        SmashGround.Raise(this);
        launchBalls();

        yield return new WaitForSeconds(TimeDown);

        LeftArm.transform.DOKill();
        RightArm.transform.DOKill();

        // Absolute, not relative, so the arms return to zero whatever angle they ended at.
        LeftArm.transform.DOLocalRotate(Vector3.zero, returnTime).SetEase(Ease.OutQuad);
        RightArm.transform.DOLocalRotate(Vector3.zero, returnTime).SetEase(Ease.OutQuad);
        currentState = State.Returning;

        // Damage and particles stop as the arms start returning, not when the state reaches Done.
        LeftArmElectricityHarm.Harming = false;
        RightArmElectricityHarm.Harming = false;
        LeftArmElectricity.Stop();
        RightArmElectricity.Stop();


        yield return new WaitForSeconds(returnTime);
        currentState = State.Done;
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        base.ExitBehaviour(dt, toState);
        // Stops attackCoroutine mid-phase; arm positions are restored at the next attack's start.
        StopAllCoroutines();

        LeftArm.transform.DOKill();
        RightArm.transform.DOKill();

        LeftArm.transform.localRotation = Quaternion.Euler(Vector3.zero);
        RightArm.transform.localRotation = Quaternion.Euler(Vector3.zero);

        LeftArmElectricityHarm.Harming = false;
        RightArmElectricityHarm.Harming = false;
        LeftArmElectricity.Stop();
        RightArmElectricity.Stop();
        currentState = State.Done;
        soundPlayer.Stop(attacking);
    }

    public override void UpdateBehaviour(float dt)
    {
        // Gravity keeps acting throughout the attack; velocity is zeroed only when the attack
        // starts.
        gravityProcessor.UpdateGravity(dt);
    }
}
