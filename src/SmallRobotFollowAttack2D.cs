using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;
using FMODUnity;
using DG.Tweening;
using DV.SpriteToolkit;
using DV.Events;

/// <summary>
/// Attack state that charges spikes on the first attack press and discharges them on the next
/// press, blocking movement while each transition runs.
/// </summary>
[AddComponentMenu( "Character/States/SmallRobotFollow Attack2D" )]
public class SmallRobotFollowAttack2D : NormalMovement2D
{
  public Harm2D harmBody;
  public VoidGameEvent anticipationDone;
  [Header( "Visuals" )]
  public SpriteToolkitReference toolkitReference;
  public SpriteToolkit HarmingToolkit;
  public ParticleSystem particles;

  [Header( "Sounds" )]
  public EventReference loading;
  /// <summary>
  /// Spikes harm only in Ready; the walk back to the basic movement state is enqueued only once
  /// Done.
  /// </summary>
  public enum State
  {
    EnablingHarm,
    Ready,
    DisablingHarm,
    Done
  }
  public float activationTime = 0.5f;
  private State currentState;

  /*
	 * This is executed when the game session starts just before calling the first Update cycle.
	 */
  protected override void Start()
  {
    base.Start();
    toolkitReference.Component = null;
    particles.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
  }

  /*
  * Check if there is a transition to activate this state (if this returns true, the state will be enqueued)
  */
  public override void CheckExitTransition()
  {
    // Death is enqueued every check so it can interrupt the attack at any phase.
    characterStateController.EnqueueTransition<Dead2D>();

    if (currentState == State.Done)
    {
      characterStateController.EnqueueTransition<BasicEnemyMovement2D>();
    }
  }

  /*
  * Check transition condition: Given a player command or an internal state, this state could be enqueued to a certain state machine.
  */

  public override bool CheckEnterTransition( CharacterState fromState )
  {
    var actions = CharacterActions;

    if(actions.attack.Started )
    return true;

    return false;
  }

  /*
  * This is executed just after the previous state has ended.
  */
  protected override void PostEnterBehaviour( float dt, CharacterState fromState )
  {
    toolkitReference.Component = null;
    particles.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
    // The sprite toolkit and particles are reset first so a second entry never starts from the
    // last attack's colour or leftover particles.
    StartCoroutine(spikeActivation());
  }

  /// <summary>
  /// Fades the harmful colour back out over activationTime, then switches harm off. Harm stays on
  /// during the fade, so the spikes still hurt while discharging.
  /// </summary>
  IEnumerator spikeDeActivation()
  {
    toolkitReference.Component = HarmingToolkit;
    currentState = State.DisablingHarm;
    movementBlock = MovementBlock.allBlocked;
    particles.Stop( true, ParticleSystemStopBehavior.StopEmitting );

    float spent = 0;
    // Uses <= so the last frame may overshoot; t can pass 1, making 1-t slightly negative, and the
    // ease is given that value as it stands.
    while( spent <= activationTime )
    {
      spent += Time.deltaTime;
      float t = spent / activationTime;
      setContributionTo( EasingFunction.EaseOutQuad( 0, 1, 1-t ) );
      yield return null;
    }

    // The same event is raised after both charging and discharging, so listeners cannot tell the
    // two apart from the event alone.
    anticipationDone?.Raise( this, EventScope.Self, this.gameObject );
    harmBody.Harming = false;
    currentState = State.Done;
    movementBlock = MovementBlock.allAllowed;
  }

  /// <summary>
  /// colorReplacement is copied out, changed and written back because assigning a field on the
  /// returned copy would not reach the toolkit.
  /// </summary>
  void setContributionTo(float amount){
    
    ColorReplacement ctemp = HarmingToolkit.colorReplacement;
    ctemp.Contribution = amount;
    HarmingToolkit.colorReplacement = ctemp;
  }

  /// <summary>
  /// Charges the spikes: the enemy is stopped and blocked, the colour eases in, and harm only turns
  /// on after the full activationTime.
  /// </summary>
  IEnumerator spikeActivation()
  {
    toolkitReference.Component = HarmingToolkit;
    particles.Play();

    currentState = State.EnablingHarm;
    movementBlock = MovementBlock.allBlocked;
    CharacterActor.Velocity = Vector2.zero;
    soundPlayer.Play( loading, transform );
    float spent = 0;
        while (spent <= activationTime)
        {
            spent += Time.deltaTime;
            float t = spent / activationTime;
            setContributionTo( EasingFunction.EaseInQuad( 0, 1, t ) );

            yield return null;
        }

    // The loading sound is stopped here and again on exit, so an interrupted charge does not leave
    // it looping.
    soundPlayer.Stop( loading );
    anticipationDone?.Raise( this, EventScope.Self, this.gameObject );
    harmBody.Harming = true;
    currentState = State.Ready;
    movementBlock = MovementBlock.allAllowed;
  }

  /*
  * This is executed just before exit this state
  */
  public override void ExitBehaviour( float dt, CharacterState toState )
  {
    base.ExitBehaviour( dt, toState );
    // Coroutines are stopped before harm is cleared so a running charge cannot turn harm back on
    // after exit.
    StopAllCoroutines();
    soundPlayer.Stop( loading );

    harmBody.Harming = false;

    toolkitReference.Component = null;
    particles.Stop( true, ParticleSystemStopBehavior.StopEmitting );
    currentState = State.Done;
  }

  /*
	 * Update routine executed after the character's planar and vertical velocities are computed.
	 */
  public override void PostUpdateBehaviour( float dt )
  {
    base.PostUpdateBehaviour( dt );
    // Only Ready reacts to a press; presses during charging or discharging are ignored, and the
    // charge press cannot be seen here as a discharge press.
    if (currentState == State.Ready)
    {
      var actions = CharacterActions;

      if (actions.attack.Started)
      StartCoroutine(spikeDeActivation());
    }
  }

  /*
	 * This method provokes that the parameter found in the movement parameters are substituted by the actual state parameters in the animator controller.
	 */
  public override void UpdateAnimatorParamaters()
  {
    characterStateController.Animator.SetBool( movementParameters.groundedParameter, CharacterActor.IsGrounded );
    characterStateController.Animator.SetBool( movementParameters.stableParameter, CharacterActor.IsStable );
    characterStateController.Animator.SetFloat( movementParameters.verticalSpeedParameter, CharacterActor.LocalVelocity.y );
    characterStateController.Animator.SetFloat( movementParameters.planarSpeedParameter, CharacterActor.PlanarVelocity.magnitude );
    characterStateController.Animator.SetFloat( movementParameters.horizontalAxisParameter, CharacterActions.movement.value.x );
    characterStateController.Animator.SetFloat( movementParameters.verticalAxisParameter, CharacterActions.movement.value.y );
    characterStateController.Animator.SetFloat( movementParameters.heightParameter, CharacterActor.BodySize.y );
  }
}
