/*
 * Drives scene transitions behind a full-screen black image. A scene-load event starts loadScene,
 * and so does player death, which reloads the save and raises a scene load for the saved spawn
 * point. loadScene sets the loading flag, disables player control, fades to black, hands the spawn
 * point to the spawner, optionally swaps FMOD sample data and starts an async load. When Unity
 * reports the scene loaded, EnableScene waits for sample loading and a half-second minimum, fades
 * back in, raises done-loading and re-enables control. The loading flag joins the two halves:
 * requests during a load are dropped, and sceneLoaded callbacks outside a load are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneLoader : MonoBehaviour
{
    [Header("Scene Loading")] public SceneLoadGameEvent SceneLoadEvent;
    public VoidGameEvent SceneStatedLoading;
    public VoidGameEvent SceneDoneLoading;

    public bool preloadBanks = false;
    
    [Header("Player Control")]
    public VoidGameEvent disablePlayerControl;
    public VoidGameEvent enablePlayerControl;
    
    [Header("Audio")]
    

    [BankRef]
    public List<string> InitialBanks;

    public List<SceneBank> SceneBankMapping;
    
    
    [Header("References")]
    public PlayerDeadGameEvent PlayerDead;
    public Image blackOverlay;

    public float blackFadeTime = .75f;

    /// <summary>
    /// Returned for scenes with no mapping; callers only read it, so one shared instance is enough.
    /// </summary>
    private List<string> emptyList = new List<string>(1);
    private bool loading;
    /// <summary>
    /// Reused by getBanksToLoad on every call, so a returned list is overwritten by the next call.
    /// </summary>
    private List<string> loadBuffer = new List<string>(5);
    private float loadTimeStart;
    private List<string> unloadBuffer = new List<string>(5);

    private void Awake()
    {
        if (preloadBanks)
            LoadInitialBanks();

        SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;

        SceneLoadEvent.AddListener(gameObject, OnLoadSceneEvent);
        PlayerDead.AddListener(gameObject, OnPlayerDead);

        // The overlay starts opaque so the first scene is revealed by the finishing pass that
        // Start triggers.
        blackOverlay.color = blackOverlay.color.withAlpha(1f);
    }

    private void OnDestroy()
    {
        // sceneLoaded is a static event, so the handler must be removed or it would keep firing
        // for a destroyed loader.
        SceneManager.sceneLoaded -= SceneManagerOnSceneLoaded;
    }

    private void Start()
    {
        // Setting loading first lets SceneManagerOnSceneLoaded run EnableScene for the scene
        // already open; the Scene argument is unused, so default is passed.
        loading = true;
        disablePlayerControl.Raise(this, EventScope.Global, gameObject);
        SceneManagerOnSceneLoaded(default, LoadSceneMode.Single);
    }

    public void FadeToBlack(float time)
    {
        // Killing any running tween first keeps a fade-out and a fade-in from fighting over the
        // alpha.
        blackOverlay.DOKill();
        // SetUpdate(true) runs the tween on unscaled time, so the fade still plays while the time
        // scale is frozen.
        blackOverlay.DOFade(1, time).SetUpdate(true);
    }

    public void FadeToClear(float time)
    {
        blackOverlay.DOKill();
        blackOverlay.DOFade(0, time).SetUpdate(true);
    }

    private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!loading)
            return;

        StartCoroutine(EnableScene());
    }

    private IEnumerator EnableScene()
    {
        // Time scale is restored first because the WaitForSeconds below uses scaled time and would
        // never finish at a scale of zero.
        PauseMenuUI.UnFreezeTimeScale();
        PauseMenuUI.setDialoguePauseTo(false);
        System.GC.Collect();
        // Sets a floor of half a second: if sample loading took 0.2 s, the code waits 0.3 s more;
        // at 0.7 s it does not wait.
        loadTimeStart = Time.realtimeSinceStartup;
        if (preloadBanks)
            while (RuntimeManager.AnySampleDataLoading())
                yield return null;
        float loadTime = Time.realtimeSinceStartup - loadTimeStart;
        if (loadTime < .5f)
            yield return new WaitForSeconds(.5f - loadTime);

        FadeToClear(blackFadeTime);

        // loading is cleared before the fade-in ends, so a new load request is accepted during the
        // last blackFadeTime seconds.
        loading = false;
        SceneDoneLoading.Raise(this, EventScope.Global, null);
        // Control returns only once the overlay has finished clearing.
        yield return new WaitForSecondsRealtime(blackFadeTime);
        enablePlayerControl.Raise(this, EventScope.Global, gameObject);
        PauseMenuUI.LoadingScene = false;
    }

    private bool OnPlayerDead(Context ctx, PlayerDead playerDead)
    {
        // Defaults used for the analytics record when the event carries no player.
        var playerPos = Vector2.zero;
        var playerName = "";
        if (playerDead.player != null)
        {
            playerPos = playerDead.player.Position;
            playerName = playerDead.player.name;
        }

        AnalyticsManager.RecordPlayerDied(playerPos, playerName, playerDead.harmEntityName);

        // The save is reloaded before currentSpawnPoint is read, so the respawn uses the reloaded
        // save's spawn point.
        SaveGameManager.Instance.reloadCurrentSave();
        SceneLoadEvent.Raise(this, EventScope.Global, new SceneLoad
        {
            spawnPoint = SaveGameManager.Instance.CurrentSave.currentSpawnPoint
        }, gameObject);
        return false;
    }

    private bool OnLoadSceneEvent(Context ctx, SceneLoad sceneLoad)
    {
        // Set even if loadScene then drops the request because a load is running; EnableScene
        // clears it at the end of that load.
        PauseMenuUI.LoadingScene = true;
        StartCoroutine(loadScene(sceneLoad));
        return false;
    }

    public IEnumerator loadScene(SceneLoad sceneLoad)
    {
        // A request made during a load is ignored.
        if (loading)
            yield break;
        loading = true;
        disablePlayerControl.Raise(this, EventScope.Global, gameObject);

        FadeToBlack(blackFadeTime);
        // Realtime wait so the screen is fully black before anything changes, even with time
        // frozen.
        yield return new WaitForSecondsRealtime(blackFadeTime);

        SceneStatedLoading.Raise(this, EventScope.Global, null);

        // Static handoff read by the spawner once the next scene is loaded.
        CharacterActorSpawner.nextSpawnPoint = sceneLoad.spawnPoint;
        if (preloadBanks)
        {
            // Both bank diffs compare against the active scene, so they must run before
            // LoadSceneAsync, while the old scene is still active.
            UnloadCurrentBanks(sceneLoad.spawnPoint.scene.ScenePath);
            LoadNextBanks(sceneLoad.spawnPoint.scene.ScenePath);
        }
        // The coroutine ends here; the rest of the transition runs from the sceneLoaded callback.
        SceneManager.LoadSceneAsync(sceneLoad.spawnPoint.scene.ScenePath);
    }

    private List<string> getBanksForScene(string path)
    {
        // The first mapping whose path matches wins; later duplicates are never reached.
        for (var i = 0; i < SceneBankMapping.Count; i++)
            if (SceneBankMapping[i].scene.ScenePath == path)
                return SceneBankMapping[i].banks;
        return emptyList;
    }

    /// <summary>
    /// Returns next-scene banks not in the current scene: current {A, B} and next {B, C} give {C}.
    /// </summary>
    private List<string> getBanksToLoad(string nextScene)
    {
        //Plus Banks thats will need to be load on the new scene
        var NextBanks = getBanksForScene(nextScene);
        //Current Banks in the CurrentScene
        var CurrenBanks = getBanksForScene(SceneManager.GetActiveScene().path);

        //Setting the Load Bufffer
        loadBuffer.Clear();

        for (var i = 0; i < NextBanks.Count; i++)
        {
            if (CurrenBanks.Contains(NextBanks[i]))
                continue;
            loadBuffer.Add(NextBanks[i]);
        }

        return loadBuffer;
    }

    /// <summary>
    /// Returns current-scene banks not used by the next scene: current {A, B} and next {B, C} give
    /// {A}.
    /// </summary>
    private List<string> getBanksToUnLoad(string nextScene)
    {
        //Banks thats will need to be loaded on the new scene
        var NextBanks = getBanksForScene(nextScene);
        //Current Banks in the CurrentScene
        var CurrenBanks = getBanksForScene(SceneManager.GetActiveScene().path);

        //Setting the Unload Buffer
        unloadBuffer.Clear();

        for (var i = 0; i < CurrenBanks.Count; i++)
        {
            if (NextBanks.Contains(CurrenBanks[i]))
                continue;
            unloadBuffer.Add(CurrenBanks[i]);
        }

        return unloadBuffer;
    }

    private void LoadInitialBanks()
    {
        for (var i = 0; i < InitialBanks.Count; i++)
            try
            {
                // A bank that fails to load is logged and skipped, so the remaining banks still
                // load.
                RuntimeManager.GetBank(InitialBanks[i]).loadSampleData();
            }
            catch (BankLoadException e)
            {
                RuntimeUtils.DebugLogException(e);
            }
    }

    private void LoadNextBanks(string nextScenePath)
    {
        var banksToLoad = getBanksToLoad(nextScenePath);
        for (var i = 0; i < banksToLoad.Count; i++)
            try
            {
                RuntimeManager.GetBank(banksToLoad[i]).loadSampleData();
            }
            catch (BankLoadException e)
            {
                RuntimeUtils.DebugLogException(e);
            }

        // Blocks until all sample data has loaded, and only when something was requested.
        if (banksToLoad.Count > 0)
            RuntimeManager.WaitForAllSampleLoading();
    }

    private void UnloadCurrentBanks(string nextScenePath)
    {
        var banksToUnload = getBanksToUnLoad(nextScenePath);
        for (var i = 0; i < banksToUnload.Count; i++)
        {
            Debug.Log("- Unloading Samples from " + banksToUnload[i]);
            RuntimeManager.GetBank(banksToUnload[i]).unloadSampleData();
        }
    }

    #region Inner Structures

    /// <summary>
    /// Inspector entry mapping one scene to the FMOD banks whose sample data it needs.
    /// </summary>
    [System.Serializable]
    public class SceneBank
    {
        public SceneReference scene;
        [BankRef]
        public List<string> banks;
    }

    #endregion
}
