/*
 * Character state that plays one named animation per request. A request can teleport, resize or
 * turn the actor, drive it along a curve and mirror a sprite into another renderer. PlayAnimation
 * stores a request in next, CheckEnterTransition admits the state while next is set, and
 * EnterBehaviour moves it into current along with its exit callback. While the state is active,
 * forceExit makes CheckExitTransition queue a re-entry and NormalMovement2D; this is how a new
 * request or ExitAnimationState ends the running one. ExitBehaviour undoes the actor changes and
 * runs the callback.
 */
using System;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using DV.Utils;
using DV.Events;
using Lightbug.Utilities;

[AddComponentMenu("Character/States/Play Animation 2D")]
public class PlayAnimation2D : CharacterState
{
    [Serializable]
    public class AnimationRequest {
        public String Name = "";
        public Transform Position;

        public bool ForceGrounded = true;
        public bool ForceAlwaysNotGrounded;
        public bool ExitOnFinished;

        public bool Gravity = true;

        /// <summary>
        /// Heights of 0.1 or less, including this default, leave the body size untouched.
        /// </summary>
        public float NewBodyHeight = -1.0f;

        public enum Facing {
            Keep,
            Forward,
            Back,
            Transform,
        
        }
        public Facing ForceFacing;
        public Transform FacingTransform;
        public SpriteRenderer MirrorSpriteIn;
        public Transform MirrorSpriteAnimNode;

        [Space]
        public bool useMovement;
        public Movement movement;
    } 

    [Serializable]
    public class Movement {
        public enum Direction {
            PlayerForward,
            Up,
            Down,
            Right,
            Left
        }
        public Direction direction;
        public AnimationCurve curve;
        /// <summary>
        /// Right and Left are world axes; PlayerForward, Up and the default case (Down) follow the
        /// actor.
        /// </summary>
        public Vector3 getDirection(CharacterActor actor) {
            switch(direction) {
                case Direction.PlayerForward: return actor.Forward.normalized;
                case Direction.Right: return Vector3.right;
                case Direction.Left: return Vector3.left;
                case Direction.Up: return actor.Up.normalized;
                default: return - actor.Up.normalized;
            }
        }
        public float duration = 1f;
        public float velocity = 10.0f;
    }

    public Transform AnimationNode;

    /// <summary>
    /// Returns the mirror's animation node only when both mirror fields of the playing request and
    /// MirroredSprite are set. It reads current, which is null outside this state.
    /// </summary>
    public Transform CurrentAnimationNode {
        get{
            if(current.MirrorSpriteIn != null && current.MirrorSpriteAnimNode != null && MirroredSprite != null)
                return current.MirrorSpriteAnimNode;
                
                
            return AnimationNode;
        }
      
    }

    AnimationRequest next;
    AnimationRequest current;
    bool forceExit;
    /// <summary>
    /// Progress through the request's movement curve, from 0 to 1.
    /// </summary>
    float movementCursor = 0;

    Action onExitEvent;
    Action nextOnExitEvent;

    public void PlayAnimation(AnimationRequest request) {
        PlayAnimation(request, null);
    }

    public void PlayAnimation(AnimationRequest request, Action onExit){
        next = request;
        // If this state is already active, flag an exit so the state re-enters and takes the new
        // request.
        if(CharacterStateController.CurrentState == this) {
            forceExit = true;
        }
        // Replaces any earlier callback of a request not yet entered, even with null; a playing
        // animation keeps its own until it exits.
        nextOnExitEvent = onExit;
    }

    public void ExitAnimationState() {
        
        // With next cleared, the forced exit cannot re-enter this state.
        next = null;
        if(CharacterStateController.CurrentState == this) {
            forceExit = true;
        }
    }

    public NormalMovementParameters movementParameters;

    public AnimationGameEvent finished;
    public SpriteRenderer MirroredSprite;

    protected InteractableProcessor interactableProcessor;
    protected GravityProcessor gravityProcessor;

    protected MaterialController materialController;
    protected override void Start()
    {
        base.Start();
        interactableProcessor = new InteractableProcessor(CharacterActor);
        gravityProcessor = new GravityProcessor(CharacterActor, movementParameters, materialController);
        // Ends the state when finished arrives for a request with ExitOnFinished; the handler
        // returns true only in that case.
        finished.AddListener(this, (c,e) => {
            if(current != null && current.ExitOnFinished && CharacterStateController.CurrentState == this ) {
                forceExit = true;
                return true;
            }
            return false;
        });
    }

    protected override void Awake()
    {
        base.Awake();
        // Awake runs before Start, so the controller is found before the GravityProcessor is built
        // with it.
        materialController = this.GetComponentInBranch<CharacterActor, MaterialController>(true);
    }

    public override void CheckExitTransition()
    {
        // Harmed2D is queued every step, whether or not an exit is forced.
        CharacterStateController.EnqueueTransition<Harmed2D>();
        if(forceExit) {
            CharacterStateController.EnqueueTransition<PlayAnimation2D>();
            CharacterStateController.EnqueueTransition<NormalMovement2D>();
        }
    }

