using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

using NaughtyAttributes;
using UnityEngine.Rendering;

/// <summary>
/// Simple class for flipping 2D sprites. It can work in a few different ways for how to detect the character's facing direction.
/// </summary>
public class Sprite2DFlipper : MonoBehaviour
{
    public enum FacingDetectionMode
    {
        Auto, // This mode will detect character movement in the horizontal axis. E.g. in a Platformer game, it will flip the character left or right when the character moved in this direction, otherwise it keeps the last state.
        Manual, // The Sprite will flip just when the SetFacing method is called.
        FaceObjective // It tries to face the objective transform, deduced by the referenceTransform.position - faceObjective.position. If the objective's position is higher than the reference, then the sprite will face it.
    }

    public enum FacingDirectionMode
    {
        FlipSprite,
        ScaleTransform,
    }

    [SerializeField] FacingDirectionMode facingDirectionMode;
    [SerializeField] public FacingDetectionMode facingDetectionMode;
    [SerializeField] protected Transform referenceTransform;
    [SerializeField] protected SpriteRenderer[] controlledGraphics;

    [SerializeField] public Animator animator;

    private Vector3 lastPosition = Vector3.zero;
    private List<GraphicsChild> graphicsObjects = new List<GraphicsChild>();

	/// <summary>
	/// Keeps each sprite's starting scale and flipX, so facing is always set from those and not
	/// built up by toggling.
	/// </summary>
	struct GraphicsChild
    {
        public SpriteRenderer sprite;
        public Transform transform;
        public Vector3 initialScale;
        public bool initialFlipX;

        public GraphicsChild(SpriteRenderer sprite)
        {
            this.sprite = sprite;
            this.transform = sprite.transform;
            this.initialFlipX = sprite.flipX;
            this.initialScale = sprite.transform.localScale;
        }
    }

    /// <summary>
    /// Transform for face the objective's position.
    /// </summary>
    [System.NonSerialized] public Transform faceObjective = null;

    private bool lastState;
    public Vector3 Facing => lastState ? Vector3.left : Vector3.right;

    private static int flippedAnimParam = Animator.StringToHash("Flipped");

    /// <summary>
    /// Stores the controlled sprites with their initial scale and flip state.
    /// </summary>
    public void Awake()
    {
        graphicsObjects.Clear();
        for (int i = 0; i < controlledGraphics.Length; i++)
        {
            graphicsObjects.Add(new GraphicsChild(controlledGraphics[i]));
        }

		// Without this start point, the first Auto check would read a jump from the origin as
		// movement.
		lastPosition = referenceTransform.position;
    }

	private void LateUpdate()
	{
        // With no controlled graphics the component turns itself off for good.
        if (graphicsObjects.Count <= 0)
        {
            enabled = false;
            return;
        }

        float dt = Time.deltaTime;

        if (facingDetectionMode == FacingDetectionMode.Manual)
        {
            return;
        }

        if (facingDetectionMode == FacingDetectionMode.Auto)
        {
            HandleFlip(dt);
        }
        else if (faceObjective != null && facingDetectionMode == FacingDetectionMode.FaceObjective)
        {
            // Faces left when the target is to the left of the reference.
            SetFacing(faceObjective.position.x < referenceTransform.position.x);
        }
    }

    /// <summary>
    /// Flip the current character's facing direction.
    /// </summary>
    public void ForceFlip()
    {
        SetFacing(!lastState);
    }

    /// <summary>
    /// Set the character's facing direction.
    /// </summary>
    /// <param name="flipped">Sets up the current facging direction. False: right facing. True: left facing.</param>
    public void SetFacing(bool flipped)
    {
        SetFacingResult(flipped);
    }

    /// <summary>
    /// Set the character's facing direction.
    /// </summary>
    /// <param name="flipped">Sets up the current facging direction. False: right facing. True: left facing.</param>
    /// <returns>True if result changed sides. False if nothing hapened</returns>
    public bool SetFacingResult(bool flipped)
    {
        bool changed = lastState != flipped;
        lastState = flipped;

        if (facingDirectionMode == FacingDirectionMode.ScaleTransform)
        {
            for (int i = 0; i < graphicsObjects.Count; ++i)
            {
                Vector3 newScale = graphicsObjects[i].transform.localScale;
                // The flip is applied to the starting scale, so a sprite that starts mirrored
                // stays mirrored when facing right.
                newScale.x = flipped ? -graphicsObjects[i].initialScale.x : graphicsObjects[i].initialScale.x;
                graphicsObjects[i].transform.localScale = newScale;
            }

        }
        else
        {
            for (int i = 0; i < graphicsObjects.Count; ++i)
            {
                // The flip is XOR'd with the starting flipX, which keeps sprites drawn facing left
                // correct.
                graphicsObjects[i].sprite.flipX = flipped ? !graphicsObjects[i].initialFlipX : graphicsObjects[i].initialFlipX;
            }
        }

        if (changed && animator != null)
        {
            animator.SetTrigger(flippedAnimParam);
            // Updating the animator right away lets it see the trigger in this frame, and
            // resetting afterwards stops it firing again later.
            animator.Update(0);
            animator.ResetTrigger(flippedAnimParam);
        }

        return changed;
    }

    private void HandleFlip(float dt)
    {
        Vector3 movementDirection = referenceTransform.position - lastPosition;

        // When nothing moves sideways (standing, or a jump or fall in place), the last facing is kept.
        if (movementDirection.x == 0f)
            return;

        // lastPosition is updated only on movement.
        lastPosition = referenceTransform.position;

        movementDirection.Normalize();

        // A negative signed angle from up means movement to the right.
        bool flipped = Vector3.SignedAngle(movementDirection, Vector3.up, Vector3.forward) < 0f;

        SetFacing(flipped);
    }
}
