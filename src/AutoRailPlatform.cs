/*
 * Moves a rail platform on the fixed step. While a brain is connected, the platform accelerates
 * right toward the current horizontal speed and moves vertically from the brain's free-movement
 * input, clamped between DownLimit and UpLimit. Speed points crossed along x swap in new speed
 * parameters and an optional vertical target, and fire their events, at most one point per step.
 * With no brain it decelerates to a stop. A harm marks it Crashed. Once every point is crossed and
 * horizontal motion has died out, the wagon and rail snap to their final positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.CharacterControllerPro.Demo;

[AddComponentMenu("Dynamic Platform/Auto Rail Platform")]
public class AutoRailPlatform : Platform, ICharacterBrainControlled
{
    public enum State
    {
        Up,
        Down,
        MovingUp,
        MovingDown,
        Crashed
    }

    [System.Serializable]
    public class SpeedPoint
    {
        public Transform point;
        public SpeedParameters parameters;
        public UnityEvent OnStepCrossed;
        public Transform YDestination;
    }

    [System.Serializable]
    public class SpeedParameters
    {
        public float horizontalSpeed = 3;
        public float horizontalAcceleration = 10;

        [Space]
        public float verticalSpeed = 3;
        public float verticalAcceleration = 10;
    }

    public Transform UpLimit;
    public Transform DownLimit;

    public HarmDetector HarmDetector;

    public Transform VisualWagon;

    public Transform TwoFaceJumper;

    public ParticleSystem BreakParticles;
    public ParticleSystem EngineParticles;

    public SimpleBrainInteractable interactable;

    public UnityEvent WagonDestoyed;

    [Header("Final Position")]
    public Transform Wagon;
    public Transform WagonDestination;
    public Transform Rail;
    public Transform RailDestination;

    [Space]
    public List<SpeedPoint> SpeedPoints;

    protected Vector3 verticalVelocity;
    protected Vector3 horizontalVelocity;


    private bool useCamera = true;
    private CharacterBrain _brain;

    private float connectionTime;

    private State currentState;
    private LaneChanger currentChanger;

    private Transform currentYDestination;

    public bool UseCamera()
    {
        return useCamera;
    }

    public void Connect(CharacterBrain brain)
    {
        _brain = brain;
        connectionTime = Time.time;
    }

    public void Disconnect()
    {
        _brain = null;;
    }

    private void OnEnable()
    {
        _brain = null;

        // Parameters start from the first point while checking begins at the second, so the first
        // point's transform is never tested and its event never fires; at least one point is
        // needed.
        currentSpeed = SpeedPoints[0].parameters;
        currentSpeedPointIndex = 1;

        HarmDetector.onHarmed += OnHarmed;
    }

    private void OnDisable()
    {
        HarmDetector.onHarmed -= OnHarmed;
    }

    bool reachedEnd = false;
    public void OnReachedEnd(bool allowInteraction)
    {
        if (reachedEnd) return;
        reachedEnd = true;
        useCamera = false;

        // With interaction allowed, the wagon goes through the rigidbody's Move; otherwise its
        // transform is set directly.
        if (allowInteraction)
        {
            RigidbodyComponent.Move(WagonDestination.position);
        }
        else
        {
            Wagon.position = WagonDestination.position;
        }
       
        Rail.position = RailDestination.position;

        EngineParticles.Stop();

        interactable.interactableNow = allowInteraction;
        interactable.canExitInteraction = true;

        interactable.highLight.enabled = false;
    }

    void OnHarmed(Harm2D harm, HarmDetector detector)
    {
        // Only the first harm counts; it sets Harmed2D on the controlling actor, found through the
        // brain's parent, to force an electricity harm.
        if (currentState == State.Crashed) return;

        currentState = State.Crashed;
        
        WagonDestoyed.Invoke();
        _brain.transform.parent.GetComponent<CharacterActor>().CharacterStateController.GetComponent<Harmed2D>().ForcedHarm = Harm2D.HarmType.Electricity;
    }

    private int currentSpeedPointIndex;
    private SpeedParameters currentSpeed;
    private void FixedUpdate()
    {
        float dt = Time.deltaTime;

        Vector2 movement2D = Vector2.zero;
        if (_brain != null)
        {
            movement2D = _brain.CharacterActions.freemovement.value;

            if (currentChanger != null && !currentChanger.activated)
            {
                if (_brain.CharacterActions.attack.Started)
                {
                    currentChanger.Activate();
                }
            }
        }

        // For 2.5 seconds after Connect, input is ignored and only the automatic rightward motion
        // applies.
        if (Time.time - connectionTime < 2.5f)
            movement2D = Vector3.zero;

        //The speed we want to reach
        Vector3 targetHorizontalSpeed = (_brain != null ? 1 : 0) * currentSpeed.horizontalSpeed * Vector3.right;
        // MoveTowards caps the change per step: with acceleration 10 and a 0.02 s step, speed
        // rises by at most 0.2, reaching 3 after 15 steps.
        horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, targetHorizontalSpeed, currentSpeed.horizontalAcceleration * dt);

        Vector3 targetVelocity = movement2D.y * currentSpeed.verticalSpeed * Vector3.up;
        // A point's vertical target overrides player input: the gap is clamped to ±1, so the
        // platform moves at full speed when more than a unit away and slows in proportion inside
        // that, e.g. 0.4 units at speed 3 gives 1.2 upward.
        if (currentYDestination != null)
        {
            float dist = currentYDestination.position.y - RigidbodyComponent.Position.y;
            if(dist >= 1f)
            {
                dist = 1f;
            }
            else if(dist <= -1f)
            {
                dist = -1f;
            }

            targetVelocity = dist * currentSpeed.verticalSpeed * Vector3.up;
        }
        verticalVelocity = Vector3.MoveTowards(verticalVelocity, targetVelocity, currentSpeed.verticalAcceleration * dt);

        // SpeedParameters is a class, so this zeroes the instance held in SpeedPoints; this step's
        // targets are already computed, so the ramp down starts on the next step.
        if(currentState == State.Crashed)
        {
            currentSpeed.verticalSpeed = 0;
            currentSpeed.horizontalSpeed = 0;
        }

        //The displacement for this frame
        Vector3 moveDisplacement = RigidbodyComponent.Position + new Vector3(horizontalVelocity.x, verticalVelocity.y, 0) * dt;
        // The vector holds a target position, not an offset; clamping it to a limit also zeroes
        // vertical velocity so speed does not build against the limit, and the state records which
        // limit was hit unless crashed.
        if(moveDisplacement.y >= UpLimit.position.y)
        {
            moveDisplacement.y = UpLimit.position.y;
            verticalVelocity.y = 0;
            if (currentState != State.Crashed) currentState = State.Up;
        }
        else if (moveDisplacement.y < DownLimit.position.y)
        {
            moveDisplacement.y = DownLimit.position.y;
            verticalVelocity.y = 0;
            if (currentState != State.Crashed) currentState = State.Down;
        }

        //ALWAYS, ALWAYS call the Move(displacementMovement) method for moving...
        RigidbodyComponent.Move(moveDisplacement);


        // Points are read in list order, so they need increasing x; at most one is crossed per
        // step.
        if (currentSpeedPointIndex < SpeedPoints.Count &&
            RigidbodyComponent.Position.x > SpeedPoints[currentSpeedPointIndex].point.position.x)
        {
            currentSpeed = SpeedPoints[currentSpeedPointIndex].parameters;
            currentYDestination = SpeedPoints[currentSpeedPointIndex].YDestination;
            SpeedPoints[currentSpeedPointIndex].OnStepCrossed.Invoke();

            currentSpeedPointIndex++;
        }

        // While a brain stays connected, this only happens if the last parameters have zero
        // horizontal speed or the platform has crashed; after a disconnect, slowing to rest also
        // triggers it.
        if (currentSpeedPointIndex >= SpeedPoints.Count && horizontalVelocity.magnitude < Mathf.Epsilon)
        {
            OnReachedEnd(true);
        }
    }
}
