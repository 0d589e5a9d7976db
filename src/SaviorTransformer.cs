/*
 * Scripted transformation that swaps the player character for a pre-spawned deer and plays a flash
 * and a dialogue. It then hands control back and starts the final enemy wave. Between the dialogue
 * and the camera change, the coroutine waits for ContinueTransformation to be called.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Events;

public class SaviorTransformer : MonoBehaviour
{
    public CharacterActorRuntimeSet Players;
    public Vector3 offset;

    public VirtualCameraHandler CameraDeerFight;
    public PlayerControlRouter PlayerControl;
    public DialogueTrigger dialogueTriggerFinal;

    public ObjectGameEvent flashbang;

    public EnemyWave LastWave;

    public GameObject DeerPrefab;

    private CharacterActor Deer;

    public UnityEvent OnTransform;
    public UnityEvent OnTransformDone;

    void Awake()
    {
        // Deactivating the prefab before instantiating makes the deer clone start inactive, and
        // the prefab is reactivated afterwards.
        DeerPrefab.gameObject.SetActive(false);

        Deer = Instantiate(DeerPrefab).GetComponent<CharacterActor>();

        DeerPrefab.gameObject.SetActive(true);
    }

    private bool continueTransformation;

    public void ContinueTransformation()
    {
        continueTransformation = true;
    }

    public bool CanContinue()
    {
        return continueTransformation;
    }

    public void StartTransformation()
    {
        StartCoroutine(StartTransformationCoroutine());
    }

    IEnumerator StartTransformationCoroutine()
    {
        PlayerControl.DisableControl(true);
        CharacterActor Boy = Players.getOne();

        Boy.gameObject.SetActive(false);
        Deer.gameObject.SetActive(true);

        var deerMovement = Deer.CharacterStateController.GetComponent<NormalMovement2D>();

        Deer.transform.position = Boy.Position + offset;
        Deer.Position = Boy.Position + offset;
        Deer.Velocity = Vector2.zero;
        Deer.Forward = new Vector3(1, 0, 0);
        Deer.ForceNotGrounded(10);

        // Input state moves from the boy's handler to the deer's before control is re-enabled.
        Boy.CharacterBrain.GetComponent<RewiredInputHandler>().PassStateTo(Deer.CharacterBrain.GetComponent<RewiredInputHandler>());
        
        flashbang.Raise(null);

        OnTransform.Invoke();

        yield return new WaitForSeconds(3);

        dialogueTriggerFinal.StartDialogue();

        // If ContinueTransformation was already called, this passes at once; the flag is cleared
        // afterwards so a later run waits again.
        yield return new WaitUntil(CanContinue);

        continueTransformation = false;
        
        CameraDeerFight.EnterWithBlend(new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 1.5f));
        PlayerControl.EnableControl(true);
        
        // Matches the 1.5 s camera blend, so the wave starts as the blend ends.
        yield return new WaitForSeconds(1.5f);

        LastWave.StartWave();

        OnTransformDone.Invoke();
    }
}
