using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using DG.Tweening;
using UnityEngine.Events;
using FMODUnity;
using DV.Events;
using Lightbug.CharacterControllerPro.Demo;


/// <summary>
/// Counter jump attack: after landing, leaps to where the last hit came from, slams down with harm,
/// then moves on.
/// </summary>
[AddComponentMenu( "Character/States/TwoFaceHeadUpgradedAttack 2D" )]
public class TwoFaceHeadUpgradedAttack2D : CharacterState
{
  public enum State
  {
    /// <summary>
    /// StartFall waits for ground under gravity; Grounded means the jump routine is running.
    /// </summary>
    StartFall,
    Grounded
  }

  public float jumpTimeToTop = 1.0f;
  public float jumpTimeDown = 0.6f;
  public float jumpHeight = 7f;

  [SerializeField] protected NormalMovementParameters movementParameters;
  [SerializeField] protected CharacterState whenDoneGoTo;
  [SerializeField] protected Harm2D JumpDownHarm;
  [SerializeField] protected Harm2D JumpFallHarm;
  [SerializeField] protected FloatGameEvent hitFreezeEvent;
  [SerializeField] protected ParticleSystem FloorParticles;

  public UnityEvent OnHitFloor;

  [Header( "Sounds" )]
  public EventReference groundHit;

  bool alreadyFell = false;
  NormalMovement2D normalMovement2D;
  GravityProcessor gravityProcessor;
  bool doneWithAttack = false;

  private State currentState;
  private float lastHarmPositionX;

  /*
	 * This is executed when the game session starts just before calling the first Update cycle.
	 */
  protected override void Start()
  {
    base.Start();

    normalMovement2D = GetComponent<NormalMovement2D>();
    gravityProcessor = new GravityProcessor( CharacterActor, movementParameters, this );
  }

  /*
   * Check if there is a transition to activate this state (if this returns true, the state will be enqueued)
   */
  public override void CheckExitTransition()
  {
    if (doneWithAttack)
    {
      characterStateController.EnqueueTransition( whenDoneGoTo );
    }
    else if (alreadyFell)
    {
      // After landing, a further hit takes over until the attack has finished.
      characterStateController.EnqueueTransition<RecieveHit2D>();
    }
  }

  public override bool CheckEnterTransition( CharacterState fromState )
  {
    // Requires the previous state to be RecieveHit2D; entering from any other state throws here.
    lastHarmPositionX = (fromState as RecieveHit2D).getLastHarm().harmingTransform.position.x;

    return true;
  }

  /*
	 * This is executed just after the previous state has ended.
	 */
  public override void EnterBehaviour( float dt, CharacterState fromState )
  {
    characterStateController.Animator.Play( "JumpAttack", 0, 0f );
    CharacterActor.IsKinematic = false;
    doneWithAttack = false;
    currentState = State.StartFall;
    JumpFallHarm.setHarming( false );
    JumpDownHarm.setHarming( false );
    alreadyFell = false;

    // The aerial layer is used during the whole attack and the grounded layer is restored on exit.
    if ( normalMovement2D != null )
    CharacterActor.gameObject.layer = normalMovement2D.AerealLayer;
  }

  /*
	 * This is executed just before exit this state
	 */
  public override void ExitBehaviour( float dt, CharacterState toState )
  {
    StopAllCoroutines();

    JumpFallHarm.setHarming( false );
    JumpDownHarm.setHarming( false );
    CharacterActor.IsKinematic = false;

    if ( normalMovement2D != null )
      CharacterActor.gameObject.layer = normalMovement2D.GroundedLayer;
  }

  /// <summary>
  /// Kinematic so DOTween drives the transform without physics fighting it. Rise takes
  /// jumpTimeToTop, then a linear drop over jumpTimeDown with harm active.
  /// </summary>
  IEnumerator JumpDown()
  {
    CharacterActor.IsKinematic = true;
    CharacterActor.Velocity = Vector3.zero;
    characterStateController.Animator.Play( "Jump", 0, 0f );
    Vector3 destinationPos = CharacterActor.transform.position;
    destinationPos.x = lastHarmPositionX;
    CharacterActor.transform.DOJump(
      destinationPos + Vector3.up * jumpHeight, 1f, 1, jumpTimeToTop
      );

    yield return new WaitForSeconds( jumpTimeToTop );
    
    JumpDownHarm.HarmFor( jumpTimeDown );
    CharacterActor.transform.DOMove( destinationPos, jumpTimeDown )
    .SetEase( Ease.Linear );
    yield return new WaitForSeconds( jumpTimeDown );
    // A short harm pulse on impact, separate from the harm during the fall.
    JumpFallHarm.HarmFor( 0.22f );
    CharacterActor.IsKinematic = false;
    alreadyFell = true;

hitFreezeEvent?.Raise( this, EventScope.Global, -1 );
    FloorParticles.Play();
    groundHit.PlayOneShot( CharacterActor );

    OnHitFloor.Invoke();

    // Hold on the ground before reporting done; in this window a hit can still switch to
    // RecieveHit2D.
    yield return new WaitForSeconds( 0.6f );
    doneWithAttack = true;
  }

  /*
	 * Update cycle. This state is updated every frame just in case this is the leading state.
	 * It is leading the state machine when this sits on top of the state list found in the state controller.
	 */
  public override void UpdateBehaviour( float dt )
  {
    if ( !CharacterActor.IsGrounded && currentState == State.StartFall )
    {
      gravityProcessor.UpdateGravity( dt );
    }
    else if ( CharacterActor.IsGrounded && currentState == State.StartFall )
    {
      StartCoroutine( JumpDown() );
      currentState = State.Grounded;
    }
  }
}
