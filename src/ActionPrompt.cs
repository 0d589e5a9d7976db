/*
 * Shows an on-screen input prompt whose "[0]"…"[9]" placeholders are replaced with the glyph of
 * the bound input for the currently used device. Awake parses the Actions list into blink and swap
 * flags. updateGlyph then rebuilds the text whenever the device, locale, prompt or animation phase
 * changes. Update flips the blink and swap phases on timers while the prompt is visible.
 * ShowPrompt, HidePrompt and the related calls fade a CanvasGroup with DOTween. A shared
 * coroutineIndex counter lets a timed show be cancelled by any later show or hide.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class ActionPrompt : MonoBehaviour
{
    public bool Active = true;

    public bool keepSize = true;
    public bool hideOnPause = true;

    [Multiline]
    public string Prompt = "Press [0]";
    [Multiline]
    public string ExtraPromptKeyboard = "";

    public float blinkInterval = 0.3f;
    public float swapInterval = 0.85f;

    public List<string> Actions;

    /// <summary>
    /// Parallel to Actions by index: whether that action's glyph pulses smaller on the blink phase.
    /// </summary>
    List<bool> blink = new List<bool>();
    /// <summary>
    /// Parallel to Actions by index: the alternate action shown on the swap phase, or null when the
    /// entry had no ":".
    /// </summary>
    List<string> swap = new List<string>();

    public bool startVisible;

    static readonly string[] templates = { "[0]", "[1]", "[2]", "[3]", "[4]", "[5]", "[6]", "[7]", "[8]", "[9]" }; // Prompt Templates, to be replaced with actions
    static readonly string HoldKey = "Tutorial/Hold"; //ex: "Hold Interact + ";

    public WorldItem ShowIfOnInventory; // Optional WorldItem to show if on player inventory

    [Button(typeof(ActionPrompt), "updateGlyph"), Header("References")]
    public CanvasGroup canvasGroup;
    public Image ActionIcon;

    public TextMeshProUGUI text;
    public LocalizedString holdButtonPrompt;

    //Runtime Variables
    bool showingTutorial;
    private Rewired.Player p;

    bool someSwapping;
    bool someBlinking;
    /// <summary>
    /// Shared by every instance as a reusable result buffer for Rewired map queries; it is cleared
    /// before each query.
    /// </summary>
    static List<Rewired.ActionElementMap> actionMaps = new List<Rewired.ActionElementMap>(5);


    Camera mainCamera;

    /// <summary>
    /// Scale per unit of camera distance per degree of field of view, used in LateUpdate to keep a
    /// constant on-screen size.
    /// </summary>
    const float FixedSize = 0.001f * 1.5f;

    bool blinking;
    bool swapping;
    float lastSwap;
    float lastBlink;

    public float fadeTime = 0.5f;

    void Awake()
    {
        // In trailer mode the prompt always starts hidden, and ShowPrompt also refuses to show it.
        if (BuildGameManager.Instance.TrailerMode)
        {
            startVisible = false;
        }

        mainCamera = Camera.main;
        canvasGroup.alpha = startVisible ? 1 : 0;

        showingTutorial = startVisible;

        // Without a keyboard-specific text, keyboard and mouse players see the same Prompt as
        // gamepad players.
        if (string.IsNullOrEmpty(ExtraPromptKeyboard))
        {
            ExtraPromptKeyboard = Prompt;
        }

        // Parses each entry's markers: "*" anywhere turns on blinking and is removed, and text
        // after ":" becomes the swap action. For example, "interact*:grab" becomes action
        // "interact" with blink on and swap "grab".
        for (int i = 0; i < Actions.Count; i++)
        {
            bool aBlink = Actions[i].Contains("*");
            blink.Add(aBlink);
            if (aBlink)
            {
                Actions[i] = Actions[i].Replace("*", "");
                someBlinking = true;
            }

            if (!Actions[i].Contains(":"))
            {
                swap.Add(null);
                continue;
            }

            swap.Add(Actions[i].Split(':')[1]);
            Actions[i] = Actions[i].Remove(Actions[i].IndexOf(":"));
            someSwapping = true;
        }
    }

    private void OnLocaleChanged(Locale obj)
    {
        // The glyph text is rebuilt after a 0.1 s delay instead of immediately.
        Invoke(nameof(updateGlyph), 0.1f);
    }

    private void OnEnable()
    {
        Rewired.ReInput.ControllerConnectedEvent += OnControllerConnected;
        Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
        Rewired.ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;

        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    private void OnDisable()
    {
        Rewired.ReInput.ControllerConnectedEvent -= OnControllerConnected;
        Rewired.ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        Rewired.ReInput.ControllerPreDisconnectEvent -= OnControllerPreDisconnect;

        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    void Update()
    {
        // Both timers stand still while hidden, so the blink and swap phases resume where they
        // stopped.
        if (!showingTutorial) return;

        // Each toggle rebuilds the whole text. With both features active the text is rebuilt about
        // every 0.3 s and every 0.85 s.
        if (someSwapping && Time.time - lastSwap > swapInterval)
        {
            swapping = !swapping;
            lastSwap = Time.time;
            updateGlyph();
        }

        if (someBlinking && Time.time - lastBlink > blinkInterval)
        {
            blinking = !blinking;
            lastBlink = Time.time;
            updateGlyph();
        }
    }

    void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        // Connecting or removing a device can change which controller getActiveController picks,
        // so the glyphs are redrawn.
        updateGlyph();
    }

    void OnControllerDisconnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        updateGlyph();
    }

    void OnControllerPreDisconnect(Rewired.ControllerStatusChangedEventArgs args)
    {
        updateGlyph();
    }

    // Use this for initialization
    void Start()
    {
        // p is only assigned here, so any updateGlyph call before Start (such as from Awake or
        // OnEnable events) returns without changing the text.
        p = Rewired.ReInput.players.GetPlayer(RewiredInputHandler.MainPlayerName);
        updateGlyph();


        GlobalEvents.Instance.OnPause.AddListener(gameObject, onGamePaused);
        GlobalEvents.Instance.OnUnPause.AddListener(gameObject, onGameUnPaused);
    }

    /// <summary>
    /// Replaces both the gamepad and keyboard variants with the same text and redraws immediately.
    /// </summary>
    public void setPrompt(string text)
    {
        this.Prompt = text;
        this.ExtraPromptKeyboard = text;
        updateGlyph();
    }

    public void updateGlyph()
    {
        // Picks the text variant for the current device and expands "[h]" into the localized hold
        // phrase. It then replaces placeholder "[i]" with the glyph for Actions[i], sized 80%
        // during a blink phase and 100% otherwise. A trailing "<size=100%>" resets the size for
        // the following text.
        if (p == null) return;
        string prompt = Prompt;

        Rewired.Controller controller = getActiveController();
        if (controller.type == Rewired.ControllerType.Keyboard || controller.type == Rewired.ControllerType.Mouse)
        {
            prompt = ExtraPromptKeyboard;
        }

        if (prompt.Contains("[h]"))
        {
            prompt = prompt.Replace("[h]", holdButtonPrompt.GetLocalizedString());
        }

        for (int i = 0; i < Actions.Count; i++)
        {
            int size = 100;
            string name = Actions[i];

            if (blinking && blink[i])
            {
                size = 80;
            }

            if (swapping && swap[i] != null)
            {
                name = swap[i];
            }

            prompt = prompt.Replace(templates[i], $"<size={size}%>{getGlyphsString(name)}<size=100%>");
        }

        text.text = prompt;

        // The item icon is shown only when both references are set, and its parent is toggled by
        // whether the save holds that item.
        if (ActionIcon && ShowIfOnInventory)
        {
            ActionIcon.sprite = ShowIfOnInventory.worldSprite;
            ActionIcon.transform.parent.gameObject.SetActive(SaveGameManager.Instance.HasWorldItem(ShowIfOnInventory.name));
        }
    }

    /// <summary>
    /// Uses the last device the player touched. When that is none or the mouse, it prefers the
    /// first connected joystick, else the keyboard, so the mouse is never returned.
    /// </summary>
    private Rewired.Controller getActiveController()
    {
        Rewired.Controller controller = p.controllers.GetLastActiveController();

        if (controller == null || controller.type == Rewired.ControllerType.Mouse)
        {
            if (p.controllers.joystickCount > 0)
            {
                controller = p.controllers.Joysticks[0];
            }
            else
            {
                controller = p.controllers.Keyboard;
            }
        }

        return controller;
    }

    private string getGlyphsString(string actionName)
    {
        // The original name is kept so that, for example, "left" and "right" can pick different
        // keys bound to the same move_h action.
        string descriptiveName = actionName;
        switch (actionName)
        {
            case "up":
            case "down":
                actionName = "move_v";
                break;
            case "left":
            case "right":
                actionName = "move_h";
                break;
        }

        Rewired.Controller controller = getActiveController();

        if (!string.IsNullOrEmpty(actionName))
        {
            // Extras are looked up directly by name for joysticks and keyboard. Any other device
            // gets an empty string.
            if (ControllerGlyphs.IsExtraId(actionName)) // Glyph is an extra, not an Action
            {
                if (controller.type == Rewired.ControllerType.Joystick)
                {
                    return ControllerGlyphs.GetControllerGlyphStringExtras(
                        controller as Rewired.Joystick,
                        actionName);
                }
                if (controller.type == Rewired.ControllerType.Keyboard)
                {
                    return ControllerGlyphs.GetKeyboardGlyphStringExtras(actionName);
                }
                return "";
            }
            else
            {

                Rewired.InputAction action = Rewired.ReInput.mapping.GetAction(actionName);
                if (action != null)
                {
                    return ShowGlyphHelp(p, controller, action, descriptiveName);
                }
            }
        }

        return "";
    }

    private string ShowGlyphHelp(Rewired.Player p, Rewired.Controller controller, Rewired.InputAction action, string descriptiveName)
    {
        // Each branch collects every map of the action on the controller and starts with the first
        // as a fallback. A map whose descriptive name equals the requested one wins, for example
        // the "right" half of a horizontal axis.
        if (p == null || controller == null || action == null) return "";

        // Check the mouse first
        Rewired.ActionElementMap aem = null;
        // On keyboard or mouse, a mouse binding takes priority; keyboard maps are only searched
        // when the mouse has none.
        if (controller.type == Rewired.ControllerType.Keyboard || controller.type == Rewired.ControllerType.Mouse)
        {
            aem = p.controllers.maps.GetFirstElementMapWithAction(
                p.controllers.Mouse,
                action.id,
                skipDisabledMaps: false);
            if (aem != null)
            {
                return ControllerGlyphs.GetMouseGlyphString(aem.elementIdentifierId, aem.axisRange);
            }

            actionMaps.Clear();

            // Keyboard - Get all maps for the action. Using technique because there can be more than one for any given action
            int count = p.controllers.maps.GetElementMapsWithAction(
                controller,
                action.id,
                skipDisabledMaps: false,
                results: actionMaps);

            // There could be more than one match. In those cases, use the action descriptive name to match which one to return

            if (count > 0)
            {
                // Set to first map so theres always a valid glyph of something
                aem = actionMaps[0];
            }

            for (int i = 0; i < count; i++)
            {
                if (actionMaps[i].actionDescriptiveName == descriptiveName)
                {
                    aem = actionMaps[i];
                    break;
                }
            }

            if (count > 0)
            {
                return ControllerGlyphs.GetKeyboardGlyphString(aem.elementIdentifierId, aem.axisRange);
            }
        }
        else if (controller.type == Rewired.ControllerType.Joystick)
        {
            actionMaps.Clear();

            // Controller - Get all maps for the action. Using technique because there can be more than one for any given action
            int count = p.controllers.maps.GetElementMapsWithAction(
                controller,
                action.id,
                skipDisabledMaps: false,
                results: actionMaps);

            // There could be more than one match. In those cases, use the action descriptive name to match which one to return

            if (count > 0)
            {
                // Set to first map so theres always a valid glyph of something
                aem = actionMaps[0];
            }

            for (int i = 0; i < count; i++)
            {
                if (actionMaps[i].actionDescriptiveName == descriptiveName)
                {
                    aem = actionMaps[i];
                    break;
                }
            }

            if (count > 0)
            {
                return ControllerGlyphs.GetControllerGlyphString(
                    controller as Rewired.Joystick,
                    aem.elementIdentifierId,
                    aem.axisRange);
            }
        }

        return "";
    }

    void LateUpdate()
    {
        if (!keepSize || canvasGroup == null) return;
        // Example: camera 10 units away with a 60° field of view gives 10 × 0.0015 × 60 = 0.9.
        // Halving the distance halves the scale, so the on-screen size stays constant.
        float size = Mathf.Abs(mainCamera.transform.position.z - transform.position.z) * FixedSize * mainCamera.fieldOfView;

        canvasGroup.transform.localScale = Vector3.one * size;
    }

    public void SetActive(bool active)
    {
        Active = active;
    }

    /// <summary>
    /// Shows the prompt.
    /// </summary>
    /// <param name="delay">Optional delay in seconds</param>
    public void ShowPrompt(float delay = 0)
    {
        // The counter is bumped even when the show is refused below, which still cancels a pending
        // timed hide. The glyphs are also refreshed before any early return.
        coroutineIndex++;
        updateGlyph();

        if (BuildGameManager.Instance.TrailerMode) return;

        if (disabled) return;

        if (!Active) return;

        // Calling it again while already visible does not restart the fade or its delay.
        if (showingTutorial) return;

        showingTutorial = true;
        canvasGroup.DOKill();

        // SetUpdate(true) makes the fade run on unscaled time, so it still plays while the game's
        // time scale is zero.
        canvasGroup.DOFade(1, fadeTime).SetDelay(delay).SetUpdate(true);
    }

    /// <summary>
    /// Token for ShowTemporarealy: any show or hide call increments it, so an older timed hide sees
    /// a changed value and does nothing.
    /// </summary>
    private int coroutineIndex;

    public void ShowTemporarealy(float time = 5)
    {
        StartCoroutine(ShowTemporarealyCoroutine(time));
    }

    IEnumerator ShowTemporarealyCoroutine(float time)
    {
        ShowPrompt();

        // Read after ShowPrompt's own increment, so this coroutine's show does not cancel itself.
        int index = coroutineIndex;

        yield return new WaitForSeconds(time);

        if (index == coroutineIndex)
            HidePrompt();
    }

    public void HidePrompt(float delay = 0)
    {
        coroutineIndex++;

        // The counter is bumped before this check, so hiding an already hidden prompt still
        // cancels a pending timed hide.
        if (!showingTutorial) return;

        showingTutorial = false;
        canvasGroup.DOKill();

        canvasGroup.DOFade(0, fadeTime).SetDelay(delay).SetUpdate(true); ;
    }

    public void HidePromptInstant()
    {
        coroutineIndex++;

        canvasGroup.DOKill();
        canvasGroup.alpha = 0;
        showingTutorial = false;
    }

    public void HidePromptAndDisable(float delay = 0)
    {
        coroutineIndex++;

        canvasGroup.DOKill();

        // Stays set for the lifetime of this component, so later ShowPrompt calls return early.
        disabled = true;

        // A visible prompt fades out and deactivates the object when the fade completes. A hidden
        // one is deactivated at once.
        if (showingTutorial) canvasGroup.DOFade(0, fadeTime).SetDelay(delay).SetUpdate(true).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });

        else gameObject.SetActive(false);

        showingTutorial = false;
    }

    bool disabled;

    bool onGamePaused(Context ctx, Void _)
    {
        if (hideOnPause)
        {
            // Killing the fade drops its OnComplete callback, so a prompt that was fading out via
            // HidePromptAndDisable is deactivated here instead.
            canvasGroup.DOKill();
            canvasGroup.alpha = 0;
            if (disabled)
            {
                gameObject.SetActive(false);
            }
        }
        return false;
    }

    bool onGameUnPaused(Context ctx, Void _)
    {
        // showingTutorial still holds the pre-pause intent, so the prompt reappears at full alpha
        // without a fade.
        if (hideOnPause)
            canvasGroup.alpha = showingTutorial ? 1 : 0;

        return false;
    }
}
