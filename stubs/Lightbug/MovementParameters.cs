// Stand-in for Lightbug Character Controller Pro's movement parameter types (the asset is not
// available here). In this project they are in the global namespace (src/NormalMovementParameters.cs
// creates them with only `using UnityEngine;`). The defaults make a character walk at 6, run at 10 and
// jump 2 units high in 0.45 s; gravity itself is applied by the game's states (src/GravityProcessor.cs).
using System;
using UnityEngine;

public enum RunInputMode
{
    Toggle,
    Hold,
}

[Serializable]
public class PlanarMovementParameters
{
    /// <summary>Acceleration and deceleration (units per second²).</summary>
    [Serializable]
    public struct PlanarMovementProperties
    {
        public float acceleration;
        public float deceleration;

        public PlanarMovementProperties(float acceleration, float deceleration)
        {
            this.acceleration = acceleration;
            this.deceleration = deceleration;
        }
    }

    /// <summary>Walking speed.</summary>
    public float baseSpeedLimit = 6f;
    /// <summary>Running speed.</summary>
    public float boostSpeedLimit = 10f;
    /// <summary>Horizontal speed in the air.</summary>
    public float baseAerealSpeedLimit = 6f;
    public RunInputMode runInputMode = RunInputMode.Hold;
    public PlanarMovementProperties stableMovement = new PlanarMovementProperties(50f, 40f);
    public PlanarMovementProperties unstableGroundedMovement = new PlanarMovementProperties(10f, 10f);
    public PlanarMovementProperties notGroundedMovement = new PlanarMovementProperties(30f, 15f);
}

[Serializable]
public class VerticalMovementParameters
{
    public bool useGravity = true;
    public bool canJump = true;
    public bool canJumpOnUnstableGround;
    /// <summary>Releasing jump early cuts the jump (between cancelJumpMinTime and cancelJumpMaxTime).</summary>
    public bool cancelJumpOnRelease = true;
    public float cancelJumpMinTime = 0.05f;
    public float cancelJumpMaxTime = 0.3f;
    /// <summary>Share of the upward speed kept when a jump is cut.</summary>
    public float cancelJumpMultiplier = 0.5f;
    public int availableNotGroundedJumps;
    /// <summary>Seconds after leaving the ground in which a jump still counts as a ground jump.</summary>
    public float postGroundedJumpTime = 0.1f;
    /// <summary>Seconds a jump press is kept before landing.</summary>
    public float preGroundedJumpTime = 0.1f;
    /// <summary>Height of a ground jump (units).</summary>
    public float jumpApexHeight = 2f;
    /// <summary>Seconds to the top of a ground jump.</summary>
    public float jumpApexDuration = 0.45f;

    float gravityMultiplier = 1f;

    /// <summary>Gravity that gives the apex height in the apex duration: 2h/t².</summary>
    public float GravityMagnitude => 2f * jumpApexHeight / Mathf.Max(jumpApexDuration * jumpApexDuration, 1e-6f);

    /// <summary>The take-off speed that reaches the apex height under the ascending gravity.</summary>
    public float JumpSpeed => Mathf.Sqrt(2f * GravityMagnitude * Mathf.Max(gravityMultiplier, 0f) * jumpApexHeight);

    /// <summary>Takes the ascending gravity multiplier of the current volume into the jump speed.</summary>
    public void UpdateParameters(float positiveGravityMultiplier) => gravityMultiplier = positiveGravityMultiplier;
}

[Serializable]
public class CrouchParameters
{
    public bool enableCrouch = true;
    /// <summary>Crouched height over standing height.</summary>
    public float heightRatio = 0.5f;
    /// <summary>Crouched speed over walking speed.</summary>
    public float speedMultiplier = 0.3f;
    public RunInputMode inputMode = RunInputMode.Hold;
}
