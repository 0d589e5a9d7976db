/*
 * Runs the title screen as a small state machine over three canvas groups (main menu, save-slot
 * list, level list) plus a separate settings menu. Button listeners and Rewired input in Update
 * call handlers that first check currentState and then start the goToState coroutine. That
 * coroutine hides every panel, shows the one for the new state, records the state, and one frame
 * later moves UI focus to a remembered button. Picking a slot, the demo or the credits either
 * raises a global scene-load event with a spawn point and enters Done, or opens level selection.
 * Start also keeps an endless loop that restores focus whenever nothing is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using FMODUnity;
using NaughtyAttributes;
using Rewired;
using Steamworks;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class MainMenu : MonoBehaviour {
    public SceneLoadGameEvent SceneLoadEvent;

    public CanvasGroup mainMenu;
    public Button startGame;
    public Button startGameDemo;
    public Button exitGame;
    public Button settings;
    public Button showCredits;

    public CanvasGroup slotSelection;
    public Button firstSlot;
    public Button secondSlot;
    public Button thirdSlot;
    public Button backButton;

    public CanvasGroup levelSelection;
    public Button levelBackButton;

    public SettingsMenu settingsMenu;

    public ActionPrompt backPrompt;
    public ActionPrompt deletePrompt;

    public SceneSpawnPoint creditsSpawn;

    [Header("Sounds")]
    public EventReference backSoundFMOD;
    public EventReference deleteSoundFMOD;

    public ParticleSystem GlobalEffect;

    [Header("Localization")]
    public LocalizedString SaveGameSlot;
    public LocalizedString SaveGameNewFile;

    [Header("Levels")]
    public List<SceneSpawnPoint> Levels;

    /// <summary>
    /// Filled at runtime in Start from Rewired and handed to settingsMenu, so both read input from
    /// the same player.
    /// </summary>
    [NonSerialized]
    public Player player;

    /// <summary>
    /// Done and Exit have no panel of their own; the main-menu handlers act only in MainMenu, and
    /// slot loading acts only in SlotSelection.
    /// </summary>
    public enum State {
        MainMenu,
        SlotSelection,
        LevelSelection,
        Settings,
        Done,
        Exit
    };

    /// <summary>
    /// Starts as MainMenu, the first enum value, before Start's goToState runs; it changes only
    /// inside goToState, after the panels are updated.
    /// </summary>
    State currentState;

    /// <summary>
    /// Awake leaves just one of the two start buttons active, so listeners and focus go to the
    /// visible one.
    /// </summary>
    private Button GetStartGameButton() {
        if (SaveGameManager.Instance.isDemo) {
            return startGameDemo;
        } else {
            return startGame;
        }
    }

    /// <summary>
    /// Focus targets restored when a panel is shown again; lastSlotSelection is only set in Start,
    /// so the slot list always opens on the first slot.
    /// </summary>
    GameObject lastMainMenuSelection;
    GameObject lastSlotSelection;

    /// <summary>
    /// Runs before Start, so button visibility and the reloaded slot data are in place before
    /// refreshSlotsText reads the slots.
    /// </summary>
    void Awake() {
        startGame.gameObject.SetActive(!SaveGameManager.Instance.isDemo);
        startGameDemo.gameObject.SetActive(SaveGameManager.Instance.isDemo);

        SaveGameManager.Instance.ClearAndReloadAllSlots();
    }

    /// <summary>
    /// Created in OnEnable only when SteamManager is initialized, and kept so OnDisable can
    /// unregister it.
    /// </summary>
    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
    /// <summary>
    /// After wiring everything up, this coroutine never ends.
    /// </summary>
    IEnumerator Start() {
        player = ReInput.players.GetPlayer(RewiredInputHandler.MainPlayerName);

        settingsMenu.player = player;
        // Called directly once player is assigned, so the settings menu's setup sees the Rewired
        // player.
        settingsMenu.Start();

        GetStartGameButton().onClick.AddListener(StartGame);
        exitGame.onClick.AddListener(ExitGame);
        showCredits.onClick.AddListener(ShowCredits);

        lastMainMenuSelection = GetStartGameButton().gameObject;

        // Remembers the settings button so focus lands back on it when OnExitSettings returns to
        // the main menu.
        settings.onClick.AddListener(() => {
            lastMainMenuSelection = settings.gameObject;
            StartCoroutine(goToState(State.Settings));
        });
        firstSlot.onClick.AddListener(FirstSlot);
        secondSlot.onClick.AddListener(SecondSlot);
        thirdSlot.onClick.AddListener(ThirdSlot);
        backButton.onClick.AddListener(goBack);

        lastSlotSelection = firstSlot.gameObject;

        levelBackButton.onClick.AddListener(goBack);

        settingsMenu.onExitSettings += OnExitSettings;

        refreshSlotsText();

        SetControlsTo(true);

        // goToState runs synchronously up to its one-frame yield, so the main panel is visible and
        // currentState is MainMenu before the loop below begins.
        StartCoroutine(goToState(State.MainMenu));
        // Every 0.5 s, if nothing is selected or the selection has an empty name, focus goes back
        // to lastMainMenuSelection without its selection sound. This uses the main-menu target
        // whichever panel is showing.
        WaitForSeconds wfs = new WaitForSeconds(0.5f);
        while (true) {
            if (EventSystem.current.currentSelectedGameObject == null || string.IsNullOrEmpty(EventSystem.current.currentSelectedGameObject.name)) {
                var btnSound = lastMainMenuSelection.GetComponent<ButtonSoundEffect>();
                if (btnSound != null) {
                    btnSound.SkipNextSelectionSound();
                }
                EventSystem.current.SetSelectedGameObject(lastMainMenuSelection);
            }
            yield return wfs;
        }
    }

    /// <summary>
    /// Turns every map off, then with true re-enables only the Extras and UI maps in the Default
    /// layout; false leaves all input maps disabled.
    /// </summary>
    public void SetControlsTo(bool enabled) {
        player.controllers.maps.SetAllMapsEnabled(false);
        if (enabled) {
            player.controllers.maps.SetMapsEnabled(true, "Extras", "Default");
            player.controllers.maps.SetMapsEnabled(true, "UI", "Default");
        }
    }

    /// <summary>
    /// Builds labels such as "&lt;slot text&gt; 2 | &lt;save name&gt;" for slots 0 to 2 and passes
    /// the localized new-file text to getName. It runs again after a delete and whenever
    /// SaveGameSlot's string changes.
    /// </summary>
    private void refreshSlotsText() {
        string slotGameTitle = SaveGameSlot.GetLocalizedString();
        string newSaveGameName = SaveGameNewFile.GetLocalizedString();
        firstSlot.GetComponentInChildren<TMP_Text>().text = $"{slotGameTitle} 1 | {SaveGameManager.Instance.getSlot(0).getName(newSaveGameName)}";
        secondSlot.GetComponentInChildren<TMP_Text>().text = $"{slotGameTitle} 2 | {SaveGameManager.Instance.getSlot(1).getName(newSaveGameName)}";
        thirdSlot.GetComponentInChildren<TMP_Text>().text = $"{slotGameTitle} 3 | {SaveGameManager.Instance.getSlot(2).getName(newSaveGameName)}";
    }

    private void FirstSlot() {
        LoadSlot(0);
    }

    private void SecondSlot() {
        LoadSlot(1);
    }

    private void ThirdSlot() {
        LoadSlot(2);
    }

    /// <summary>
    /// currentSlot is set before CurrentSave is read, so CurrentSave refers to the chosen slot. An
    /// invalid save starts at GameStartSpawnPoint. showLevelSelection then decides: false loads the
    /// spawn point and enters Done, true opens the level list.
    /// </summary>
    private void LoadSlot(int slot) {
        if (currentState != State.SlotSelection) return;
        SaveGameManager.Instance.currentSlot = slot;
        var save = SaveGameManager.Instance.CurrentSave;
        if (!save.isValid()) {
            save.currentSpawnPoint = SaveGameManager.Instance.GameStartSpawnPoint;
        }
        if (!SaveGameManager.Instance.showLevelSelection(save.currentSpawnPoint)) {
            SceneLoadEvent.Raise(this, EventScope.Global, new SceneLoad { spawnPoint = save.currentSpawnPoint }, gameObject);
            StartCoroutine(goToState(State.Done));
        } else {
            StartCoroutine(goToState(State.LevelSelection));
        }
    }

    /// <summary>
    /// Leaves currentSlot as it is; an invalid current save is sent to DemoSpawnPoint instead of
    /// the game start.
    /// </summary>
    private void LoadDemo() {
        if (currentState != State.MainMenu) return;
        var save = SaveGameManager.Instance.CurrentSave;
        if (!save.isValid()) {
            save.currentSpawnPoint = SaveGameManager.Instance.DemoSpawnPoint;
        }
        SceneLoadEvent.Raise(this, EventScope.Global, new SceneLoad { spawnPoint = save.currentSpawnPoint }, gameObject);
        StartCoroutine(goToState(State.Done));
    }

    /// <summary>
    /// Zero alpha and non-interactable hide the panels while their objects stay active; both
    /// prompts are hidden without animation.
    /// </summary>
    private void DisableAll() {
        mainMenu.alpha = 0f;
        mainMenu.interactable = false;

        slotSelection.alpha = 0f;
        slotSelection.interactable = false;

        levelSelection.alpha = 0f;
        levelSelection.interactable = false;

        backPrompt.HidePromptInstant();
        deletePrompt.HidePromptInstant();
    }

    /// <summary>
    /// Each case first calls DisableAll, so only one panel is ever shown. Exit waits for a pending
    /// save coroutine before Application.Quit, so a save in progress is not cut off. Settings hands
    /// control to settingsMenu, which returns through onExitSettings.
    /// </summary>
    private IEnumerator goToState(State state) {
        GameObject nextSelection = null;
        switch (state) {
            case State.Exit:
                DisableAll();

                if(SaveGameManager.saveGameCoroutine != null)
                    yield return SaveGameManager.saveGameCoroutine;

                Application.Quit();

                break;
            case State.Done:
                DisableAll();
                break;
            case State.MainMenu:
                DisableAll();
                mainMenu.alpha = 1f;
                mainMenu.interactable = true;
                nextSelection = lastMainMenuSelection.gameObject;
                break;
            case State.SlotSelection:
                DisableAll();
                slotSelection.alpha = 1f;
                slotSelection.interactable = true;

                nextSelection = lastSlotSelection.gameObject;

                backPrompt.ShowPrompt();
                deletePrompt.ShowPrompt();
                break;
            case State.LevelSelection:
                DisableAll();
                levelSelection.alpha = 1f;
                levelSelection.interactable = true;

                nextSelection = levelBackButton.gameObject;

                backPrompt.ShowPrompt();
                break;
            case State.Settings:
                DisableAll();
                settingsMenu.EnterSettingsMenu();
                break;
        }
        GlobalEffect.Play();
        currentState = state;
        // Selection waits one frame after the panel is shown.
        yield return null;
        if(nextSelection != null) {
            // Skipping the sound keeps focus moved by code silent.
            var btnSound = nextSelection.GetComponent<ButtonSoundEffect>();
            if (btnSound != null) {
                btnSound.SkipNextSelectionSound();
            }
            EventSystem.current.SetSelectedGameObject(nextSelection);
        }
    }

    void OnExitSettings() {
        StartCoroutine(goToState(State.MainMenu));
    }

    /// <summary>
    /// A nonzero m_bActive means the overlay opened, so the cursor is shown; on close MouseHider
    /// returns to its playing state.
    /// </summary>
    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
        if (pCallback.m_bActive != 0) {
            MouseHider.ShowMouse();
        } else {
            MouseHider.SetToPlayingState();
        }
    }

    void OnEnable() {
        if (SteamManager.Initialized) {
            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        }
        // When SaveGameSlot's localized string changes, for example on a locale switch,
        // UpdateString rebuilds the slot labels.
        SaveGameSlot.StringChanged += UpdateString;
        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    void OnLocaleChanged(UnityEngine.Localization.Locale obj) {
    }

    /// <summary>
    /// Editor context-menu helpers for checking focus by hand.
    /// </summary>
    [ContextMenu("SelectFirst")]
    public void SelectFirst() {
        EventSystem.current.SetSelectedGameObject(GetStartGameButton().gameObject);
    }

    [ContextMenu("GetSelected")]
    public void GetSelected() {
        Debug.Log("Current Selection: " + EventSystem.current.currentSelectedGameObject, EventSystem.current.currentSelectedGameObject);
        Debug.Log("First Selected: " + EventSystem.current.firstSelectedGameObject, EventSystem.current.firstSelectedGameObject);
        Debug.Log("Allready Selecting: " + EventSystem.current.alreadySelecting);
    }

    void OnDisable() {
        // Unregisters only when Steam is initialized and SteamManager.DispatchedManager is false.
        if (!SteamManager.DispatchedManager && SteamManager.Initialized)
            m_GameOverlayActivated.Unregister();

        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        SaveGameSlot.StringChanged -= UpdateString;
    }

    void UpdateString(string value) {
        refreshSlotsText();
    }

    private void ExitGame() {
        if (currentState != State.MainMenu) return;
        StartCoroutine(goToState(State.Exit));
    }

    /// <summary>
    /// The demo loads straight away; the full game remembers the start button as the focus target
    /// and opens the slot list.
    /// </summary>
    private void StartGame() {
        if (currentState != State.MainMenu) return;
        if (SaveGameManager.Instance.isDemo) {
            LoadDemo();
        } else {
            lastMainMenuSelection = GetStartGameButton().gameObject;

            StartCoroutine(goToState(State.SlotSelection));
        }
    }

    /// <summary>
    /// Loads the credits spawn point through the same global scene-load event used for saves, then
    /// enters Done.
    /// </summary>
    private void ShowCredits() {
        if (currentState != State.MainMenu) return;
        SceneLoadEvent.Raise(this, EventScope.Global, new SceneLoad { spawnPoint = creditsSpawn }, gameObject);
        StartCoroutine(goToState(State.Done));
    }

    /// <summary>
    /// Goes from SlotSelection to MainMenu and from LevelSelection to SlotSelection, with the back
    /// sound. Other states stay unchanged, but GlobalEffect still plays on every call.
    /// </summary>
    public void goBack() {
        switch(currentState) {
            case State.SlotSelection:
                backSoundFMOD.PlayOneShot();
                StartCoroutine(goToState(State.MainMenu));
                break;
            case State.LevelSelection:
                backSoundFMOD.PlayOneShot();
                StartCoroutine(goToState(State.SlotSelection));
                break;
            case State.MainMenu:
            case State.Settings:
            case State.Done:
            case State.Exit:
                break;
        }
        GlobalEffect.Play();
        
    }

    /// <summary>
    /// Maps the focused button to slot 0, 1 or 2. Any other focus, such as the back button, gives
    /// -1 and nothing is deleted.
    /// </summary>
    private void deleteSelectedSlot() {
        var selected = EventSystem.current.currentSelectedGameObject;
        int slotIndex = -1;
        if (selected == firstSlot.gameObject) {
            slotIndex = 0;
        } else if (selected == secondSlot.gameObject) {
            slotIndex = 1;
        } else if (selected == thirdSlot.gameObject) {
            slotIndex = 2;
        }
        if (slotIndex < 0) return;
        SaveGameManager.Instance.deleteSlot(slotIndex);
        refreshSlotsText();
    }

    /// <summary>
    /// A long press of UIDelete deletes only in SlotSelection. The delete sound and effect play
    /// even when focus is not on a slot. UICancel goes back only from SlotSelection or
    /// LevelSelection.
    /// </summary>
    void Update() {
        if (currentState == State.SlotSelection && player.GetButtonLongPressDown("UIDelete")) {
            deleteSelectedSlot();
            deleteSoundFMOD.PlayOneShot();
            GlobalEffect.Play();
        } else if (currentState != State.MainMenu && currentState != State.Done && currentState != State.Settings && currentState != State.Exit && player.GetButtonDown("UICancel")) {
            goBack();
        }
    }
}
