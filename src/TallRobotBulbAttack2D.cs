using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;
using DG.Tweening;
using FMODUnity;
using PowerTools;
using UnityEngine.Events;


/// <summary>
/// Attack state that grows a damaging ball over time, holds it, shrinks it, then hands over to
/// onFinished.
/// </summary>
[AddComponentMenu( "Character/States/TallRobotBulb Attack 2D" )]
public class TallRobotBulbAttack2D : CharacterState
{
  public enum State
  {
    EnablingHarm,
    Harming,
    DisablingHarm,
    Done
  }
  [Space]
  public float activationTime = 0.5f;
  public float deActivationTime = 0.5f;
  [Header("Harm Ball")]
  public float maxSize = 6;
  public float ballSpriteScale = 0.3666666f;
  public float timeToMax = 3;
  public float timeToZero = 1.5f;
  public float timeHarming = 6;
  [SerializeField] protected NormalMovementParameters movementParameters;
  public Harm2D harmBody;
  public ParticleSystem particles;
  public CharacterState onFinished;

  public EventReference attacking;

  public AnimationCurve ballGrow;
  public SimpleSpriteAnimator ballEffect;
  public AnimationCurve ballContract;
  public ParticleSystem ballParticles;
  public SpriteRenderer ballBase;
  public CircleCollider2D ballCollider;

  GravityProcessor gravityProcessor;
  private State currentState;
  private float harmingTime = 0;
  private bool harmingFinished = false;

  protected FMODEventPlayer soundPlayer;
  /// <summary>
  /// Collider radius is half the size, so size works as a diameter; e.g. size 6 gives radius 3 and
  /// 90 particles per second.
  /// </summary>
  void setBallSizeTo(float size){
    ballCollider.radius = size/2;
    ballBase.transform.localScale = Vector2.one*size*ballSpriteScale;

    var em = ballParticles.emission;
    em.rateOverTime = 15*size;
    var sh = ballParticles.shape;
    sh.radius = size;
  }

  /// <summary>
  /// The ball always restarts at size zero, so enabling it never flashes the last size for a frame.
  /// </summary>
  void setBallTo( bool enabled )
  {
    setBallSizeTo(0);
    ballCollider.enabled = enabled;
    ballBase.enabled = enabled;

    if (enabled)
    {
      ballParticles.Play();
    }
    else
    ballParticles.Stop( true, ParticleSystemStopBehavior.StopEmitting );
  }

  /// <summary>
  /// Shows the ball at full size in the editor so maxSize and ballSpriteScale can be tuned
  /// visually; Start hides it at runtime.
  /// </summary>
  private void OnValidate()
  {
    if ( ballBase != null )
    {
      ballBase.transform.localScale = Vector3.one * maxSize * ballSpriteScale;
    }
  }

  protected override void Awake()
  {
    base.Awake();
    soundPlayer = gameObject.GetOrAddComponent<FMODEventPlayer>();
  }

  /*
	 * This is executed when the game session starts just before calling the first Update cycle.
	 */
  protected override void Start()
  {
    base.Start();
    setBallTo(false);
    gravityProcessor = new GravityProcessor( CharacterActor, movementParameters, this );
    particles.Play();
    // Body harm and particles start on from Start and are not turned off by this state except when
    // it exits into death.
    harmBody.Harming = true;
  }

  /*
   * Check if there is a transition to activate this state (if this returns true, the state will be enqueued)
   */
  public override void CheckExitTransition()
  {
    characterStateController.EnqueueTransition<Dead2D>();
    if (currentState == State.Done)
    {
      characterStateController.EnqueueTransition(onFinished);
    }
  }

  /*
  * Check transition condition: Given a player command or an internal state, this state could be enqueued to a certain state machine.
  */

  public override bool CheckEnterTransition( CharacterState fromState )
  {
    // Uses attack.value, so holding attack keeps this state enterable, unlike the press-only
    // checks of the other robot attacks.
    if(CharacterActions.attack.value )
    return true;

    return false;
  }

  /*
	 * This is executed just after the previous state has ended.
	 */
  public override void EnterBehaviour( float dt, CharacterState fromState )
  {
    StartCoroutine( harmActivation() );
    soundPlayer.Play( attacking, CharacterActor.transform );
  }

  /// <summary>
  /// Waits activationTime with the ball hidden, then resets the harm timers and shows the ball at
  /// size zero.
  /// </summary>
  public IEnumerator harmActivation()
  {
    currentState = State.EnablingHarm;
    CharacterActor.Velocity = Vector2.zero;
    ballEffect.PlayDefaultAnim();
    float spent = 0;
        while (spent <= activationTime)
        {
            spent += Time.deltaTime;
            float t = spent / activationTime;
            yield return null;
        }
      harmingTime = 0;
      harmingFinished = false;

      setBallTo(true);

      currentState = State.Harming;
  }

  /*
	 * This is executed just before exit this state
	 */
  public override void ExitBehaviour( float dt, CharacterState toState )
  {
    // The ball is hidden on any exit, but body particles stop only when exiting into death.
    base.ExitBehaviour(dt, toState);
    StopAllCoroutines();
    currentState = State.Done;
    soundPlayer.Stop( attacking );
    setBallTo(false);

    if(toState is Dead2D)
    {
      particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }
  }

  /*
	 * Update cycle. This state is updated every frame just in case this is the leading state.
	 * It is leading the state machine when this sits on top of the state list found in the state controller.
	 */
  public override void UpdateBehaviour( float dt )
  {
    gravityProcessor.UpdateGravity( dt );

    if (currentState == State.Harming )
    {
      if(!harmingFinished)
      {
        // Growth uses timeToMax while the hold lasts timeHarming; with defaults 3 and 6 the ball
        // reaches full size halfway and holds at the curve end.
        if(harmingTime < timeHarming)
        {
          harmingTime += dt;
          float t = Mathf.Clamp01(harmingTime/timeToMax);
          setBallSizeTo(ballGrow.Evaluate(t) * maxSize);
        }
        else
        {
          harmingFinished = true;
        }
      }
      else
      {
        // Clamping to timeToZero makes shrinking start from at most timeToZero; e.g. 6 drops to
        // 1.5, so contraction lasts 1.5 s however long the hold was.
        harmingTime = Mathf.Clamp (harmingTime-dt, 0, timeToZero);
        float t = Mathf.Clamp01(harmingTime/timeToZero);

        setBallSizeTo(
          ballContract.Evaluate(t) * maxSize
        );
      }

      // The exact zero check works because the clamp lands on 0. Deactivation starts once and
      // moves the state out of Harming.
      if(harmingTime == 0)
      {
        StartCoroutine(harmDeActivation());
      }

      CharacterActor.PlanarVelocity = Vector2.zero;
    }
  }

  /// <summary>
  /// Hides the ball, fires the animator's Exit trigger, and waits deActivationTime before reporting
  /// Done.
  /// </summary>
  IEnumerator harmDeActivation()
  {
    setBallTo(false);
    currentState = State.DisablingHarm;
    CharacterActor.Velocity = Vector2.zero;
    characterStateController.Animator.SetTrigger("Exit");
  
        float spent = 0;
        while (spent <= deActivationTime)
        {
            spent += Time.deltaTime;
            float t = spent / deActivationTime;
            yield return null;
        }

      harmingTime = 0;
    

    currentState = State.Done;
  }
}
