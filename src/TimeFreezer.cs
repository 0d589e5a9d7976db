/*
 * Answers freeze events by slowing Time.timeScale to 0.02 for a real-time duration. Freeze events
 * are ignored while paused, and a counter ensures only the latest freeze restores normal speed.
 */
using DV.Events;
using System.Collections;
using UnityEngine;

public class TimeFreezer : MonoBehaviour
{
    public float defaultFreeze = 0.05f;

    public FloatGameEvent onFreeze;

    public VoidGameEvent onPaused;
    public VoidGameEvent onUnPaused;

    private bool freezed;
    private bool paused;

    private int index;

    public void Awake()
    {
        freezed = false;
        onPaused.AddListener(gameObject, OnPaused);
        onUnPaused.AddListener(gameObject, OnUnPaused);
        onFreeze.AddListener(gameObject, OnFreeze);
    }

    private bool OnFreeze(Context ctx, float time)
    {
        if(!paused)
            OnFreeze(time <= 0 ? defaultFreeze : time);
        return false;
    }

    private bool OnPaused(Context ctx, Void a)
    {
        // Bumping index and clearing freezed stop any pending freeze from setting timeScale back
        // to 1 after the pause.
        index++;
        freezed = false;
        paused = true;
        return false;
    }

    private bool OnUnPaused(Context ctx, Void a)
    {
        paused = false;
        return false;
    }

    private void OnFreeze(float time)
    {
        StartCoroutine(freezeCoroutine(time));
    }

    private IEnumerator freezeCoroutine(float time)
    {
        index++;
        int current = index;
        freezed = true;
        Time.timeScale = 0.02f;
        yield return new WaitForSecondsRealtime(time);
        // Only the newest freeze restores speed, and only while the scale is still 0.02. If a 0.05
        // freeze is overlapped by a 0.2 one, the 0.2 one does the restoring.
        if (freezed && current == index && Time.timeScale == 0.02f)
        {
            Time.timeScale = 1;
            freezed = false;
        }
    }
}
