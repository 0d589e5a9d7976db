/*
 * Sets fixed actions on, or clears them from, the AIFixedActionBehaviour on a character's brain
 * when that character's collider triggers it. The trigger comes either through this object's own
 * 2D trigger or a script call to Trigger. Colliders missing from the actor collider cache, or
 * whose brain lacks the behaviour, are ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.CharacterControllerPro.Core;
using Object = UnityEngine.Object;

public class FixedAIAction : MonoBehaviour
{
    public enum Behaviour
    {
        SetAction,
        ClearBehaviour
    }

    public enum TriggerType
    {
        SelfCollider,
        Script
    }

    public Behaviour behaviour;
    public TriggerType triggerType;

    public CharacterActions actions;

    public UnityEvent OnEngaged;
    public bool disableOnTrigger = true;

    public string IfStateIs = "";

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (triggerType == TriggerType.SelfCollider)
        {
            Trigger(other);
        }
    }

    public void Trigger(Collider2D other)
    {
        if (CharacterActor.ActorColliderCache.TryGetValue(other, out var actor))
        {
            var brainBehaviour = actor.CharacterBrain.gameObject.GetComponent<AIFixedActionBehaviour>();
            if (brainBehaviour != null)
            {
                // IfStateIs is compared with the current state's class name without namespace; an
                // empty string accepts any state.
                if(IfStateIs == "" || actor.CharacterStateController.CurrentState.GetType().Name == IfStateIs)
                {
                    if (behaviour == Behaviour.SetAction)
                    {
                        brainBehaviour.Set(actions);
                    }
                    else
                    {
                        brainBehaviour.Clear();
                    }

                    OnEngaged.Invoke();
                    // Deactivating the object keeps the trigger from firing again until it is
                    // reactivated.
                    if (disableOnTrigger)
                        gameObject.SetActive(false);
                }
                
            }
        }
    }
}
