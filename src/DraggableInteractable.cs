/*
 * An Interactable whose overrides are all empty: Awake only runs the base setup, and Enter, Exit
 * and Interact do nothing.
 */
using DOTween=DG.Tweening;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;

public class DraggableInteractable : Interactable
{

    protected override void Awake()
    {
        base.Awake();


    }


    // Start is called before the first frame update
    void Start()
    {

    }

    public override void Enter(CharacterActor actor)
    {

    }

    public override void Exit(CharacterActor actor)
    {

    }

    public override void Interact(CharacterActor actor)
    {

    }
}
