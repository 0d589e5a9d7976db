/*
 * Runs a fall state that clears horizontal velocity and faces right on entry, then applies gravity
 * and processes interactables on each update. Animator triggers arrive by name through
 * ActionEvent. Each exit check queues Harmed2D and, inside a volume tagged "Water",
 * WaterMovement2D.
 */
using UnityEngine;

using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.Utilities;
using DV.Utils;
using DV.Events;

[AddComponentMenu( "Character/States/HighFall 2D" )]
public class HighFall2D : CharacterState
	{

	#region FIELDS

	public NormalMovementParameters movementParameters;

	public StringGameEvent ActionEvent;

	protected InteractableProcessor interactableProcessor;
	protected GravityProcessor gravityProcessor;
	protected MaterialController materialController;
	#endregion

	#region METHODS

	// Awake is called when the script instance is being loaded
	protected override void Awake()
		{
		base.Awake();

		// Searched in the actor's branch; both the gravity processor and the water check depend on
		// it.
		materialController = CustomUtilities.GetComponentInBranch<CharacterActor, MaterialController>( this, true );
		}

	// Start is called before the first frame update
	protected override void Start()
		{
		base.Start();

		// Subscribed in Start, so ActionEvent must be assigned before then; the payload is used as
		// the animator trigger name.
		ActionEvent.AddListener( this.gameObject, onActionEvent );
		interactableProcessor = new InteractableProcessor( CharacterActor );
		// Built in Start, after Awake has found the material controller.
		gravityProcessor = new GravityProcessor( CharacterActor, movementParameters, materialController );
		}

	private bool onActionEvent( Context ctx, string payload )
		{
		CharacterStateController.Animator.SetTrigger( payload );
		return false;
		}

	public override void CheckExitTransition()
		{
		// Queued on every check; Harmed2D's own enter check decides whether the switch happens.
		CharacterStateController.EnqueueTransition<Harmed2D>();
		if( materialController.CurrentVolume.tagName == "Water" )
			CharacterStateController.EnqueueTransition<WaterMovement2D>();
		}

	// Is called right before this state is disabled, if this state was enabled 
	public override void ExitBehaviour( float dt, CharacterState toState )
		{
		// Ends any interaction started by the processor.
		interactableProcessor.Exit();
		}


	public override void UpdateBehaviour( float dt )
		{
		gravityProcessor.UpdateGravity( dt );
		interactableProcessor.Update();
		interactableProcessor.CheckInteraction( CharacterActions );
		}

	public override void EnterBehaviour( float dt, CharacterState fromState )
		{
		CharacterActor.PlanarVelocity = Vector2.zero;
		// Facing is reset to right on every entry.
		CharacterActor.Forward = Vector3.right;
		}

	#endregion

	}
