/*
 * Hands this character to another CharacterBrain. Connect works only from Disconnected: it can
 * switch that brain's input map, clears the actions, stays in Connecting for connectionDelay, then
 * makes this the active AI behaviour, stores the brain and raises OnExternalControlStart.
 * Disconnect mirrors this from Connected and can hand control to disconnectToBehaviour. Each
 * update, updateControls writes actions according to the state: none while disconnected,
 * onConnection or onDisconnection during the delays, and the external brain's actions, minus
 * ActionsToSkip, while connected.
 */
using System.Collections;
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using UnityEngine.Events;
using static Lightbug.CharacterControllerPro.Core.CharacterActor;

public class AIExternalBrainBehaviour : AITransitionedBehaviour, ICharacterBrainControlled
{
    public string CustomInputMap = "";

    public enum State
    {
        Connecting,
        Connected,
        Disconecting,
        Disconnected
    }

    [System.NonSerialized]
    public State currentState = State.Disconnected;

    static CharacterActions emptyActions;

    public CharacterActions onConnection;
    public float connectionDelay;

    public CharacterActions onDisconnection;
    public float disconnectionDelay;
    public CharacterAIBehaviour disconnectToBehaviour;

    public List<string> ActionsToSkip;

    public UnityEvent OnExternalControlStart;
    public UnityEvent OnExternalControlEnd;

    CharacterBrain externalBrain;

    protected override void Awake()
    {
        base.Awake();
    }


    /// <summary>
    /// <para> Gets the value for useCamera. </para>
    /// </summary>
    public bool UseCamera() { return false; }

    public void Connect(CharacterBrain brain)
    {
        // Ignoring calls unless Disconnected keeps a second connection coroutine from starting
        // while one is running or active.
        if (currentState != State.Disconnected)
        {
            return;
        }

        StartCoroutine(connectCoroutine(brain));
    }

    public void Disconnect()
    {
        if (currentState != State.Connected)
        {
            return;
        }
        StartCoroutine(disconectCoroutine());
    }

    IEnumerator connectCoroutine(CharacterBrain brain)
    {
        if (!string.IsNullOrEmpty(CustomInputMap))
        {
            // Needs a RewiredInputHandler on the connecting brain. Disconnection later restores
            // the default map on the same stored brain.
            brain.GetComponent<RewiredInputHandler>().ChangeMapTo(CustomInputMap);
        }
        characterActions.SetValues(emptyActions);
        currentState = State.Connecting;
        yield return new WaitForSeconds(connectionDelay);
        // Activates this behaviour only if it is not already the current one.
        if (CharacterBrain.getCurrentAIBehaviour() != this) CharacterBrain.SetAIBehaviour(this);
        characterActions.SetValues(emptyActions);
        // externalBrain is set just before the state becomes Connected, because the Connected
        // branch of updateControls reads it.
        externalBrain = brain;
        currentState = State.Connected;
        OnExternalControlStart.Invoke();
    }

    IEnumerator disconectCoroutine()
    {
        if (!string.IsNullOrEmpty(CustomInputMap))
        {
            // Uses externalBrain, which is only set once a connection has finished. Disconnect
            // only runs from Connected, so it is set at this point.
            externalBrain.GetComponent<RewiredInputHandler>().SetMapToDefault();
        }
        characterActions.SetValues(emptyActions);
        currentState = State.Disconecting;
        yield return new WaitForSeconds(disconnectionDelay);
        characterActions.SetValues(emptyActions);
        // Hands control to the follow-up behaviour unless it is already active.
        if (disconnectToBehaviour != null && CharacterBrain.getCurrentAIBehaviour() != disconnectToBehaviour)
            CharacterBrain.SetAIBehaviour(disconnectToBehaviour);
        externalBrain = null;
        currentState = State.Disconnected;
        OnExternalControlEnd.Invoke();
    }

    public override void PosEnterBehaviour(float dt)
    {
        updateControls();
    }

    public override void PreUpdateBehaviour(float dt)
    {
        updateControls();
    }

    void updateControls()
    {
        switch (currentState)
        {
            case State.Disconnected:
                {
                    characterActions.SetValues(emptyActions);
                }
                break;
            case State.Connected:
                {
                    // Copies the external brain's actions first, then clears each named action, so
                    // those actions never reach this character.
                    characterActions.SetValues(externalBrain.CharacterActions);
                    for (int i = 0; i < ActionsToSkip.Count; i++)
                    {
                        characterActions.ResetAction(ActionsToSkip[i]);
                    }
                }
                break;
            case State.Connecting:
                {
                    characterActions.SetValues(onConnection);
                }
                break;
            case State.Disconecting:
                {
                    characterActions.SetValues(onDisconnection);
                }
                break;
        }
    }

    public override void ExitBehaviour(float dt)
    {
        base.ExitBehaviour(dt);
        // Leaves the character with no input once another behaviour takes over.
        characterActions.SetValues(emptyActions);
    }
}
