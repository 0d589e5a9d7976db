/*
 * Debug shortcuts. Number keys 0–9, or 10–19 with Shift, pick a spawn point, store it in the
 * current save and raise a scene-load event. Holding V passes the number-key index to
 * GiveVanitasIndex instead. Keys listed in DebugSounds play one-shot sounds at the main listener.
 */
using DV.Utils;
using FMOD.Studio;
using FMODUnity;
using Rewired;
using System.Collections.Generic;
using UnityEngine;

public class DebugSpawnLoader : MonoBehaviour
{
    public SceneLoadGameEvent SceneLoadEvent;
    public bool SkipSameSceneListCheck = false;
    public List<SceneSpawnPoint> SpawnPoints;
    public List<AudioKeyMap> DebugSounds;

    [System.Serializable]
    public class AudioKeyMap
    {
        public KeyCode Key;
        public EventReference Sound;
    }

    Player player;
    /// <summary>
    /// Set after the first load, so each instance loads a spawn point only once; sounds keep
    /// working after that.
    /// </summary>
    bool loaded;

    void Start()
    {
        player = ReInput.players.GetPlayer(RewiredInputHandler.MainPlayerName);
    }

    void Update()
    {
        int index = -1;

        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            index = 0;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            index = 1;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            index = 2;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            index = 3;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            index = 4;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            index = 5;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            index = 6;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            index = 7;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            index = 8;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            index = 9;
        }

        // While V is held, the call is made every frame with index -1 when no number key was
        // pressed, and everything below is skipped.
        if (Input.GetKey(KeyCode.V))
        {
            SingletonScriptableObject<SaveGameManager>.Instance.GiveVanitasIndex(index);
            return;
        }

        for (int i = 0; i < DebugSounds.Count; i++)
        {
            if (Input.GetKeyDown(DebugSounds[i].Key))
            {
                DebugSounds[i].Sound.PlayOneShot(FollowCameraAudioListener.MainListener.transform);
            }
        }

        if (index >= 0)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                index += 10;
            }
        }
        if (loaded)
        {
            return;
        }
        // Indices past the list or entries cleared by OnValidate are ignored.
        if (index < 0 || index >= SpawnPoints.Count || SpawnPoints[index] == null)
        {
            return;
        }
        loaded = true;

        // The spawn point is stored and the save committed before the load event is raised.
        SingletonScriptableObject<SaveGameManager>.Instance.CurrentSave.currentSpawnPoint = SpawnPoints[index];
        SingletonScriptableObject<SaveGameManager>.Instance.commitCurrentSave();
        SceneLoadEvent.Raise(this, DV.Events.EventScope.Scene, new SceneLoad()
        {
            spawnPoint = SpawnPoints[index]
        }, gameObject);
    }

    /// <summary>
    /// In the editor, any spawn point whose scene path differs from this object's scene is logged
    /// and set to null, unless SkipSameSceneListCheck is on.
    /// </summary>
    private void OnValidate()
    {
        if (SpawnPoints != null && !SkipSameSceneListCheck)
        {
            for (int i = 0; i < SpawnPoints.Count; i++)
            {
                if (SpawnPoints[i] == null)
                {
                    continue;
                }
                if (gameObject.scene.path != SpawnPoints[i].scene.ScenePath)
                {
                    Debug.LogError("The selected Spawn Point is not on the same scene as the this actor spawner: " + gameObject.scene.path + " vs " + SpawnPoints[i].scene.ScenePath);
                    SpawnPoints[i] = null;
                }
            }
        }
    }
}
