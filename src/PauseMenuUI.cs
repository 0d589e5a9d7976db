/*
 * Runs the in-game pause menu. Update polls the pause button, and Pause freezes time and 2D
 * physics, raises gamePaused, halts the dialogue UI, shows the menu canvas and takes input away
 * from the character. UnPause undoes these steps and gives control back after a real-time delay.
 * goToState decides which panel is visible, and the Steam overlay also pauses and unpauses the
 * game through the same paths. The static LoadingScene flag blocks both pausing and unpausing.
 */
using System.Collections;
using System.Collections.Generic;
using DV.Events;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PauseMenuUI : MonoBehaviour
{
	/// <summary>
	/// LightPause is entered by Pause(light: true): time and dialogue stop, but there is no sound
	/// snapshot, no canvas, no vanitas refresh and no UI input maps.
	/// </summary>
	public enum State
	{
		PauseMenu,
		SettingsMenu,
		Done,
		LightPause
	}

	/// <summary>
	/// Starts as true, and while it is true both Pause and UnPause return without doing anything.
	/// </summary>
	public static bool LoadingScene = true;

	[Header("All Menu")]
	public CanvasGroup AllCanvas;

	[Header("Vanitas")]
	public List<Image> vanitasImages;

	public List<VanitasItem> vanitasItems;

	[Header("Pause Area")]
	public CanvasGroup PauseCanvas;

	public Button continueButton;

	public Button settingsButton;

	public Button exitButton;

	[Header("Sound")]
	public EventReference pauseSnapshot;

	[Header("References")]
	public VoidGameEvent gamePaused;

	public SettingsMenu settingsMenu;

	public VoidGameEvent gameUnPaused;

	public SceneLoadGameEvent SceneLoadEvent;

	public SceneSpawnPoint MainMenuSpawn;

	public CharacterActorRuntimeSet playersSet;

	public ActionPrompt backPrompt;

	private State currentState;

	private Player player;

	private Lightbug.CharacterControllerPro.Core.CharacterActor actor;

	private bool isPaused;

	private FMODEventPlayer snapshotPlayer;

	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

	/// <summary>
	/// Static so the static setDialoguePauseTo can reach them; they stay null until Start fills
	/// them, and until then that method does nothing.
	/// </summary>
	private static PixelCrushers.UIPanel[] dialoguePanels;

	private static CanvasGroup dialogueCanvas;

	private void Awake()
	{
		isPaused = false;
		// Created here, before Start, so the player exists whenever Pause or UnPause first runs.
		snapshotPlayer = base.gameObject.AddComponent<FMODEventPlayer>();
	}

	private void Start()
	{
		player = ReInput.players.GetPlayer(RewiredInputHandler.MainPlayerName);
		settingsMenu.player = player;
		// player is assigned before settingsMenu.Start is called.
		settingsMenu.Start();
		// The cast throws if DialogueManager.dialogueUI is not a StandardDialogueUI.
		dialoguePanels = ((StandardDialogueUI)DialogueManager.dialogueUI).GetComponentsInChildren<PixelCrushers.UIPanel>(includeInactive: true);
		dialogueCanvas = ((StandardDialogueUI)DialogueManager.dialogueUI).GetComponent<CanvasGroup>();
		continueButton.onClick.AddListener(Continue);
		exitButton.onClick.AddListener(Exit);
		settingsButton.onClick.AddListener(EnterSettings);
		settingsMenu.onExitSettings += OnExitSettings;
		AllCanvas.alpha = 0f;
		AllCanvas.interactable = false;
	}

	private void OnExitSettings()
	{
		goToState(State.PauseMenu);
	}

	private void EnterSettings()
	{
		goToState(State.SettingsMenu);
	}

	/// <summary>
	/// A time scale of 0 stops scaled time, and Script mode stops 2D physics from stepping on its
	/// own; UnFreezeTimeScale always restores a scale of 1, not any earlier value.
	/// </summary>
	public static void FreezeTimeScale()
	{
		Time.timeScale = 0f;
		Physics2D.simulationMode = SimulationMode2D.Script;
	}

	public static void UnFreezeTimeScale()
	{
		Time.timeScale = 1f;
		Physics2D.simulationMode = SimulationMode2D.FixedUpdate;
	}

	private void OnEnable()
	{
		if (SteamManager.Initialized)
		{
			// The overlay callback is registered only when Steam has initialized; otherwise
			// opening the overlay never pauses the game.
			m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
		}
	}

	private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
	{
		// A nonzero m_bActive means the overlay opened, so the game pauses and shows the mouse;
		// closing the overlay reverses both.
		if (pCallback.m_bActive != 0)
		{
			Pause();
			MouseHider.ShowMouse();
		}
		else
		{
			MouseHider.SetToPlayingState();
			UnPause();
		}
	}

	protected void OnDisable()
	{
		if (!SteamManager.DispatchedManager && SteamManager.Initialized)
		{
			m_GameOverlayActivated.Unregister();
		}
	}

	private void Pause(bool light = false)
	{
		// Repeated calls while already paused are ignored, so the snapshot and events fire once
		// per pause.
		if (!isPaused && !LoadingScene)
		{
			isPaused = true;
			if (!light)
			{
				snapshotPlayer.Play(pauseSnapshot);
			}
			// Time is frozen before gamePaused is raised, so listeners already see a time scale of
			// 0.
			FreezeTimeScale();
			gamePaused.Raise(this);
			setDialoguePauseTo(paused: true);
			if (!light)
			{
				for (int i = 0; i < vanitasItems.Count; i++)
				{
					// Each image is shown only if the save holds the matching vanitas item.
					vanitasImages[i].enabled = SaveGameManager.Instance.HasVanitas(vanitasItems[i]);
				}
			}
			if (!light)
			{
				AllCanvas.alpha = 1f;
				AllCanvas.interactable = true;
			}
			Lightbug.CharacterControllerPro.Core.CharacterActor one = playersSet.getOne();
			if (one != null)
			{
				// this is passed as the key, and waitInput calls EnableControl with the same key
				// on whichever actor is current by then.
				one.CharacterBrain.GetComponent<RewiredInputHandler>().DisableControl(this);
			}
			if (!light)
			{
				SetControlsTo(enabled: true);
			}
			goToState(light ? State.LightPause : State.PauseMenu);
		}
	}

	/// <summary>
	/// All maps are disabled first; with enabled set, only the Extras and UI categories of the
	/// Default layout are turned back on, and with it clear every map stays off.
	/// </summary>
	public void SetControlsTo(bool enabled)
	{
		player.controllers.maps.SetAllMapsEnabled(enabled: false);
		if (enabled)
		{
			player.controllers.maps.SetMapsEnabled(enabled: true, "Extras", "Default");
			player.controllers.maps.SetMapsEnabled(enabled: true, "UI", "Default");
		}
	}

	private void UnPause(bool light = false)
	{
		if (isPaused && !LoadingScene)
		{
			isPaused = false;
			if (!light)
			{
				snapshotPlayer.Stop(pauseSnapshot);
			}
			// Unlike Pause, the event is raised before time is unfrozen, so listeners still see a
			// time scale of 0.
			gameUnPaused.Raise(this);
			UnFreezeTimeScale();
			setDialoguePauseTo(paused: false);
			if (!light)
			{
				AllCanvas.alpha = 0f;
				AllCanvas.interactable = false;
			}
			// The coroutine waits 0.35 s of real time, which ignores the time scale, before
			// returning control to the character.
			StartCoroutine(waitInput());
			goToState(State.Done);
		}
	}

	private IEnumerator waitInput()
	{
		yield return new WaitForSecondsRealtime(0.35f);
		Lightbug.CharacterControllerPro.Core.CharacterActor one = playersSet.getOne();
		if (one != null)
		{
			one.CharacterBrain.GetComponent<RewiredInputHandler>().EnableControl(this);
		}
	}

	public static void setDialoguePauseTo(bool paused)
	{
		if (dialoguePanels == null || dialogueCanvas == null)
		{
			return;
		}
		for (int i = 0; i < dialoguePanels.Length; i++)
		{
			// A focus check frequency of -1 is used while paused and 0.2 afterwards, and the
			// canvas also stops taking clicks and raycasts.
			dialoguePanels[i].focusCheckFrequency = (paused ? (-1f) : 0.2f);
		}
		dialogueCanvas.interactable = !paused;
		dialogueCanvas.blocksRaycasts = !paused;
		DialogueTime.isPaused = paused;
	}

	/// <summary>
	/// Each state in goToState starts from this cleared layout before turning on its own panel.
	/// </summary>
	private void DisableAll()
	{
		PauseCanvas.alpha = 0f;
		PauseCanvas.interactable = false;
		PauseCanvas.blocksRaycasts = false;
		backPrompt.HidePromptInstant();
	}

	private void goToState(State state)
	{
		switch (state)
		{
		case State.Done:
			DisableAll();
			// triggerEvent: false is passed when leaving settings here.
			settingsMenu.ExitSettingsMenu(triggerEvent: false);
			break;
		case State.PauseMenu:
		{
			DisableAll();
			PauseCanvas.alpha = 1f;
			PauseCanvas.interactable = true;
			PauseCanvas.blocksRaycasts = true;
			ButtonSoundEffect component = continueButton.gameObject.GetComponent<ButtonSoundEffect>();
			if (component != null)
			{
				// The selection sound is skipped just before the continue button is focused below.
				component.SkipNextSelectionSound();
			}
			EventSystem.current.SetSelectedGameObject(continueButton.gameObject);
			backPrompt.ShowPrompt();
			break;
		}
		case State.SettingsMenu:
			DisableAll();
			settingsMenu.EnterSettingsMenu();
			break;
		case State.LightPause:
			// The light pause leaves every panel as it is.
			break;
		}
		currentState = state;
	}

	private void Exit()
	{
		// Exit works only from the main pause panel, so presses in settings or after a pause ends
		// are ignored.
		if (currentState != State.PauseMenu)
		{
			return;
		}
		SceneLoadEvent.Raise(this, default(EventScope), new SceneLoad
		{
			spawnPoint = MainMenuSpawn
		}, base.gameObject);
		goToState(State.Done);
	}

	private void OnDestroy()
	{
	}

	private void Continue()
	{
		if (currentState == State.PauseMenu)
		{
			UnPause();
		}
	}

	private bool pressedPause()
	{
		return player.GetButtonDown("pause");
	}

	private void Update()
	{
		if (!isPaused && pressedPause())
		{
			Pause();
			// Returning here stops the same button press from reaching the switch below and
			// unpausing at once.
			return;
		}
		switch (currentState)
		{
		case State.PauseMenu:
			if (player.GetButtonDown("UICancel") || pressedPause())
			{
				UnPause();
			}
			break;
		case State.SettingsMenu:
			// The pause button is ignored while the control mapper is polling for input, so a key
			// can still be bound to it.
			if (pressedPause() && !settingsMenu.controlMapper.isPollingForInput)
			{
				// The state is set to Done before UnPause runs, so the menu leaves settings even
				// when UnPause returns early during scene loading.
				currentState = State.Done;
				settingsMenu.ExitSettingsMenu(triggerEvent: false);
				UnPause();
			}
			break;
		default:
			// This branch covers Done, for example after Exit, where a pause press unpauses if the
			// game is still paused.
			if (pressedPause())
			{
				UnPause();
			}
			break;
		case State.LightPause:
			break;
		}
	}
}
