/*
 * Runs an enemy lunge as a character state. On entry it stops the actor, aims along its facing
 * tilted by angle, and starts a coroutine that waits AnticipationTime before switching to Attack.
 * In Attack, UpdateBehaviour drives velocity from initialVelocity and movementCurve for duration
 * seconds, then flags finished so CheckExitTransition returns to BasicEnemyMovement2D. Gravity is
 * applied on every update in both phases.
 */
using DG.Tweening.Plugins.Options;
using DG.Tweening;
using DV.Events;
using DV.SpriteToolkit;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using System.Collections;
using UnityEngine;

/// <summary>
/// The state behaviours are implemented here.
/// </summary>
[AddComponentMenu("Character/States/Worm Attack 2D")]
public class WormAttack2D : CharacterState
{
    public enum State
    {
        Anticipation,
        Attack
    }
    [SerializeField]
    protected float AnticipationTime = 1;
    [MinAttribute(0)]
    [SerializeField]
    protected float initialVelocity = 12f;
    [MinAttribute(0)]
    [SerializeField]
    protected float duration = .4f;
    [Range(0, 90)]
    [SerializeField]
    protected float angle = 45f;

    /// <summary>
    /// This curve describes the horizontal speed of the character 
    /// </summary>
    [SerializeField]
    protected AnimationCurve movementCurve = AnimationCurve.Linear(0, 1, 1, 0);

    [SerializeField]
    protected NormalMovementParameters movementParameters;

    [HeaderAttribute("References")]
    [SerializeField]
    protected Transform graphicsAnchor;

    [SerializeField]
    protected Harm2D harmArea;
    [SerializeField]
    protected VoidGameEvent eventOnFinished;


    [HeaderAttribute("Visuals")]
    public SpriteToolkitReference toolkitReference;
    public SpriteToolkitProfile HarmingProfile;

    public ParticleSystem DustRight;
    public ParticleSystem DustLeft;


    //Storing data
    private bool finished;
    protected float dashCursor;

    protected State state;

    [HeaderAttribute("Animation")]
    [SerializeField]
    protected string attackTrigger = "Attack";

    protected Vector2 attackDirection;

    private float currentSpeedMultiplier = 1;

    private GravityProcessor gravityProcessor;


    protected override void Start()
    {
        base.Start();
        harmArea.Harming = false;
        toolkitReference.ToolkitProfile = null;
        gravityProcessor = new GravityProcessor(CharacterActor, movementParameters, this);
    }

    /// <summary>
    /// Counts frame time until it exceeds AnticipationTime, then arms the attack: grounding is
    /// forced off, the harm area enabled, dust played on the facing side and the animator
    /// triggered.
    /// </summary>
    private IEnumerator waitForAttack()
    {
        for (float spent = 0; spent <= AnticipationTime; spent += Time.deltaTime)
        {
            yield return null;
        }
        state = State.Attack;
        CharacterActor.alwaysNotGrounded = true;
        harmArea.Harming = true;

        if (CharacterActor.Forward.x > 0)
        {
            DustRight?.Play();
        }
        else DustLeft?.Play();

        CharacterStateController.Animator.SetTrigger(attackTrigger);
    }

    void setContributionTo(float amount)
    {
        ColorReplacement rep = HarmingProfile.colorReplacement;
        rep.Contribution = amount;
        HarmingProfile.colorReplacement = rep;
    }

    /// <summary>
    /// Dead2D is queued first on every check so death can interrupt the lunge.
    /// </summary>
    public override void CheckExitTransition()
    {
        CharacterStateController.EnqueueTransition<Dead2D>();
        if (finished)
            CharacterStateController.EnqueueTransition<BasicEnemyMovement2D>();
    }


    /// <summary>
    /// Entered only on a frame where the attack action starts.
    /// </summary>
    public override bool CheckEnterTransition(CharacterState fromState)
    {
        if (CharacterActions.attack.Started)
            return true;

        return false;
    }

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        toolkitReference.ToolkitProfile = null;

        CharacterActor.Velocity = Vector2.zero;

        // The tilt's sign follows facing, so left and right lunges come out mirrored; angle is
        // limited to 0..90.
        float newAngle = CharacterActor.Forward.x > 0 ? angle : -angle;
        attackDirection = ((Vector2)CharacterActor.Forward).Rotate(newAngle);
        finished = false;

        state = State.Anticipation;
        // Graphics are rotated to match the ground slope under the actor, and put back to identity
        // on exit.
        graphicsAnchor.localRotation = Quaternion.Euler(0, 0, -Vector2.SignedAngle(CharacterActor.GroundContactNormal, Vector2.up));

        StartCoroutine(waitForAttack());
    }

    /// <summary>
    /// Stopping coroutines keeps an unfinished anticipation from arming the harm area after
    /// leaving; the remaining steps undo what entry and waitForAttack set.
    /// </summary>
    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        StopAllCoroutines();

        toolkitReference.ToolkitProfile = null;

        CharacterActor.alwaysNotGrounded = false;

        harmArea.Harming = false;

        eventOnFinished?.Raise(this, EventScope.Local, gameObject);

        graphicsAnchor.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Velocity is initialVelocity times the multiplier times the curve at dashCursor, along
    /// attackDirection. Example: duration 0.4 and dt 0.02 add 0.05 per step, so twenty steps reach
    /// 1; with the default linear curve, speed falls from 12 to 0.
    /// </summary>
    public override void UpdateBehaviour(float dt)
    {
        if (state == State.Attack)
        {
            var planarVelocity = initialVelocity * currentSpeedMultiplier * movementCurve.Evaluate(dashCursor) * attackDirection;
            CharacterActor.Velocity = planarVelocity;

            float timeSpeed = dt / duration;
            dashCursor += timeSpeed;

            // Finishing closes the harm area and rewinds the cursor for the next lunge; the exit
            // transition then leaves the state.
            if (dashCursor >= 1)
            {
                finished = true;
                harmArea.Harming = false;
                dashCursor = 0;
            }

        }

        gravityProcessor.UpdateGravity(dt);
    }
}
