/*
 * Acts as the robot's character state while its glass is receiving the ray. On entry it zeroes
 * velocity and starts a hit sound. While active it only applies gravity. It leaves for
 * BasicEnemyMovement2D as soon as the glass leaves RecievingHit. On exit it stops the sound and
 * switches the brain to the after-hit behaviour unless the glass broke.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;

[AddComponentMenu("Character/States/BigRobotHostile Harmed 2D")]
public class BigRobotHostileHarmed2D : CharacterState
{
    #region Fields
    public BigRobotGlass Glass;

    public CharacterAIBehaviour afterHitBehaviur;

    [SerializeField]
    protected NormalMovementParameters movementParameters;
    GravityProcessor gravityProcessor;
    [Space]
    public FMODUnity.EventReference recievingHit;
    
    protected FMODEventPlayer soundPlayer;
    #endregion

    #region Main Methods
    protected override void Awake() 
	{
		base.Awake();

        // Reuses an existing FMODEventPlayer on the object if one is present, rather than adding a
        // second.
        soundPlayer = CustomUtilities.GetOrAddComponent<FMODEventPlayer>(gameObject);
    }
    protected override void Start()
    {
        base.Start();
        // Built in Start after base.Start, because it needs CharacterActor and the movement
        // parameters.
        gravityProcessor = new GravityProcessor(CharacterActor, movementParameters, this);
    }
    #endregion

    #region State Methods
    public override void CheckExitTransition()
	{
        if (Glass.currentState != BigRobotGlass.State.RecievingHit)
			CharacterStateController.EnqueueTransition<BasicEnemyMovement2D>();
    }
	public override bool CheckEnterTransition(CharacterState fromState)
	{
		return Glass.currentState == BigRobotGlass.State.RecievingHit;
	}

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        CharacterActor.Velocity = Vector2.zero;
        soundPlayer.Play(recievingHit, CharacterActor.transform);
    }
    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        base.ExitBehaviour(dt, toState);
        soundPlayer.Stop(recievingHit);
        // A broken glass keeps the current AI behaviour; any other outcome switches it to the
        // after-hit behaviour.
        if (Glass.currentState != BigRobotGlass.State.Broken)
            CharacterActor.CharacterBrain.SetAIBehaviour(afterHitBehaviur);
    }

    public override void UpdateBehaviour(float dt)
    {
        gravityProcessor.UpdateGravity(dt);
    }

    #endregion


}
