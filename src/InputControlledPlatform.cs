/*
 * Moves a platform's rigidbody from a character's movement input once something assigns Brain:
 * each fixed step eases separate horizontal and vertical velocities toward the input scaled by
 * their speeds, then moves by the combined velocity.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

[AddComponentMenu("Dynamic Platform/Input Controlled Platform")]
public class InputControlledPlatform : Platform
{

    public float verticalSpeed = 3f;
    public float verticalAcceleration = 10f;

    [Space]
    public float horizontalSpeed = 3f;
    public float horizontalAcceleration = 10f;

    protected Vector3 verticalVelocity;
    protected Vector3 horizontalVelocity;

    private CharacterBrain _brain;
    public CharacterBrain Brain { get { return _brain; } set { _brain = value; } }

    private void OnEnable()
    {
        // Clearing the brain on enable keeps the platform still until a controller is assigned
        // again.
        _brain = null;
    }

    void FixedUpdate()
    {
        if (_brain == null) return;

        float dt = Time.deltaTime;

        Vector3 userInput = _brain.CharacterActions.freemovement.value;


        Vector3 desiredVerticalVelocity = userInput.y * verticalSpeed * Vector3.up;
        // Example: with speed 3, acceleration 10 and a 0.02 s step, full up input raises the
        // velocity by 0.2 per step and reaches 3 after 15 steps.
        verticalVelocity = Vector3.MoveTowards(verticalVelocity, desiredVerticalVelocity, verticalAcceleration * dt);


        Vector3 desiredHorzontalVelocity = userInput.x * horizontalSpeed * Vector3.right;
        horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, desiredHorzontalVelocity, horizontalAcceleration * dt);

        RigidbodyComponent.Move(RigidbodyComponent.Position + new Vector3(horizontalVelocity.x, verticalVelocity.y, 0f) * dt);

    }

}
