/*
 * Fires OnCrushedAction and OnCrushed when something tagged with crushTag moves onto the
 * crushDetector trigger in a crushing way. The same handler runs on both enter and stay, so the
 * check repeats every physics step while they overlap. Character actors count by stomping on it or
 * walking over it. Other bodies count by being dragged over it or falling onto it, and each mode
 * has its own flag.
 */
using System;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

public class CrushDetector : MonoBehaviour
{
    [Header("References")]
    public CharacterActor actor;
    public TriggerDetector crushDetector;
    public Action OnCrushedAction;
    public UnityEngine.Events.UnityEvent OnCrushed;
    
    public float minHorizontalVelocity = 0f;
    public float minVerticalVelocity = 1f;

    [NonSerialized]
    public bool wasCrushedThisFrame = false;

    [Header("Activate By:")]
    public CustomTags crushTag = CustomTags.Chrusher;
    public bool Stomp = true;
    public bool WalkOver = true;
    public bool DragOver = true;
    public bool FallOver = true;

    private void OnEnable()
    {
        crushDetector.TriggerOnEnter = true;
        crushDetector.TriggerOnStay = true;
        crushDetector.OnStayAction += onCrushDetectorStay;
        crushDetector.OnEnterAction += onCrushDetectorStay;
    }

    private void OnDisable()
    {
        crushDetector.OnStayAction -= onCrushDetectorStay;
        crushDetector.OnEnterAction -= onCrushDetectorStay;
    }

    void onCrushDetectorStay(Collider2D other)
    {
        // Reset on each call, so the flag reflects only the last collider checked.
        wasCrushedThisFrame = false;
        if (!IndexedMonoBehaviour<TagManager>.TryGetMonoBehaviour(other, out var tag) || !tag.taggedWith(crushTag))
            return;
        if (CharacterActor.ActorColliderCache.TryGetValue(other, out CharacterActor actor))
        {
            if(actor.CharacterStateController.CurrentState is Harmed2D)
                return;
            // When an owner actor is set, it must be grounded for any crush to count.
            if (this.actor != null && !this.actor.IsGrounded)
                return;
            // The other actor's bottom must be closer to the detector than its center, which holds
            // when its feet face the detector.
            if(Vector3.Distance(actor.Bottom, crushDetector.transform.position) >= Vector3.Distance(actor.Center, crushDetector.transform.position))
                return;
            if (Stomp)
                wasCrushedThisFrame = !actor.IsGrounded && !actor.IsAscending && Mathf.Abs(actor.Velocity.y) > minVerticalVelocity;

            if (!wasCrushedThisFrame && WalkOver)
            {
                bool normalMovement = actor.CharacterStateController.CurrentState as NormalMovement2D != null;
                // Walking counts only in NormalMovement2D, not crouched, with horizontal speed
                // above minHorizontalVelocity (default 0, so any movement).
                wasCrushedThisFrame = actor.IsGrounded && normalMovement && !(actor.CharacterStateController.CurrentState as NormalMovement2D).isCrouched && Mathf.Abs(actor.Velocity.x) > minHorizontalVelocity;
            }
        }
        else
        {
            if (DragOver && IndexedMonoBehaviour<Draggable>.TryGetMonoBehaviour(other, out var draggable))
            {
                if (this.actor == null || this.actor.IsGrounded) 
                    wasCrushedThisFrame = Mathf.Abs(draggable.rigidbody2D.velocity.x) > minHorizontalVelocity;
            }

            if (FallOver)
            {
                // This runs after the drag check, so for a body with a Rigidbody2D the falling
                // result replaces the dragging one whenever the owner is grounded or absent.
                if (other.GetComponent<Rigidbody2D>() is { } rb)
                {
                    if (this.actor == null || this.actor.IsGrounded) 
                        wasCrushedThisFrame = Mathf.Abs(rb.velocity.y) > minVerticalVelocity;
                }
            }
        }

        if (wasCrushedThisFrame)
        {
            OnCrushedAction?.Invoke();
            OnCrushed.Invoke();
        }
    }
}
