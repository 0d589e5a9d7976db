/*
 * Fades in a logo canvas group with a randomly chosen sprite animation while a scene loads, and
 * fades it out when loading is done. It also shows the logo for 2.34 s after a checkpoint save
 * unless trailer mode is on. Show and Hide are guarded by the showing flag, kill any running fade
 * first, and ignore time scale, so they still play when the game is paused.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using PowerTools;
using UnityEngine;
using UnityEngine.UI;

public class LoadingLogo : MonoBehaviour
{
    public Image auraImage;
    public CanvasGroup logoGroup;
    public List<AnimationClip> clipOptions;
    public SimpleSpriteAnimator simpleAanimator;
    private bool showing;
    private int coroutineIndex;

    [Header("Events")]
    public VoidGameEvent SceneStartedLoading;
    public VoidGameEvent SceneDoneLoading;
    public VoidGameEvent CheckpointGameSaved;

    void Awake()
    {
        showing = false;
        logoGroup.alpha = 0;
        SceneStartedLoading.AddListener(this.gameObject, OnStartedLoadingScene);
        SceneDoneLoading.AddListener(this.gameObject, OnDoneLoadingScene);
        CheckpointGameSaved.AddListener(this.gameObject, OnGameSaved);
    }

    bool OnStartedLoadingScene(Context ctx, Void v)
    {
        Show();

        return false;
    }

    bool OnGameSaved(Context ctx, Void v)
    {
        if (BuildGameManager.Instance.TrailerMode)
        {
            // no loading screen on trailer mode
            return false;
        }
        StartCoroutine(ShowFor(2.34f));
        return false;
    }

    bool OnDoneLoadingScene(Context ctx, Void v)
    {
        Hide();

        return false;
    }

    IEnumerator ShowFor(float time)
    {
        // Each timer takes a ticket, and only the latest may hide the logo; for example, saves at
        // 0 s and 1 s hide it once at 3.34 s, not at 2.34 s.
        coroutineIndex++;
        int index = coroutineIndex;

        Show();
        // The realtime wait keeps the timer running while the game is paused.
        yield return new WaitForSecondsRealtime(time);
        if (index == coroutineIndex)
        {
            Hide();
        }
    }

    public void Show()
    {
        if (showing)
        {
            return;
        }
        showing = true;

        logoGroup.DOKill();
        logoGroup.DOFade(1, 0.25f).SetUpdate(true);
        // Picks a clip uniformly; the integer Range excludes its upper bound, so every list index
        // can be chosen.
        simpleAanimator.PlayClip(clipOptions[UnityEngine.Random.Range(0, clipOptions.Count)]);
    }

    public void Hide()
    {
        if (!showing)
        {
            return;
        }
        showing = false;

        logoGroup.DOKill();
        logoGroup.DOFade(0, 0.25f).SetUpdate(true);

        if (Camera.main != null)
        {
            FixedAspectRatioCamera fixedAspectRatioCamera = Camera.main.GetComponent<FixedAspectRatioCamera>();
            if (fixedAspectRatioCamera != null)
            {
                fixedAspectRatioCamera.ForceCullIn(0.52f);
            }
        }
    }
}
