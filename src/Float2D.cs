/*
 * A 2D character state for floating inside an active FloatArea trigger. The entry check stores the
 * first active area found among the actor's current triggers in currentArea. Each post-update then
 * adds that area's force at the character's bottom center to the velocity, caps the overall speed
 * and caps the downward speed. The exit check offers Harmed2D first. With jump held, the character
 * stays only while the area is active and still among the triggers. Entering marks the actor as
 * never grounded, starts the floating sound and restricts movement. Exiting undoes all three.
 */
using UnityEngine;

[AddComponentMenu("Character/States/Float 2D")]
public class Float2D : NormalMovement2D
{
	[Space] FloatArea currentArea;
	public FMODUnity.EventReference floatingLoop;

	protected override void Awake()
	{
		base.Awake();
	}

	public override void CheckExitTransition() 
	{
		CharacterStateController.EnqueueTransition<Harmed2D>();
	
		if (CharacterActions.jump.value)
		{
			bool shouldStay = false;
			// The area must be both flagged active and active in the hierarchy. A disabled area
			// object ends floating even while jump is held.
			if (currentArea.isActive && currentArea.gameObject.activeInHierarchy)
			{
				for (int i = 0; i < CharacterActor.Triggers.Count; i++)
				{
					Lightbug.Utilities.Trigger trigger = CharacterActor.Triggers[i];
					if (currentArea.gameObject == trigger.gameObject)
						shouldStay = true;
				}
			}
			if (!shouldStay)
			{
				// Float2D is queued ahead of NormalMovement2D, so it is offered first when leaving
				// the stored area.
				CharacterStateController.EnqueueTransition<Float2D>();
				CharacterStateController.EnqueueTransition<NormalMovement2D>();
			}
		}
		else
		CharacterStateController.EnqueueTransition<NormalMovement2D>();
	}

	public override bool CheckEnterTransition(Lightbug.CharacterControllerPro.Implementation.CharacterState fromState)
	{
		bool shouldEnter = false;

		for (int i = 0;i < CharacterActor.Triggers.Count; i++)
		{
			Lightbug.Utilities.Trigger trigger = CharacterActor.Triggers[i];
			// Once an area is found, later triggers are skipped. The first active area in trigger
			// order wins, and currentArea is only written on a match.
			if(!shouldEnter)
			if(DV.Utils.IndexedMonoBehaviour<FloatArea>.TryGetMonoBehaviour(trigger.gameObject,out FloatArea area,false,false) && area.isActive)
			{
				currentArea = area;
				shouldEnter = true;
			}
		}
		
		return shouldEnter;
	}

	protected override void PostEnterBehaviour(float dt, Lightbug.CharacterControllerPro.Implementation.CharacterState fromState)
	{
		CharacterActor.IsKinematic = false;
		CharacterActor.alwaysNotGrounded = true;
		soundPlayer.Play(floatingLoop, CharacterActor.transform);
		// ExitBehaviour resets this block to allAllowed.
		movementBlock = new NormalMovement2D.MovementBlock(true,true,false,true,Vector2.zero);
	}

	public override void ExitBehaviour(float dt, Lightbug.CharacterControllerPro.Implementation.CharacterState toState)
	{
		CharacterActor.IsKinematic = false;
		CharacterActor.alwaysNotGrounded = false;
		movementBlock = NormalMovement2D.MovementBlock.allAllowed;
		soundPlayer.Stop(floatingLoop);
	}

	public override void UpdateAnimatorParamaters()
	{
	}

	protected override void AdditionalPostUpdateBehaviour(float dt)
	{
		CharacterActor.Velocity += (Vector3)currentArea.getForceAt(CharacterActor.BottomCenter) * dt;
		// The speed cap runs before the fall cap. For example, with maxSpeed 5 and
		// minVerticalSpeed 2, a velocity of (0,-6,0) is clamped to (0,-5,0) and then raised to
		// (0,-2,0).
		CharacterActor.Velocity = Vector3.ClampMagnitude(CharacterActor.Velocity,currentArea.maxSpeed);
		if(CharacterActor.Velocity.y < -currentArea.minVerticalSpeed)
		CharacterActor.Velocity = new Vector3(CharacterActor.Velocity.x, -currentArea.minVerticalSpeed, CharacterActor.Velocity.z);
	}
}
