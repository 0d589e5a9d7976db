/*
 * Links a trigger interactable to a CharacterActorSpawner and the save manager. Entering it stores
 * the spawner's spawn point in the current save, commits it, raises CheckpointGameSaved, records
 * analytics and stops it from saving again. Awake pushes its camera and music events into the
 * spawner, and while enabled it reacts to the spawner's spawn callback by invoking
 * OnSpawnedCheckpoint and deactivating listed objects.
 */
using UnityEngine;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using DV.Events;
using UnityEngine.Events;
using System.Collections.Generic;

public class Checkpoint : Interactable
{
	public CharacterActorSpawner spawner;

    public VoidGameEvent CheckpointGameSaved;

    public bool disableIfNotSpawned = false;

    /// <summary>
    /// Runs in the editor; a spawn point is kept only if the spawner accepts it, so the spawner
    /// must be assigned whenever spawnPoint is set.
    /// </summary>
    private void OnValidate()
    {
        if(spawnPoint != null)
        {
            if(spawner.canSetSpawnPoint(spawnPoint))
            {
                spawner.spawnPoint = spawnPoint;
            } else
            {
                spawnPoint = null;
            }

        }
    }

    [Header("SpawnPoint Params")]
    public VirtualCameraHandler checkpointCamera;
    public SceneSpawnPoint spawnPoint;

    [Header("Music Params")]
    public FMODEvent musicEvent;
    public FMODEvent ambientEvent;

    [Header("Spawned Changes")]
    public UnityEvent OnSpawnedCheckpoint;
    public List<GameObject> DisableOnSpawned;
    
    
    protected override void Awake()
    {
        base.Awake();

        if(spawner!=null)
        {
            // Together these branches give the spawner this checkpoint's camera unless
            // checkpointCamera is null and the spawner already has one; with several checkpoints
            // on one spawner, the last Awake wins.
            if (spawner.enableCamera == null)
            {
                spawner.enableCamera = checkpointCamera;
            }
            else if (spawner.enableCamera != null && checkpointCamera != null)
            {
                spawner.enableCamera = checkpointCamera;
            }

            

            // Music and ambient events are overwritten without checks, null included.
            spawner.musicEvent = musicEvent;
            spawner.ambientEvent = ambientEvent;
        }
    }

    private void OnEnable()
    {
        if (spawner!=null)
        {
            // Subscribing only while enabled keeps disabled checkpoints from reacting to spawns.
            spawner.onCharacterSpawned += characterSpawned;
        }
    }

    private void OnDisable()
    {
        if (spawner != null)
        {
            spawner.onCharacterSpawned -= characterSpawned;
        }
    }

    public void runOnSpawnedWolrdChanges()
    {
        OnSpawnedCheckpoint.Invoke();
        for (int i = 0; i < DisableOnSpawned.Count; ++i)
        {
            DisableOnSpawned[i].SetActive(false);
        }
    }

    private void characterSpawned()
    {
        runOnSpawnedWolrdChanges();
    }

    // Start is called before the first frame update
    void Start()
    {
        // The checkpoint already stored in the save does not save again, and returning here also
        // skips disableIfNotSpawned, so it stays active.
        if(isStoredCheckpoint())
        {
            interactableNow = false;
            return;
        }

        if(disableIfNotSpawned)
        {
            gameObject.SetActive(false);
        }
    }

    public void ActivateCheckpoint()
    {
        // After this, the next Enter saves again.
        interactableNow = true; // enable interactable
    }

    private bool isStoredCheckpoint()
    {
        return spawner.spawnPoint == SingletonScriptableObject<SaveGameManager>.Instance.CurrentSave.currentSpawnPoint;
    }

    public override void Enter(CharacterActor actor)
    {
        saveCheckpoint();
    }

    public override void Exit(CharacterActor actor) { }

    public override void Interact(CharacterActor actor)
    {
    }

    /// <summary>
    /// Skips the interactable check and analytics and leaves interactableNow unchanged.
    /// </summary>
    public void ForceSaveCheckpoint()
    {
        SingletonScriptableObject<SaveGameManager>.Instance.CurrentSave.currentSpawnPoint = spawner.spawnPoint;
        SingletonScriptableObject<SaveGameManager>.Instance.commitCurrentSave();

        CheckpointGameSaved.Raise(this, EventScope.Local);
    }

    public void ForceSaveCheckpointWithoutItems()
    {
        SingletonScriptableObject<SaveGameManager>.Instance.CurrentSave.currentSpawnPoint = spawner.spawnPoint;
        // Same as ForceSaveCheckpoint, but commits through the save manager's without-items path.
        SingletonScriptableObject<SaveGameManager>.Instance.commitCurrentSaveWithoutItems();

        CheckpointGameSaved.Raise(this, EventScope.Local);
    }

    private void storeCheckpoint()
    {
        // Cleared first, so later entries return early in saveCheckpoint until ActivateCheckpoint
        // runs.
        interactableNow = false;
        SingletonScriptableObject<SaveGameManager>.Instance.CurrentSave.currentSpawnPoint = spawner.spawnPoint;
        SingletonScriptableObject<SaveGameManager>.Instance.commitCurrentSave();

        CheckpointGameSaved.Raise(this, EventScope.Local);

        AnalyticsManager.RecordCheckpointReached(transform.position);
    }

    public void saveCheckpoint()
    {
        if (!interactableNow)
        {
            return;
        }
        storeCheckpoint();
    }

}
