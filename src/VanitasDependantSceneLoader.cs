/*
 * Records the scene as finished at this object's position, then raises a delayed scene-load event.
 * The spawn point is AllVanitasScene when the save holds every vanitas, and SomeVanitasScene
 * otherwise.
 */
using Cinemachine;
using DV.Events;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VanitasDependantSceneLoader : MonoBehaviour
{
    public SceneSpawnPoint AllVanitasScene;
    public SceneSpawnPoint SomeVanitasScene;

    public SceneLoadGameEvent LoadSceneEvent;

    public void LoadScene()
    {
        LoadSceneDelayed(0);
    }
    /// <summary>
    /// The analytics record is made when this is called, before the delay runs out.
    /// </summary>
    public void LoadSceneDelayed(float delay)
    {
        AnalyticsManager.RecordSceneFinished(transform.position);

        if (SaveGameManager.Instance.HasAllVanitas)
            LoadSceneEvent.RaiseDelayed(this, default(EventScope), new SceneLoad() { spawnPoint = AllVanitasScene }, delay, null);
        else
            LoadSceneEvent.RaiseDelayed(this, default(EventScope), new SceneLoad() { spawnPoint = SomeVanitasScene }, delay, null);
    }
}
