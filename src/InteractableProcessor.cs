/*
 * Tracks at most one Interactable among the actor's current triggers, calling CharacterEnter and
 * CharacterExit as it gains or loses one, and fires Interact on input. Update should run each step
 * before CheckInteraction, and Exit releases the held one when the owner stops using it.
 */
using UnityEngine;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using DV.Utils;

public class InteractableProcessor
{
    Interactable current;

    CharacterActor actor;

    public InteractableProcessor(CharacterActor actor)
    {
        this.actor = actor;
    }

    public void Exit()
    {
        if(current != null)
            current.CharacterExit(actor);
        current = null;
    }

    public void Update()
    {
        bool found = false;
        for (int i = 0; i < actor.Triggers.Count; i++)
        {
            var trigger = actor.Triggers[i];
            
            // continue check
            if (current != null )
            {
                if (current.gameObject == trigger.gameObject)
                {
                    if (!current.interactableNow || !current.filter.Pass(actor))
                    {
                        current.CharacterExit(actor);
                        current = null;
                        found = false;
                    }
                    else
                    found = true;
                    continue;
                }
                else if(!trigger.firstContact){
                    continue;
                }
            }

            if(IndexedMonoBehaviour<Interactable>.TryGetMonoBehaviour(trigger.gameObject, out Interactable interactable))
            {
                // A different interactable that qualifies replaces the held one, exiting the old
                // before entering the new.
                if(interactable != current && interactable.interactableNow && interactable.filter.Pass(actor))
                {
                    if(current != null)
                        current.CharacterExit(actor);

                    current = interactable;
                    current.CharacterEnter(actor);
                }
                // Counts as found even if it failed the checks, so the held one is not dropped at
                // the end.
                found = true;
            }
        }
        if(!found && current != null)
        {
            current.CharacterExit(actor);
            current = null;
        }
    }

    public bool CheckInteraction(CharacterActions actions)
    {
        if (current == null) 
            return false;
    
       var boolAction = actions.GetBoolAction(current.interactAction);
       
        // Interacts when the action starts this step, or on any step it is held if
        // interactIfEnterHolding is set.
        if(boolAction.Started || (current.interactIfEnterHolding && boolAction.value))
        {
            current.Interact(actor);
            return true;
        }

        return false;
    }
}
