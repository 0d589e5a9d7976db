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
/// Attack state that vents steam and harms while attack is held, then cools down on release.
/// </summary>
[AddComponentMenu( "Character/States/TallRobotSteam Attack2D" )]
public class TallRobotSteamAttack2D : NormalMovement2D
{
  public Harm2D harmBody;
  public Vapor vapor;

  [Header( "Visuals" )]
  public SpriteToolkitReference toolkitReference;
  public SpriteToolkitProfile HarmingProfile;
  public ParticleSystem particles;
  public enum State
  {
    EnablingHarm,
    Harming,
    DisablingHarm,
    Done
  }
  public float activationTime = 0.5f;
  public float deActivationTime = 0.5f;
  private State currentState;

  /*
	 * This is executed when the game session starts just before calling the first Update cycle.
	 */
  protected override void Start()
  {
    base.Start();
    toolkitReference.ToolkitProfile = null;
    particles.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
  }

  /*
  * Check if there is a transition to activate this state (if this returns true, the state will be enqueued)
  */
  public override void CheckExitTransition()
  {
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
    // Movement is blocked on entry and stays blocked until the steam has fully come on.
    toolkitReference.ToolkitProfile = null;
    movementBlock = MovementBlock.allBlocked;
    particles.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
    StartCoroutine(steamActivation());
  }

  /// <summary>
  /// Harm stays on during the cool-down fade and goes off only at the end.
  /// </summary>
  IEnumerator steamDeActivation()
  {
    toolkitReference.ToolkitProfile = HarmingProfile;
    currentState = State.DisablingHarm;
    movementBlock = MovementBlock.allBlocked;
    CharacterActor.Velocity = Vector2.zero;
    particles.Stop( true, ParticleSystemStopBehavior.StopEmitting );
    vapor.Stop();
  
    float spent = 0;
        while (spent <= deActivationTime)
        {
            spent += Time.deltaTime;
            float t = spent / deActivationTime;
            setContributionTo( EasingFunction.EaseOutQuad( 0, 1, 1-t ) );
            yield return null;
        }

    harmBody.Harming = false;
    currentState = State.Done;
    movementBlock = MovementBlock.allAllowed;
  }

  /// <summary>
  /// Copy-modify-write of colorReplacement so the change reaches the profile rather than a copy.
  /// </summary>
  void setContributionTo(float amount){
    
    ColorReplacement ctemp = HarmingProfile.colorReplacement;
    ctemp.Contribution = amount;
    HarmingProfile.colorReplacement = ctemp;
  }

  IEnumerator steamActivation()
  {
    toolkitReference.ToolkitProfile = HarmingProfile;
    particles.Play();

    currentState = State.EnablingHarm;
    movementBlock = MovementBlock.allBlocked;
    CharacterActor.Velocity = Vector2.zero;
    vapor.Play();
    float spent = 0;
        while (spent <= activationTime)
        {
            spent += Time.deltaTime;
            float t = spent / activationTime;
          
            setContributionTo( EasingFunction.EaseInQuad( 0, 1, t ) );
            
            yield return null;
        }

    harmBody.Harming = true;
    currentState = State.Harming;
    movementBlock = MovementBlock.allAllowed;
  }

  /*
  * This is executed just before exit this state
  */
  public override void ExitBehaviour( float dt, CharacterState toState )
  {
    // Coroutines are stopped last; harm is switched off here because the routine that would
    // clear it does not get to finish.
    base.ExitBehaviour( dt, toState );

    toolkitReference.ToolkitProfile = null;
    movementBlock = MovementBlock.allAllowed;
    particles.Stop( true, ParticleSystemStopBehavior.StopEmitting );
    if (currentState == State.EnablingHarm || currentState == State.Harming)
      vapor.Stop();
    currentState = State.Done;
    harmBody.Harming = false;

    StopAllCoroutines();
  }



  /*
	 * Update routine executed after the character's planar and vertical velocities are computed.
	 */
  public override void PostUpdateBehaviour( float dt )
  {
    base.PostUpdateBehaviour( dt );
    if (currentState == State.Harming )
    {
      var actions = CharacterActions;

      // Releasing attack ends the attack; the coroutine sets DisablingHarm at once, so it is
      // started only once.
      if (!actions.attack.value)
      StartCoroutine(steamDeActivation());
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