    public override bool CheckEnterTransition(CharacterState fromState)
    {
        return next != null;
    }

    public override void EnterBehaviour(float dt, CharacterState fromState)
    {
        current = next;
        next = null;
        // The callback moves with the request. nextOnExitEvent is not cleared, but a later request
        // without a callback sets it to null through the one-argument overload.
        onExitEvent = nextOnExitEvent;
        movementCursor = 0;

        if(current.Position != null)
            CharacterActor.Teleport(current.Position.position);

        if(current.ForceGrounded)
            CharacterActor.ForceGrounded();
        
        CharacterActor.alwaysNotGrounded = current.ForceAlwaysNotGrounded;

        if(current.NewBodyHeight > 0.1f)
            CharacterActor.SetBodySize(new Vector2(CharacterActor.BodySize.x, current.NewBodyHeight));

        switch (current.ForceFacing) {
            case AnimationRequest.Facing.Forward: CharacterActor.Forward = Vector3.right; break;
            case AnimationRequest.Facing.Back: CharacterActor.Forward = -Vector3.right; break;
            // Faces +x when the facing transform is right of the actor, otherwise -x; a missing
            // transform keeps the current facing.
            case AnimationRequest.Facing.Transform: if(current.FacingTransform != null) CharacterActor.Forward = current.FacingTransform.position.x > CharacterActor.Position.x ? Vector3.right : -Vector3.right; break;
            default: break;
        }

        CharacterStateController.Animator.Play(current.Name);

        // Clears x and z speed but keeps y.
        CharacterActor.Velocity = new Vector3(0, CharacterActor.Velocity.y, 0);

        // Shows the mirror renderer with the same sprite and AnimationNode's local transform, then
        // hides the original sprite.
        if(current.MirrorSpriteIn != null && MirroredSprite != null) {
            current.MirrorSpriteIn.enabled = true;
            current.MirrorSpriteIn.sprite = MirroredSprite.sprite;
            if(current.MirrorSpriteAnimNode != null && AnimationNode != null) {
                current.MirrorSpriteAnimNode.localPosition = AnimationNode.localPosition;
                current.MirrorSpriteAnimNode.localRotation = AnimationNode.localRotation;
                current.MirrorSpriteAnimNode.localScale = AnimationNode.localScale;
            }
            MirroredSprite.enabled = false;
        }
    }

    public override void UpdateBehaviour(float dt)
    {
        interactableProcessor.Update();
        interactableProcessor.CheckInteraction(CharacterActions);

        if(!current.Gravity){
            gravityProcessor.UpdateGravity(dt);
        }

        // Repeated every step, so the mirror follows sprite and transform changes made by the
        // animation.
        if(current.MirrorSpriteIn != null && MirroredSprite != null) {
            current.MirrorSpriteIn.sprite = MirroredSprite.sprite;
            if(current.MirrorSpriteAnimNode != null && AnimationNode != null) {
                current.MirrorSpriteAnimNode.localPosition = AnimationNode.localPosition;
                current.MirrorSpriteAnimNode.localRotation = AnimationNode.localRotation;
                current.MirrorSpriteAnimNode.localScale = AnimationNode.localScale;
            }
        }
        
        UpdateAnimatorParamaters();
    }

    public virtual void UpdateAnimatorParamaters()
    {
        // Horizontal input is flipped when facing -x, which makes it relative to facing: input x
        // of -1 while facing left sends 1.
        CharacterStateController.Animator.SetFloat(movementParameters.horizontalAxisParameter, 
        CharacterActor.Forward.x > 0 ? CharacterActions.movement.value.x : -CharacterActions.movement.value.x);
        CharacterStateController.Animator.SetFloat(movementParameters.verticalAxisParameter, 
        CharacterActions.movement.value.y);
    }

    public override void PostUpdateBehaviour(float dt)
    {
        if(current.useMovement) {
            // Velocity is replaced, not added to, and this runs after UpdateBehaviour.
            Vector3 moveDirection = current.movement.velocity * current.movement.curve.Evaluate(movementCursor) * current.movement.getDirection(CharacterActor);
            CharacterActor.Velocity = moveDirection;
            // The cursor advances by dt over duration and stops at 1. Duration 0.5 and dt 0.02
            // give 0.04 per step, so the curve's end value is reached after 25 steps and then
            // holds.
            float CursorStep = dt /current.movement.duration;
            movementCursor += CursorStep;
            if(movementCursor >= 1) {
                movementCursor = 1;
            }
        }
    }

    public override void ExitBehaviour(float dt, CharacterState toState)
    {
        if(current.MirrorSpriteIn != null && MirroredSprite != null) {
            current.MirrorSpriteIn.enabled = false;
            MirroredSprite.enabled = true;
        }
        current = null;
        forceExit = false;
        // Restores the default body size and grounding whatever the request changed; the
        // interactable is released before the callback runs.
        CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);
        CharacterActor.alwaysNotGrounded = false;
        interactableProcessor.Exit();

        onExitEvent?.Invoke();
    }
}
