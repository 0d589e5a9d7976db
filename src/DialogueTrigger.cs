/*
 * Starts a Dialogue System conversation through its OnUse trigger and runs the surrounding
 * bookkeeping. While dialogue runs, the player's actor input is disabled, Rewired is limited to
 * the Extras and UI maps, and a parent PlayableDirector can be paused. DialogueEnded restores
 * actor control and resumes the director. Timeline DialogueMarkers can also start a conversation
 * through OnNotify.
 */
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using PixelCrushers.DialogueSystem;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

public class DialogueTrigger : MonoBehaviour, INotificationReceiver
{
    public DialogueSystemTrigger trigger;
    public CharacterActorRuntimeSet players;
    CharacterActor actor;

    PlayableDirector director;
    Player player;

    public UnityEvent OnStart;
    public UnityEvent OnEnd;

    public Action onEnd;
    public Action onStart;

    bool controlParentDirector;

    private void Awake()
    {
        // Forcing OnUse means the conversation starts only through the explicit trigger.OnUse call
        // in StartDialogue.
        trigger.trigger = DialogueSystemTriggerEvent.OnUse;
        director = gameObject.FindComponentInAncestors<PlayableDirector>();
    }

    private void Start()
    {
        player = ReInput.players.GetPlayer(RewiredInputHandler.MainPlayerName);
    }

    public void StartDialogue()
    {
        StartDialogue((CharacterActor)null);
    }

    public void StartDialogueDisablingControl()
    {
        StartDialogue(players.getOne());
    }

    public void StartDialogue(Collider2D other)
    {
        // TryGetValue sets actor to null when the collider is not cached, so the dialogue then
        // starts without disabling control.
        CharacterActor.ActorColliderCache.TryGetValue(other, out actor);
        StartDialogue(actor);
    }

    public void StartDialogue(Transform other)
    {
        StartDialogue(other.gameObject.GetComponent<Collider2D>());
    }

    public void StartDialogue(CharacterActor actor)
    {
        this.actor = actor;
        if (actor != null)
        {
            // Only the given actor's control is disabled; a null actor leaves movement input
            // alone.
            actor.CharacterBrain.GetComponent<RewiredInputHandler>().DisableControl(this);
        }

        // All maps are switched off first, then only the Extras and UI default maps are turned
        // back on.
        player.controllers.maps.SetAllMapsEnabled(false);
        player.controllers.maps.SetMapsEnabled(true, "Extras", "Default");
        player.controllers.maps.SetMapsEnabled(true, "UI", "Default");

        SingletonScriptableObject<SaveGameManager>.Instance.lastDialogueTrigger = this;
        trigger.OnUse(transform);
        OnStart.Invoke();
        onStart?.Invoke();
        if (controlParentDirector && director != null)
        {
            director.Pause();
        }
    }

    public void DialogueEnded()
    {
        // Control comes back 0.5s later rather than at once, and only if an actor was recorded at
        // the start.
        actor?.CharacterBrain.GetComponent<RewiredInputHandler>().EnableControlDelayed(this, 0.5f);
        OnEnd.Invoke();
        onEnd?.Invoke();
        if (controlParentDirector && director != null)
        {
            director.Play();
        }
    }

    /// <summary>
    /// Records each marker once, so markers flagged "once" fire only the first time.
    /// </summary>
    List<DialogueMarker> triggeredMarkers = new List<DialogueMarker>();

    public void OnNotify(Playable origin, INotification notification, object context)
    {
        if (notification is DialogueMarker)
        {
            var marker = notification as DialogueMarker;
            if (marker != null && marker.active)
            {
                if (marker.once && triggeredMarkers.Contains(marker))
                {
                    return;
                }
                // A marker's settings replace the conversation and director handling before the
                // dialogue starts. Marker-started dialogue passes no actor.
                controlParentDirector = marker.controlDirector;
                this.trigger.conversation = marker.conversation;
                if (!triggeredMarkers.Contains(marker))
                {
                    triggeredMarkers.Add(marker);
                }
                StartDialogue();
            }
        }
    }
}
