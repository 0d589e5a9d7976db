/*
 * Fires OnInteract once when the actor uses the configured action, and OnNotInteracted if the
 * actor leaves without having used it. In forced mode the prompt is hidden, and leaving triggers
 * the interaction itself.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using UnityEngine.Events;
public class QuickTimeEventInteractable : Interactable
{
    public UnityEvent OnInteract;
    public UnityEvent OnNotInteracted;
    bool interacted = false;
    public string action = "attack";
    public bool ForcedInteraction;
    void Start()
    {
        interactAction = action;
        prompt.Actions[0] = action;
        interactableNow = true;
        if (ForcedInteraction)
        {
            this.prompt.gameObject.SetActive(false);
        }
    }
    public override void Enter(CharacterActor actor)
    {
        if (ForcedInteraction) return;
        // Parents the prompt to the actor and places it 0.75 above the body height, so it follows
        // them.
        this.prompt.transform.parent = actor.transform;
        this.prompt.transform.localPosition = new Vector3(0, actor.BodySize.y + 0.75f, 0);
    }
    public override void Exit(CharacterActor actor)
    {
        if (ForcedInteraction)
        {
            Interact(actor);
            return;
        }
        if (!interacted) OnNotInteracted.Invoke();
    }

    public override void Interact(CharacterActor actor)
    {
        // Cleared after the first use, so every later call, including forced ones on exit, is
        // ignored.
        if (!interactableNow) { return; }
        OnInteract.Invoke();
        interacted = true;
        interactableNow = false;
    }
}
