/*
 * Shows elapsed time on an Image fill, inverted unless fill is set. OnFinished fires only if the
 * whole time passes without StopTimer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Timer : MonoBehaviour
{
    public UnityEvent OnFinished;
    public Image UIElement;
    public bool fill = false;
    public float StartProgress;

    void Start()
    {
        setProgress(StartProgress);
    }


    bool stopped;
    public void StartTimer(float time)
    {
        stopped = false;
        StartCoroutine(StartTimerCoroutine(time));
    }

    public void StopTimer()
    {
        stopped = true;
        setProgress(0);
    }

    private IEnumerator StartTimerCoroutine(float time)
    {
        stopped = false;
        float spent = 0;
        while(stopped==false && spent <= time)
        {
            yield return null;
            spent += Time.deltaTime;
            var progress = spent / time;
            setProgress(progress);
        }

        if(spent > time)
        {
            OnFinished.Invoke();
        }
    }

    public void setProgress(float progress)
    {
        // With fill false, progress 0.25 shows a fill of 0.75. StopTimer's 0 shows a full image.
        UIElement.fillAmount = fill ? progress : (1-progress);
    }
}
