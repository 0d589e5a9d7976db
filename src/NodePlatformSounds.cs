/*
 * Adds an FMODEventPlayer in Awake and plays movingPlatform on this transform while the
 * NodeBasedPlatform on the same object is not paused, following its PausedChanged event.
 */
using FMODUnity;
using Lightbug.CharacterControllerPro.Demo;
using UnityEngine;

public class NodePlatformSounds : MonoBehaviour
{
    #region INSPECTOR
    public EventReference movingPlatform;
    #endregion

    private NodeBasedPlatform platform;
    private FMODEventPlayer soundPlayer;

    private void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
        platform = gameObject.GetComponent<NodeBasedPlatform>();
    }

    private void OnEnable() => platform.PausedChanged += OnPauseChanged;

    private void Start() {
        // The handler runs only when PausedChanged is raised, so Start covers the platform's state
        // at launch.
        if (!platform.Paused) {
            soundPlayer.Play(movingPlatform, transform, true);
        }
    }

    private void OnDisable() => platform.PausedChanged -= OnPauseChanged;

    public void OnPauseChanged(bool paused)
    {
        if (paused)
        {
            soundPlayer.Stop(movingPlatform);
        } else
        {
            soundPlayer.Play(movingPlatform, transform, true);
        }
    }

    public void StopSound()
    {
        // Disabling the component first unsubscribes it through OnDisable, so later pause changes
        // can't restart the sound once it is stopped.
        this.enabled = false;
        OnPauseChanged(true);
    }
}
