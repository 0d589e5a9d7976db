/*
 * Runs per-physics-step upkeep for a draggable rigidbody that some other code grabs by setting
 * beingDragged. When groudStatusUpdatesLayer is on, it refreshes ground detection, swaps the
 * body's layer and plays a fall sound on landing. It plays drag particles and feeds the body's
 * velocity to the movement player while the object is dragged. It also hides the grab highlight
 * while this object or its paired other is being dragged.
 */
using System;
using DV;
using DV.Utils;
using UnityEngine;
using UnityEngine.Events;

public class Draggable : DV.Utils.IndexedMonoBehaviour<Draggable>
{
    [Range(0, 10)]
    public float speedMultiplier = 1f;
    public float speed = 1f;

    public enum Side { Left, Right }
    public Side side;

    public Rigidbody2D rigidbody2D;
    public Transform grabPosition;
    public FMODEvent groundFallSound;
    public ParticleSystem dragParticles;
    public InteractionHighlight GrabHighlight;
    public Draggable other;
    [NonSerialized]
    public bool beingDragged;

    public ActionPrompt prompt;
    public FMODMovementPlayer movementPlayer;

    [Header("Ground Detection")]
    public bool groudStatusUpdatesLayer = false; // Uncheck if you dont need this. Architectural/LevelDesign reasons
    [Layer]
    public int groundedLayer;
    [Layer]
    public int airborneLayer;
    public Rigidbody2DGroundDetector groundDetector;
    public UnityEvent OnStartDrag;
    public UnityEvent OnStopDrag;
    public override Draggable GetSelf()
    {
        return this;
    }

    public void setMultiplier(float m) {
        speedMultiplier = m;
    }


    /// <summary>
    /// Effective drag speed. For example, speed 2 with speedMultiplier 0.5 gives 1.
    /// </summary>
    public float Speed
    {
        get
        {
            return speed * speedMultiplier;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    private void FixedUpdate()
    {
        // Ground detection is refreshed only here, so the landing check below also depends on this
        // flag.
        if (groudStatusUpdatesLayer)
        {
            groundDetector.updateGroundedStatus(rigidbody2D);
            rigidbody2D.gameObject.layer = groundDetector.grounded ? groundedLayer : airborneLayer;
        }

        // A landing sound needs three things: the body is grounded this step, it was not grounded
        // last step, and it was moving at more than 2 units per second before landing. Small hops
        // stay silent.
        if (groudStatusUpdatesLayer && groundDetector.grounded && !groundDetector.wasGroundedLastFrame && Mathf.Abs(groundDetector.lastRecordedNotGroundedSpeed) > 2f)
        {
            groundFallSound.Event.PlayOneShot(transform, groundFallSound.Params);
        }

        if (beingDragged)
        {
            if (dragParticles != null)
            {
                if (!dragParticles.isPlaying)
                {
                    dragParticles.Play();
                }
            }

            movementPlayer.UpdateMovmement(rigidbody2D.velocity);

        }
        else
        {
            if (dragParticles != null)
            {
                if (dragParticles.isPlaying)
                {
                    dragParticles.Stop();
                }
            }

            // Feeding zero while the object is not dragged lets the movement sound wind down even
            // if the body keeps sliding.
            movementPlayer.UpdateMovmement(Vector2.zero);
        }

        // The pair shares one grab, so dragging either side hides both highlights.
        if (beingDragged || (other != null && other.beingDragged))
        {
            if (GrabHighlight != null && GrabHighlight.enabled)
            {
                GrabHighlight.enabled = false;
            }
        }
        else
        {
            if (GrabHighlight != null && !GrabHighlight.enabled)
            {
                GrabHighlight.enabled = true;
            }
        }
    }

    public void setDragMultiplier(float mult)
    {
        speedMultiplier = mult;
    }
}
