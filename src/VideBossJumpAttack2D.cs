using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine.Events;
using DG.Tweening;
using Lightbug.CharacterControllerPro.Demo;

/// <summary>
/// Boss leap that lands just short of the player and becomes hittable soon after landing.
/// </summary>
[AddComponentMenu( "Character/States/Vide Jump Attack 2D" )]
public class VideBossJumpAttack2D : CharacterState
{
  [SerializeField] protected float timeToJumpStart = 1;
  [SerializeField] protected float timeToJumpEnd = 1;
  [SerializeField] protected float timeToAttackEnd = 1;
  [SerializeField] protected float jumpHeight = 1;
  [SerializeField] protected float jumpPower = 1;
  [SerializeField, Range( 0, 1 )] protected float upDownRatio = 0.85f;
  [SerializeField] protected NormalMovementParameters movementParameters;
  [SerializeField] protected UnityEvent GroundHit;
  [SerializeField] protected Harm2D JumpHarm;
  [SerializeField] protected CharacterActorRuntimeSet Player;

  bool finished = false;
  bool vulnerable = false;

  /*
	 * This is executed when the game session starts just before calling the first Update cycle.
	 */
  protected override void Start()
  {
    base.Start();
  }

  /// <summary>
  /// The jump section lasts timeToJumpEnd minus timeToJumpStart; the rest of timeToAttackEnd is
  /// spent grounded.
  /// </summary>
  public IEnumerator jumpAttack( Vector3 destination, float heightSize, bool exitGrounded, bool facingRight )
  {
    vulnerable = false;
    CharacterActor.IsKinematic = true;
    CharacterActor.Velocity = Vector2.zero;
    Vector3 destinationPos = destination;
    CharacterActor.Forward = facingRight ? Vector2.right : Vector2.left;
    // Lands 2.5 units before the target on the facing side, so the boss ends beside the player
    // rather than on top of them.
    destinationPos -= CharacterActor.Forward * 2.5f;
    float timeLeft = timeToAttackEnd;

    yield return new WaitForSeconds( timeToJumpStart );
    timeLeft -= timeToJumpStart;

    // E.g. start 1 s, end 2 s, ratio 0.85: 0.85 s rising and 0.15 s falling.
    float timeToTop = (timeToJumpEnd - timeToJumpStart) * upDownRatio;
    float timeDown = (timeToJumpEnd - timeToJumpStart) * (1 - upDownRatio);

    CharacterActor.transform.DOJump(
      destinationPos + Vector3.up * jumpHeight * heightSize, jumpPower, 1, timeToTop, false
      );

    yield return new WaitForSeconds( timeToTop );
    timeLeft -= timeToTop;

    CharacterActor.transform.DOMove( destinationPos, timeDown, false )
    .SetEase( Ease.Linear );

    // Harm lasts 0.3 s past touchdown so the landing itself still hurts.
    JumpHarm.HarmFor( timeDown + 0.3f );

    yield return new WaitForSeconds( timeDown );
    CharacterActor.Velocity = Vector2.zero;
    timeLeft -= timeDown;

    GroundHit.Invoke();

    CharacterActor.Velocity = Vector2.zero;

    yield return new WaitForSeconds( 0.1f );
    vulnerable = true;
    // The 0.1 s before becoming vulnerable is taken from the remaining time; a negative remainder
    // is clamped to zero.
    yield return new WaitForSeconds( Mathf.Max( 0, timeLeft - 0.1f) );

    CharacterActor.Velocity = Vector2.zero;
    if(exitGrounded)
    CharacterActor.ForceGrounded();

    CharacterActor.IsKinematic = false;
    finished = true;
  }
  /*
   * Check if there is a transition to activate this state (if this returns true, the state will be enqueued)
   */
  public override void CheckExitTransition()
  {

    if ( vulnerable )
    {
      // Vulnerable is enqueued before finished, so a hit in the last frame is enqueued first.
      characterStateController.EnqueueTransition<RecieveHit2D>();
    }

    if ( finished )
    {
      characterStateController.EnqueueTransition<BasicEnemyMovement2D>();
    }
  }

  /*
  * Check transition condition: Given a player command or an internal state, this state could be enqueued to a certain state machine.
  */
  public override bool CheckEnterTransition( CharacterState fromState )
  {
    return true;
  }

  /*
	 * This is executed just after the previous state has ended.
	 */
  public override void EnterBehaviour( float dt, CharacterState fromState )
  {
    CharacterActor.Velocity = Vector2.zero;
    finished = false;
    vulnerable = false;
    Vector3 playerPos = Player.getOne().transform.position;
    // Target keeps the boss's own height, so the leap only moves it horizontally.
    playerPos.y = transform.position.y;
    bool facingRight = playerPos.x - transform.position.x > 0;
    StartCoroutine( jumpAttack( playerPos, 1, true, facingRight ) );
  }

  /*
	 * This is executed just before exit this state
	 */
  public override void ExitBehaviour( float dt, CharacterState toState )
  {
    StopAllCoroutines();
    CharacterActor.IsKinematic = false;
    JumpHarm.setHarming( false );
    // Any running tween is killed so an interrupted leap does not keep moving the body.
    CharacterActor.transform.DOKill();
  }


  /*
	 * Update cycle. This state is updated every frame just in case this is the leading state.
	 * It is leading the state machine when this sits on top of the state list found in the state controller.
	 */
  public override void UpdateBehaviour( float dt )
  {
  }
}
