/*
 * Moves a 2D handle along a SliderJoint2D between a start point, the body position plus the joint
 * anchor at Awake, and an end point, the joint's connected anchor. A grab sets the state to Free
 * and hands the body to physics. Once progress reaches 1, FixedUpdate snaps it to Bottom, and from
 * there a motor can drive it back until it passes the start, where it snaps to Top. While Free,
 * the connected anchor sags below the end by a looseness scaled by progress. The three-point line
 * renderer is refreshed after each move, and grab and drop raise UnityEvents, C# actions and sound
 * events.
 */
using System;
using UnityEngine;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.Utilities;
using DV.Utils;

/// <summary>
/// Negative execution order runs this script's Awake and FixedUpdate before scripts at the default
/// order 0.
/// </summary>
[DefaultExecutionOrder(-1)]
public class Handle2D : IndexedMonoBehaviour<Handle2D>, IGrabbable
{   
    public enum State { Top, Bottom, Free, Motor }

    public float                returnSpeed             = 3.5f;
    public bool                 dropIfHighForce         = true;

    public float                sliderLooseness;
    public AnimationCurve       sliderLoosenessScale;
    
    public LineRenderer         lineRenderer;
    /// <summary>
    /// When set, a handle left at Bottom with no one holding it is motored back to Top.
    /// </summary>
    [Button(typeof(Handle2D), "PrevLineRendererPoints", "")] public bool returnToTop;
    /// <summary>
    /// When set, a handle at Bottom with no one holding it sets deactivated on each fixed step.
    /// </summary>
    public bool                 disableOnBottom;
    public AnimationCurve       returnSpeedScale;

    [Header("Sounds")]
    public EventReference       grabbedSoundEvent;
    public EventReference       droppedSoundEvent;
    public FMODMovementPlayer   movementPlayer;

    public Action<CharacterActor, IGrabbable> onGrabbed { get; set; }
    public Action<CharacterActor, IGrabbable> onDropped { get; set; }

    /// <summary>
    /// Filled in Awake; if no SliderJoint2D exists, moveToState, FixedUpdate and
    /// UpdateLineRendererPoints all return early.
    /// </summary>
    [NonSerialized] public SliderJoint2D        slider2D;
    [NonSerialized] public RigidbodyComponent2D physicsComponent;
    [NonSerialized] public bool                 deactivated = false;

    State                                       state = State.Top;

    Vector3                                     startPos;
    Vector3                                     endPos;

    bool                                        someCharacterGrabbed = false;
    /// <summary>
    /// Point two units past the end along the path, used as the connected anchor in Bottom and
    /// Motor; with start (0,0) and end (0,-4) it is (0,-6).
    /// </summary>
    Vector3                                     sliderReturnEndPos;

    /// <summary>
    /// Static buffer shared by every Handle2D; each call fills it and passes it straight to
    /// SetPositions.
    /// </summary>
    static Vector3[]                            linePositions = new Vector3[3];

    [SerializeField] UnityEvent                 OnGrabbed;
    [SerializeField] UnityEvent                 OnDropped;

    public void characterGrabbed(CharacterActor actor)
    {
        // The state becomes Free before the events fire, so listeners see a body that is already
        // dynamic.
        moveToState(State.Free);
        OnGrabbed.Invoke();
        onGrabbed?.Invoke(actor, this);
        someCharacterGrabbed = true;
        
        grabbedSoundEvent.PlayOneShot(actor);
    }

    public void characterDropped(CharacterActor actor)
    {
        OnDropped.Invoke();
        onDropped?.Invoke(actor, this);
        // Dropping leaves the state unchanged; the body stays Free under physics until FixedUpdate
        // sees progress reach 1.
        someCharacterGrabbed = false;
        
        droppedSoundEvent.PlayOneShot(actor);
    }

    protected override void Awake()
    {
        base.Awake();

        slider2D = GetComponent<SliderJoint2D>();
        physicsComponent = gameObject.AddComponent<RigidbodyComponent2D>();

        if (slider2D != null)
        {
            // Start and end are fixed here, so later changes to connectedAnchor do not move the
            // path that progress is measured on.
            startPos = (Vector3)(slider2D.attachedRigidbody.position + slider2D.anchor);
            endPos = slider2D.connectedAnchor;
            sliderReturnEndPos = endPos + (endPos - startPos).normalized * 2f;

            // Every handle begins snapped, kinematic, at its start point.
            moveToState(State.Top);
        }
    }

    public float currentProgress
    {
        get
        {
            var path            = (Vector2)(endPos - startPos);
            path.Draw((Vector2)startPos, Color.red);
            // Offset of the handle point from the start; the Draw calls only visualise the path
            // and offset.
            var currentPosition = slider2D.attachedRigidbody.position + slider2D.anchor  - (Vector2)startPos;
            currentPosition.Draw((Vector2)startPos, Color.blue);
            var magnitude       = currentPosition.getMagnitudeInOneDirection(path.normalized);
            // Length of the offset's component along the path, divided by the full path length, so
            // 1 means the handle has travelled the whole path.
            return magnitude.magnitude / path.magnitude;
        }
    }

    [ContextMenu("Update Line Render")]
    public void PrevLineRendererPoints() //Is for editor only
    {
        var slider = GetComponent<SliderJoint2D>();
        var body = GetComponent<Rigidbody2D>();
        
        if (lineRenderer == null || slider == null || body == null) return;

        var points = new Vector3[3];
        points[0] = (Vector3)(body.position + slider.anchor);
        points[2] = slider.connectedAnchor;

        points[1] = (points[0] + points[2]) / 2f;
        
        lineRenderer.SetPositions(points);
    }

