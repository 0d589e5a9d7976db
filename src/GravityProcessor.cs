/*
 * Applies gravity to a CharacterActor's vertical velocity while the actor is not stable, using
 * multipliers and a fall speed limit from the MaterialController's current volume. The owner
 * builds it once and calls UpdateGravity each step. Each unstable step rewrites the public
 * slowingDownFall flag for other code to read.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.Utilities;

// Responsible for gravity
public class GravityProcessor
{
    CharacterActor actor;

    NormalMovementParameters movementParameters;

    MaterialController materialController;

    /// <summary>
    /// True after an unstable step whose fall speed was over the volume's max by more than 0.2;
    /// stable steps leave it unchanged.
    /// </summary>
    public bool slowingDownFall = false;
    public GravityProcessor(CharacterActor actor, NormalMovementParameters movementParameters, MaterialController materialController)
    {
        this.actor = actor;
        this.materialController = materialController;
        
        this.movementParameters = movementParameters;
        if(this.materialController == null)
            Debug.Log("Missing MaterialController component");
    }

    /// <summary>
    /// Finds the MaterialController with GetComponentInBranch from the given behaviour, then passes
    /// it to the main constructor.
    /// </summary>
    public GravityProcessor(CharacterActor actor, NormalMovementParameters movementParameters, MonoBehaviour behaviour):
    this(actor, movementParameters, behaviour.GetComponentInBranch<CharacterActor, MaterialController>(true))
    {

    }

    public void UpdateGravity(float dt)
    {
        if(!movementParameters.verticalMovementParameters.useGravity)
            return;
        
        movementParameters.verticalMovementParameters.UpdateParameters(materialController.CurrentVolume.gravityAscendingMultiplier);

        // Rising or at rest (local y >= 0) uses the ascending multiplier; falling uses the
        // descending one.
        float gravityMagnitude = 
        (actor.LocalVelocity.y >= 0 ? materialController.CurrentVolume.gravityAscendingMultiplier : materialController.CurrentVolume.gravityDescendingMultiplier)
        * movementParameters.verticalMovementParameters.GravityMagnitude;
        
        if(!actor.IsStable)
        {
            Vector3 current = actor.VerticalVelocity;
            Vector3 newVel = current + (-actor.Up * (gravityMagnitude * dt));

            float max = materialController.CurrentVolume.descendingMaxSpeed;
            float slowDown = materialController.CurrentVolume.descendingSlowDownSpeed;

            // The direction test uses world y, but the size test uses the full vertical speed.
            // Over the limit, no gravity is added and the speed eases toward max at slowDown per
            // second: speed 15, max 10, slowDown 20 and dt 0.02 give 14.6.
            bool slowDownFall = current.y < 0 && current.magnitude > max;

            if(materialController.CurrentVolume.debug)
            {
                Debug.Log("current: " + current);
                Debug.Log("max: " + max);
            }

            if(slowDownFall)
            {
                if(materialController.CurrentVolume.debug)
                    Debug.Log("Slowing down..");
                 actor.VerticalVelocity = Vector3.MoveTowards(current, current.normalized * max, slowDown * dt);
            }
            else
            {
                actor.VerticalVelocity = newVel;
            }
            // Measured on the speed before this step, so a fall just 0.1 over max still slows but
            // reports false.
            this.slowingDownFall = slowDownFall && Mathf.Abs(current.magnitude - max) > 0.2f;
        }
    }
}
