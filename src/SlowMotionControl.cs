/*
 * Provides hit-freeze slow motion driven by game events. A freeze request drops Time.timeScale to
 * 0.02, then restores 1 after a real-time wait. It restores only if no newer freeze or pause
 * happened meanwhile, tracked by the shared index counter.
 */
using System.Collections;
using System.Collections.Generic;
using DV.Events;
using UnityEngine;

public class SlowMotionControl : MonoBehaviour
{
    public FloatGameEvent onFreeze;
    public VoidGameEvent onPaused;
    public VoidGameEvent onUnPaused;
    public float defaultFreeze = 0.05f;

    private bool freezed = false;
    private int index = 0;

    public void Awake()
    {
        this.onPaused.AddListener(this.gameObject, OnPaused);
        this.onUnPaused.AddListener(this.gameObject, OnUnPaused);
        this.onFreeze.AddListener(this.gameObject, OnFreeze);
    }

    private bool OnFreeze(Context ctx, float time)
    {
        // A zero or negative duration falls back to defaultFreeze.
        this.OnFreeze(time <= 0 ? defaultFreeze : time);
        return false;
    }

    private bool OnPaused(Context ctx, Void a)
    {
       
        // Bumping index keeps any running freeze from restoring timeScale to 1.
        this.index += 1;
        this.freezed = false;
        return false;
    }

    private bool OnUnPaused(Context ctx, Void a)
    {
        return false;
    }

    private void OnFreeze(float time)
    {
        StartCoroutine(this.freezeCoroutine(time));
    }

    private IEnumerator freezeCoroutine(float time)
    {
        index += 1;
        // For example, two overlapping freezes take index 1 and 2; the first wakes, sees 2, and
        // leaves timeScale alone.
        var current = index;
        UnityEngine.Time.timeScale = 0.02f;
        this.freezed = true;
        // Real-time wait, since scaled time crawls at 2%.
        yield return new WaitForSecondsRealtime(time);

        if (current == index)
        {
            UnityEngine.Time.timeScale = 1f;
            this.freezed = false;
        }
    }
}
