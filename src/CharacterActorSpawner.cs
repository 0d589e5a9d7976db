/*
 * Places the player actor when a scene loads. Awake of each spawner compares its point with the
 * static nextSpawnPoint request and spawns directly or through redirectTo, optionally updating the
 * save. Start clears the request once it is consumed. If this spawner loaded an actor, Start waits
 * two frames, then fires the spawn callbacks, cuts to the camera and raises music and ambience
 * events. OnValidate rejects points from another scene or points already used by another active
 * spawner.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class CharacterActorSpawner : MonoBehaviour
{
    /// <summary>
    /// Static request shared across scene loads: the point the next loaded scene should spawn at.
    /// </summary>
    [System.NonSerialized]
    public static SceneSpawnPoint nextSpawnPoint;

    public SceneSpawnPoint spawnPoint;

    public GameObject actor;

    public bool debugSpawner;

    public bool saveWhenSpawnHere = false;
    public bool clearItemsWhenSpawnHere = false;

    public CharacterActorSpawner redirectTo;

    [Space]
    public VirtualCameraHandler enableCamera;

    [Header("Sound")]
    public FMODGameEvent FMODMusicEvent;
    public FMODGameEvent FMODAmbientEvent;

    public FMODEvent musicEvent;
    public FMODEvent ambientEvent;

    public UnityEvent OnCharacterSpawned;

    public System.Action onCharacterSpawned;

    bool actorLoaded = false;

    void Awake()
    {
        // Because && binds tighter than ||, this spawns when the point matches an unconsumed
        // request, or when nothing was requested and debugSpawner is set.
        if (!actorLoaded && (spawnPoint != null && nextSpawnPoint == spawnPoint) || (nextSpawnPoint == null && debugSpawner))
        {
            if (redirectTo != null)
                redirectTo.Spawn();
            else
                Spawn();

            if (debugSpawner)
            {
                SaveGameManager.Instance.CurrentSave.currentSpawnPoint = spawnPoint;
                SaveGameManager.Instance.CurrentSave.worldItems.Clear();
                SaveGameManager.Instance.commitCurrentSave();
            }
        }
    }

    void Spawn()
    {
        // Both save changes are written together with a single commit only when at least one
        // applies.
        if (saveWhenSpawnHere)
        {
            SaveGameManager.Instance.CurrentSave.currentSpawnPoint = spawnPoint;
        }

        if (clearItemsWhenSpawnHere)
        {
            SaveGameManager.Instance.CurrentSave.worldItems.Clear();
        }

        if (clearItemsWhenSpawnHere || saveWhenSpawnHere)
        {
            SaveGameManager.Instance.commitCurrentSave();
        }



        // Set even when no actor prefab is assigned, so Start still runs the callbacks, camera and
        // audio.
        actorLoaded = true;
        if (actor != null)
        {
            GameObject go = Instantiate<GameObject>(actor, transform.position, transform.rotation);

            AnalyticsManager.RecordSceneLoaded(transform.position);
        }
    }

    public bool canSetSpawnPoint(SceneSpawnPoint s)
    {
        // Points must belong to this spawner's scene and not already be used by another active
        // spawner here. Each rejection is logged with the reason.
        if (gameObject.scene.path != s.scene.ScenePath)
        {
            Debug.LogError("The selected Spawn Point is not on the same scene as the this actor spawner: " + gameObject.scene.path + " vs " + s.scene.ScenePath);
            return false;
        }

        foreach (CharacterActorSpawner cS in GameObject.FindObjectsOfType<CharacterActorSpawner>(true))
        {
            if (cS != this)
            {
                if (cS.spawnPoint == s && cS.gameObject.activeInHierarchy)
                {
                    Debug.LogError("The selected Spawn Point is already set on another active spawner on this scene", cS.gameObject);
                    return false;
                }
            }
        }

        return true;
    }

    void OnValidate()
    {
        if (spawnPoint != null && !canSetSpawnPoint(spawnPoint))
            spawnPoint = null;
    }

    IEnumerator Start()
    {
        // Consumes the request so a later load without a new request does not reuse it.
        if (nextSpawnPoint == spawnPoint)
            nextSpawnPoint = null;

        if (actorLoaded)
        {
            // Two frames pass before the callbacks fire, so the actor instantiated in Awake has
            // run its Start by then.
            yield return null;
            yield return null;
            OnCharacterSpawned.Invoke();
            
            onCharacterSpawned?.Invoke();

            if (enableCamera != null)
            {
                // A zero-length cut and a direct move of the main camera avoid a blend from the
                // previous camera position.
                enableCamera.EnterWithBlend(new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0));
                Camera.main.transform.position = enableCamera.vCamera.transform.position;
            }

            FMODMusicEvent.Raise(this, DV.Events.EventScope.SelfOnly, musicEvent);
            FMODAmbientEvent.Raise(this, DV.Events.EventScope.SelfOnly, ambientEvent);
        }
    }
}
