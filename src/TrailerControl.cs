using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DV.Utils;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays the trailer, then loads the demo or game scene once it ends or is skipped.
/// </summary>
public class TrailerControl : MonoBehaviour
{
    [Header("Blur Image")]
    public float fadeOutTime = 3f;
    public float videoPlayTime = 2f;
    public Ease fadeEasing = Ease.InQuad;
    public float delayBeforeSkipVideo = 2f;
    
    [Header("Scene Transition")]
    public float overlayFadeOutTime = 1f;
    public Ease overlayFadeEasing = Ease.InQuad;
    public UnityEvent OnVideoDone;
    public UnityEvent OnVideoStart;

    private bool firstTimePlayed = true;

    public SceneLoadGameEventTrigger DemoTrigger;
    public SceneLoadGameEventTrigger GameTrigger;

    private void Start()
    {
        // Starts fully black and with the wishlist image hidden; the overlay fades out once the
        // video is prepared.
        blackOverlay.color = Color.black;
        whishlistImage.color = whishlistImage.color.withAlpha(0f);
        
        this.videoPlayer.prepareCompleted += source =>
        {
            StartCoroutine(VideoPlayerOnPrepareCompleted(source));
        };
        this.videoPlayer.loopPointReached += VideoPlayerOnLoopPointReached;
        this.videoPlayer.started += VideoPlayerOnStarted;
        // Preparation is asynchronous; the texture is assigned and playback begins in the
        // prepareCompleted handler.
        this.videoPlayer.Prepare();
        
    }

    [Header("References")]
    public VideoPlayer videoPlayer;
    public RawImage videoRawImage;
    public Image blackOverlay;
    public Image whishlistImage;
    public EventReference videoAudio;

    FMODEventPlayer soundPlayer;
    private void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    private void VideoPlayerOnStarted(VideoPlayer source)
    {
        
        // started can fire more than once; the start event and audio run only for the first start.
        if (!firstTimePlayed)
            return;
        firstTimePlayed = false;
        OnVideoStart.Invoke();
        soundPlayer.Play(videoAudio);
        StartCoroutine(ShowSkipVideo());
    }

    [NaughtyAttributes.Button]
    public void ResetVideoSkipping()
    {
        PlayerPrefs.DeleteKey(WATCHED_VIDEO);
    }
    
    public const string WATCHED_VIDEO = "watched_video";
    public const string SKIPPED_VIDEO = "skipped_video";
    
    /// <summary>
    /// Only ShowSkipVideo sets this true, after delayBeforeSkipVideo seconds.
    /// </summary>
    bool canSkipVideo = false;

    IEnumerator ShowSkipVideo()
    {
        yield return new WaitForSeconds(delayBeforeSkipVideo);
        canSkipVideo = true;
    }
    
    private void VideoPlayerOnLoopPointReached(VideoPlayer source)
    {
        // Blocks a skip from starting a second FinishedVideo after the natural end.
        canSkipVideo = false;
        PlayerPrefs.SetInt(WATCHED_VIDEO, 1);
        StartCoroutine(FinishedVideo(false));
    }

    void Update()
    {
        
    }

    public void SkipVideo()
    {
        if (canSkipVideo)
            StartCoroutine(FinishedVideo(true));
    }

    IEnumerator FinishedVideo(bool skipped)
    {
        canSkipVideo = false;
        // Stored as 1 or 0 every time so a stale skip flag does not persist.
        if (skipped)
            PlayerPrefs.SetInt(SKIPPED_VIDEO, 1);
        else 
            PlayerPrefs.SetInt(SKIPPED_VIDEO, 0);
        
        soundPlayer.Stop(videoAudio);
        OnVideoDone.Invoke();
        // Demo builds fade to black, show the wishlist image 0.7 s each, hold 4 s, then load the
        // demo scene.
        if (SingletonScriptableObject<SaveGameManager>.Instance.isDemo)
        {
            yield return blackOverlay.DOFade(1f, 0.7f).SetEase(fadeEasing).WaitForCompletion();
            yield return whishlistImage.DOFade(1f, 0.7f).SetEase(fadeEasing).WaitForCompletion();
            yield return new WaitForSeconds(4f);
            DemoTrigger.Trigger();
        }
        else
        {
            GameTrigger.Trigger();
        }
            
        
    }

    IEnumerator VideoPlayerOnPrepareCompleted(VideoPlayer source)
    {
        videoRawImage.texture = videoPlayer.texture;
        // Playback starts two seconds in.
        videoPlayer.time = 2;
        videoPlayer.Play();
      
        blackOverlay.DOFade(0f, 0.7f).SetEase(fadeEasing);
        
        videoPlayer.Play();
        yield break;
    }
}
