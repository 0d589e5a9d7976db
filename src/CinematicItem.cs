/*
 * Runs an inspect cinematic. When the linked InspectInteractable fires, it switches to a virtual
 * camera, takes control away from the actor and leaves only the Extras and UI input maps on. It
 * then shows a row of localized message pages that scrolls sideways. Awake builds one text per
 * message, and each page shifts the row by one template width plus the layout spacing. Update
 * reads the UI horizontal axis to turn pages and the cancel button to leave, but leaving is
 * allowed only after canExit is set. ExitInspection reverses the visuals, gives control back and
 * fires the first-time and every-time events.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Rewired;
using Rewired.ComponentControls;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using DV.Utils;
using DV;
using DV.Events;
using UnityEngine.Localization;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

public class CinematicItem : MonoBehaviour
{
    public InspectInteractable Inspect;
    public float displacementTime = 0.5f;
    public float fadeTime = 0.33f;
    public bool pagging = true;


    public VirtualCameraHandler vCamera;
    public ActionPrompt exitPrompt;
    public ActionPrompt rightPrompt;
    public ActionPrompt leftPrompt;
    public TextMeshProUGUI pagesText;
    public GameObject MessageTemplate;
    [Space]
    public GameObject ForegroundOverlay;
    public Transform ForegroundMask;
    public SpriteRenderer TextBackground;
    [Space]
    public TweenControl Top;
    public TweenControl Bottom;

    [Space]
    public List<LocalizedString> messages;
    [Space]
    public UnityEvent OnDoneInstantFirstTime;
    public UnityEvent OnDoneFirstTime;
    public UnityEvent OnDoneEveryTime;
    [Space]
    public VoidGameEvent CinematicStarted;
    public VoidGameEvent CinematicEnded;

    [Header("Sounds")]
    public FMODEvent interactionFMOD;
    protected FMODEventPlayer soundPlayer;

    private float displacementSize = 18;
    private List<TextMeshProUGUI> messagesTexts;
    private bool inspecting = false;
    private float statedInspecting = 0;
    private int inspectedTimes = 0;
    private int currentPage = 0;
    private RectTransform messageGroup;
    private Player player;
    private CharacterActor actor;
    private bool canExit;

    private void Awake()
    {
        messageGroup = MessageTemplate.transform.parent.GetComponent<RectTransform>();
        // Page n sits at x = -n * displacementSize. For example, a template width of 400 and a
        // spacing of 20 put page 2 at -840.
        displacementSize = MessageTemplate.GetComponent<RectTransform>().sizeDelta.x + (messageGroup.GetComponent<HorizontalLayoutGroup>()).spacing;
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();

        messagesTexts = new List<TextMeshProUGUI>(messages.Count);
        if (!pagging) 
        {
            // With paging off, messagesTexts stays empty; updateCurrentPage returns before it
            // indexes the list, and OnLocaleChanged then loops over nothing.
            Destroy(MessageTemplate);
            return;
        }
        for (int i = 0; i < messages.Count; i++)
        {
            LocalizedString lcStr = messages[i];
            // The first message reuses the template itself, and later ones are cloned under the
            // same parent, so list index i matches messages[i].
            GameObject instance = MessageTemplate;
            if (i != 0) 
            {
                instance = Instantiate(MessageTemplate, MessageTemplate.transform.parent);
            }
            messagesTexts.Add(instance.GetComponent<TextMeshProUGUI>());
            messagesTexts[messagesTexts.Count - 1].text = lcStr.GetLocalizedString();
        }
    }

    private void Start()
    {
        // The Rewired player fetched here is used by onInspect to switch maps and by Update to
        // read input.
        player = ReInput.players.GetPlayer(RewiredInputHandler.MainPlayerName);

        if (ForegroundOverlay != null)
        {
            ForegroundOverlay.SetActive(true);
            ForegroundMask.localScale = Vector3.zero;
        }
        if (Top != null) 
        {
            Top.gameObject.SetActive(true);
            Bottom.gameObject.SetActive(true);
        }

        currentPage = 0;
        canExit = false;
        // Snaps to page 0 with no tweens and leaves the prompts untouched until an inspection
        // starts.
        updateCurrentPage(true, 0, false);

        GlobalEvents.Instance.OnPause.AddListener(gameObject, onGamePaused);
    }
    private void onInspect(CharacterActor actor)
    {
        soundPlayer.Play(interactionFMOD, transform);

        this.actor = actor;
        CinematicStarted.Raise(this, default(EventScope), gameObject);
        vCamera.Enter();
        // Paired with EnableControl(this) in ExitInspection on the same actor stored above.
        actor.CharacterBrain.GetComponent<RewiredInputHandler>().DisableControl(this);

        player.controllers.maps.SetAllMapsEnabled(false);
        player.controllers.maps.SetMapsEnabled(true, "Extras", "Default");
        player.controllers.maps.SetMapsEnabled(true, "UI", "Default");
        inspectedTimes++;
        inspecting = true;
        // Update ignores input until one second after this timestamp.
        statedInspecting = Time.time;

        currentPage = 0;
        updateCurrentPage(true, 0, false);
        rightPrompt.HidePromptInstant();
        leftPrompt.HidePromptInstant();
        exitPrompt.HidePromptInstant();

        // canExit is never cleared, so once the last page has been reached, later inspections show
        // the exit prompt at once.
        if (!pagging || canExit) 
        {
            exitPrompt.ShowPrompt(1f);
        }

        updatePrompts(1f);

        if (ForegroundMask != null)
        {
            ForegroundMask.localScale = Vector3.zero;
            // The foreground mask grows from zero to a scale of 45 over one second.
            ForegroundMask.DOScale(45, 1).SetEase(Ease.InQuad);
        }

        if (Top != null)
        {
            // The bars are snapped to their start state first, so the forward animation always
            // plays from the beginning after 0.25 s.
            Top.GoBackwardInstant();
            Bottom.GoBackwardInstant();
            Top.GoForwardDelayed(0.25f);
            Bottom.GoForwardDelayed(0.25f);
        }
    }

    /// <summary>
    /// action 0 snaps the row to currentPage, 1 moves forward and -1 moves back. instant makes
    /// every tween take zero time, and updateControls refreshes the prompts afterwards.
    /// </summary>
    private void updateCurrentPage(bool instant, int action, bool updateControls)
    {
        if (!pagging)
        {
            currentPage = 0;
            rightPrompt.HidePrompt(0);
            leftPrompt.HidePrompt(0);
            pagesText.text = "";
            return;
        }

        switch (action)
        {
            case 0: //quete recta
                messageGroup.DOKill();
                messageGroup.DOAnchorPosX(currentPage * -displacementSize, 0);
                messagesTexts[currentPage].DOKill();
                messagesTexts[currentPage].DOFade(1, 0);
                break;
            case 1: //PASSO PARA DELANTE
                currentPage++;
                // At the last page, a further forward step is clamped and the row stays put, but
                // the fade pass and the counter below still run.
                if (currentPage > messages.Count - 1)
                {
                    currentPage = messages.Count - 1;
                }
                else 
                {
                    messageGroup.DOKill();
                    messageGroup.DOAnchorPosX(currentPage * -displacementSize, instant ? 0 : displacementTime);
                    messagesTexts[currentPage].DOKill();
                    messagesTexts[currentPage].DOFade(1, instant ? 0 : fadeTime);
                }
                break;
            case -1: //PASSO PARA TRAS
                currentPage--;
                if (currentPage < 0)
                {
                    currentPage = 0;
                }
                else
                {
                    messageGroup.DOKill();
                    messageGroup.DOAnchorPosX(currentPage * -displacementSize, instant ? 0 : displacementTime);
                    messagesTexts[currentPage].DOKill();
                    messagesTexts[currentPage].DOFade(1, instant ? 0 : fadeTime);

                }
                break;
        }

        fadeOutNonSelected(instant);

        // For example, currentPage 1 with 5 messages shows "2/5"; a single message shows no
        // counter.
        if (messages.Count <= 1)
        {
            pagesText.text = "";
        }
        else 
        {
            pagesText.text = (currentPage + 1).ToString() + "/" + messages.Count.ToString();
        }

        if (updateControls) 
        {
            updatePrompts(0f);
        }
    }
    /// <summary>
    /// Kills the tweens on every page except the current one and fades out only those that are
    /// still visible. It also raises the text background to 0.7 alpha if it is lower.
    /// </summary>
    private void fadeOutNonSelected(bool instant)
    {
        for (int i = 0; i < messagesTexts.Count; i++)
        {
            if (i != currentPage)
            {
                messagesTexts[i].DOKill();
                if (messagesTexts[i].color.a > 0)
                {
                    messagesTexts[i].DOFade(0, instant ? 0 : fadeTime);
                }
            }
        }
        if (currentPage >= 0 && TextBackground.color.a < 0.7f)
        {
            TextBackground.DOKill();
            TextBackground.DOFade(0.7f, instant ? 0 : fadeTime);
        }
    }
    private void updatePrompts(float delay)
    {
        // Reaching the last page, or having paging off, shows the exit prompt and sets canExit,
        // which then stays true.
        if (currentPage == messages.Count - 1 || !pagging)
        {
            rightPrompt.HidePrompt(0);
            exitPrompt.ShowPrompt(0);
            canExit = true;
        }
        else 
        {
            rightPrompt.ShowPrompt(delay);
        }
        if (currentPage == 0)
        {
            leftPrompt.HidePrompt(0);
        }
        else 
        {
            leftPrompt.ShowPrompt(delay);
        }
    }
    /// <summary>
    /// Rewrites each text for the new locale, relying on the index order set up in Awake.
    /// </summary>
    private void OnLocaleChanged(Locale obj)
    {
        for (int i = 0; i < messagesTexts.Count; i++)
        {
            messagesTexts[i].text = messages[i].GetLocalizedString();
        }
    }
    private void OnEnable()
    {
        Inspect.onInspect += onInspect;
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }
    private void OnDisable()
    {
        Inspect.onInspect -= onInspect;
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private bool waitingForAxisReset = false;

    void Update()
    {
        // Input is ignored while not inspecting and during the first second after the inspection
        // starts.
        if (!inspecting || Time.time - statedInspecting < 1.0f) return;

        var moveAxis = player.GetAxis("UIHorizontal");
        // The axis must come back within ±0.3 before another page turn, so holding right at 0.8
        // turns only one page.
        if (waitingForAxisReset && Mathf.Abs(moveAxis) < 0.3f) { waitingForAxisReset = false; }
        if (canExit && player.GetButtonDown("UICancel"))
        {
            // Cancel is checked first, so it wins over paging in the same frame. ExitInspection
            // clears inspecting at once, so later frames start no second coroutine.
            StartCoroutine(ExitInspection());
        }
        else if (!waitingForAxisReset && moveAxis > 0.3f)
        {
            waitingForAxisReset = true;
            updateCurrentPage(false, 1, true);
        }
        else if (!waitingForAxisReset && moveAxis < -0.3f)
        {
            waitingForAxisReset = true;
            updateCurrentPage(false, -1, true);
        }
    }

    private bool onGamePaused(DV.Events.Context ctx, DV.Events.Void a) 
    {
        // Moves the start time back by 0.33 s, so after a pause input stays blocked for about 0.67
        // s more.
        statedInspecting = Time.time - 0.33f;
        return false;
    }

    IEnumerator ExitInspection()
    {
        inspecting = false;
        if (ForegroundMask != null)
        {
            // The mask shrinks over one second, which matches the one-second wait below before the
            // camera exits.
            ForegroundMask.DOScale(Vector3.zero, 1).SetEase(Ease.OutQuad).WaitForCompletion();
        }

        if (Top != null)
        {
            Top.GoBackward();
            Bottom.GoBackward();
        }

        // inspectedTimes is 1 only on the first inspection. This event fires before the wait, and
        // OnDoneFirstTime fires after it.
        if (inspectedTimes == 1)
        {
            OnDoneInstantFirstTime.Invoke();
        }
        soundPlayer.Stop(interactionFMOD);
        yield return new WaitForSeconds(1f);
        vCamera.Exit();
        CinematicEnded.Raise(this, default(EventScope), gameObject);
        actor.CharacterBrain.GetComponent<RewiredInputHandler>().EnableControl(this);
        // Makes the item inspectable again, so onInspect can run on a later interaction.
        Inspect.MakeInspectable();


        if (inspectedTimes == 1) 
        {
            OnDoneFirstTime.Invoke();
        }
        OnDoneEveryTime.Invoke();
    }
}