    public void UpdateLineRendererPoints()
    {
        if (lineRenderer == null || slider2D == null) return;

        linePositions[0] = startPos;
        // The middle point tracks the handle's live position, so the line bends from the start
        // through the handle to the end.
        linePositions[1] = (Vector3)(slider2D.attachedRigidbody.position + slider2D.anchor);
        linePositions[2] = endPos;

        lineRenderer.SetPositions(linePositions);
    }

    void moveToState(State state)
    {
        // Without a slider the call is a no-op and the stored state does not change.
        if (slider2D == null) return;

        switch (state)
        {
            case State.Top:
                slider2D.useMotor = false;
                
                // Kinematic with zero velocity keeps the handle parked; the anchor is dropped
                // below the end by the full looseness, and the body is placed so that its anchor
                // lands on startPos.
                physicsComponent.IsKinematic = true;
                physicsComponent.Velocity = Vector2.zero;
                slider2D.connectedAnchor = (endPos + Vector3.down * sliderLooseness);

                slider2D.attachedRigidbody.position = (Vector2)(startPos - (Vector3)slider2D.anchor);
                UpdateLineRendererPoints();
                break;
            case State.Bottom:
                slider2D.useMotor = false;
                
                physicsComponent.IsKinematic = true;
                physicsComponent.Velocity = Vector2.zero;
                // Bottom pins the body so that its anchor sits on endPos, with the connected
                // anchor moved out to sliderReturnEndPos.
                slider2D.connectedAnchor = sliderReturnEndPos;

                slider2D.attachedRigidbody.position = (Vector2)(endPos - (Vector3)slider2D.anchor);
                UpdateLineRendererPoints();
                break;

            case State.Free:
                slider2D.useMotor = false;
                // Velocity is cleared before the body turns dynamic, so a grab starts from rest.
                physicsComponent.Velocity = Vector2.zero;
                physicsComponent.IsKinematic = false;
                slider2D.useMotor = false;
                UpdateLineRendererPoints();
                break;

            case State.Motor:
                slider2D.useMotor = true;
                
                physicsComponent.IsKinematic = false;
                // The first motor speed uses the curve at 1; FixedUpdate then re-evaluates it from
                // progress on every step.
                slider2D.motor = new JointMotor2D
                {
                    motorSpeed = returnSpeedScale.Evaluate(1f) * returnSpeed,
                    maxMotorTorque = 10000
                };
                slider2D.connectedAnchor = sliderReturnEndPos;
                UpdateLineRendererPoints();
                break;
            
            default:
                break;
        }

        // Recorded after the switch, for every state including default.
        this.state = state;
    }

    void FixedUpdate()
    {
        if (slider2D == null) return;

        switch (state)
        {
            case State.Bottom:
                // Both checks run in the same step, so with both flags set the motor starts and
                // deactivated is set together.
                if (!someCharacterGrabbed && returnToTop)
                {
                    moveToState(State.Motor);
                }

                if (!someCharacterGrabbed && disableOnBottom)
                {
                    deactivated = true;
                }

                break;
            
            case State.Free:
                if (currentProgress >= 1f)
                {
                    // Reaching or passing full progress snaps the handle to Bottom, making it
                    // kinematic.
                    moveToState(State.Bottom);
                }
                else 
                {
                    // The sag shrinks or grows with the curve at 1 - progress; with looseness 0.5,
                    // progress 0.25 and a curve value of 0.8 at 0.75, the anchor sits 0.4 below
                    // the end.
                    slider2D.connectedAnchor = (endPos + Vector3.down * sliderLooseness * sliderLoosenessScale.Evaluate(1f - currentProgress));
                    UpdateLineRendererPoints();
                }
                break;

            case State.Motor:
                // A dot product of zero or less means the handle is at or behind the start; with
                // start (0,0), end (0,-4) and the handle at (0,0.1), it is (0,0.1)·(0,-4) = -0.4,
                // so it snaps to Top.
                if (Vector2.Dot(slider2D.attachedRigidbody.position + slider2D.anchor - (Vector2)startPos, (Vector2)(endPos - startPos)) <= 0f)
                {
                    moveToState(State.Top);
                }
                else 
                {
                    // The motor is rebuilt each step so its speed follows returnSpeedScale at the
                    // current progress.
                    slider2D.motor = new JointMotor2D
                    {
                        motorSpeed = returnSpeedScale.Evaluate(currentProgress) * returnSpeed,
                        maxMotorTorque = 10000
                    };
                    UpdateLineRendererPoints();
                }
                break;
            
            default:
                break;
        }

        if (movementPlayer != null)
        {
            // The sound player gets the body velocity on every physics step, whatever the state.
            movementPlayer.UpdateMovmement(physicsComponent.Velocity, null);
        }
    }

    public bool GrabbedStay(CharacterActor actor)
    {
        return true;
    }

    /// <summary>
    /// Freezes the body and sets deactivated but leaves the state as it was, so FixedUpdate keeps
    /// running that state's logic.
    /// </summary>
    public void Deactivate()
    {
        deactivated = true;
        physicsComponent.IsKinematic = true;
        physicsComponent.Velocity = Vector2.zero;
    }

    public override Handle2D GetSelf()
    {
        return this;
    }
}
