/*
 * Moves a platform from a connected brain's free-movement input, easing separate vertical and
 * horizontal velocities toward input times speed and applying the displacement through the
 * rigidbody each physics step. Optional left and right limit transforms clamp x and stop
 * horizontal motion at contact; without a brain the input is zero, so the platform slows to rest.
 */
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Playables;


[AddComponentMenu("Dynamic Platform/Brain Controlled Platform")]
public class BrainControlledPlatform : Platform, ICharacterBrainControlled
{
    [Space]
    public float verticalSpeed = 3;
    public float verticalAcceleration = 10;
    public Transform RightLimit, LeftLimit;
    [Space]
    public float horizontalSpeed = 3;
    public float horizontalAcceleration = 10;

    [Space]
    public FMODMovementPlayer movementPlayer;

    /// <summary>
    /// Kept between steps so acceleration ramps across frames; only the y of the vertical vector
    /// and the x of the horizontal vector are used.
    /// </summary>
    protected Vector3 verticalVelocity;
    protected Vector3 horizontalVelocity;

    public bool UseCamera()
    {
        return true;
    }

    CharacterBrain _brain;

    public void Connect(CharacterBrain brain)
    {
        _brain = brain;
    }

    public void Disconnect()
    {
        _brain = null;
    }

    public void SetRightLimit(Transform limit)
    {
        RightLimit = limit;
    }
    public void SetLeftLimit(Transform limit)
    {
        LeftLimit = limit;
    }

    void OnEnable()
    {
        _brain = null;
    }

    public void MoveInstantTo(Transform pos)
    {
        // Sets the transform directly, moving only x and bypassing the rigidbody, the velocities
        // and the limits.
        transform.position = new Vector3(pos.position.x, transform.position.y, transform.position.z);
    }

    void FixedUpdate()
    {
        // Time.deltaTime inside FixedUpdate returns the fixed step.
        var deltaTime = Time.deltaTime;

        //Get the input
        Vector3 currentInput = Vector3.zero;

        if (_brain != null)
        {
            currentInput = _brain.CharacterActions.freemovement.value;
        }

        //Compute the target velocity
        var targetVerticalVelocity = currentInput.y * verticalSpeed * Vector3.up;
        // Example: with speed 3, acceleration 10 and a 0.02 s step, each step adds 0.2, so full
        // speed is reached after 15 steps (0.3 s).
        verticalVelocity = Vector3.MoveTowards(verticalVelocity, targetVerticalVelocity, verticalAcceleration * deltaTime);

        var targetHorizontalVelocity = currentInput.x * horizontalSpeed * Vector3.right;
        horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, targetHorizontalVelocity, horizontalAcceleration * deltaTime);

        //Apply the position change directly to the rigidbody.
        Vector3 targetPosition = RigidbodyComponent.Position + new Vector3(horizontalVelocity.x, verticalVelocity.y, 0) * deltaTime;

        // Zeroing the velocity at a limit makes the platform accelerate again from rest when moved
        // away; vertical motion has no limits.
        if(RightLimit != null && targetPosition.x > RightLimit.position.x)
        {
            targetPosition.x = RightLimit.position.x;
            horizontalVelocity.x = 0;
        }
        if (LeftLimit != null && targetPosition.x < LeftLimit.position.x)
        {
            targetPosition.x = LeftLimit.position.x;
            horizontalVelocity.x = 0;
        }

        // Receives the velocity after clamping, so it reads zero while the platform is pressed
        // against a limit.
        movementPlayer?.UpdateMovmement(horizontalVelocity);

        RigidbodyComponent.Move(targetPosition);

    }
}
