/*
 * Tracks which ground object the character stands on after each physics step and reports the
 * changes to any GroundStep on that object. While the actor is not grounded,
 * NotGroundedForcedGround stands in as the ground, so a null value there counts as leaving the
 * ground. lastGround and lastStep carry state between steps, so each step-in is paired with a
 * step-out before the next ground is entered.
 */
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CharacterActor))]
public class GroundStepManager : MonoBehaviour
{
    CharacterActor actor;

    private void Awake()
    {
        actor = GetComponent<CharacterActor>();
    }

    private void OnEnable()
    {
        StartCoroutine(LateFixedUpdate());
    }

    public GameObject NotGroundedForcedGround { get; set; }

    GroundStep lastStep;
    GameObject lastGround;

    IEnumerator LateFixedUpdate()
    {
        // Waiting for WaitForFixedUpdate resumes the loop after each physics step, once collisions
        // for that step are resolved.
        var wait = new WaitForFixedUpdate(); while (true)
        {
            yield return wait;
            GameObject curGround = actor.CurrentState == CharacterActorState.NotGrounded ? NotGroundedForcedGround : actor.GroundCollider2D.gameObject;

            if (curGround != null)
            {
                if (lastGround == null)
                {
                    lastGround = curGround;

                    if (IndexedMonoBehaviour<GroundStep>.TryGetMonoBehaviour(lastGround, out var grndStep, false))
                    {
                        grndStep.OnCharacterStepIn(actor);
                        lastStep = grndStep;
                    }
                }
                else if (curGround != lastGround)
                {
                    if (lastStep != null)
                    {
                        lastStep.OnCharacterStepOut(actor);
                        lastStep = null;
                    }

                    lastGround = curGround;

                    if (IndexedMonoBehaviour<GroundStep>.TryGetMonoBehaviour(lastGround, out var grndStep, false))
                    {
                        grndStep.OnCharacterStepIn(actor);
                        lastStep = grndStep;
                    }
                }
            }
            else
            {
                // Leaving all ground sends one step-out; later null frames do nothing, because
                // lastGround is already null.
                if (lastGround != null)
                {
                    lastGround = null;

                    if (lastStep != null)
                    {
                        lastStep.OnCharacterStepOut(actor);
                    }

                    lastStep = null;
                }
            }
        }
    }
}
