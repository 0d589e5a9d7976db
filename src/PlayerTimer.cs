/*
 * Runs a countdown life timer drawn as two circle LineRenderers. While not paused, Update drains
 * timeLeft each frame and sends the remaining fraction to an Animator float and an FMOD parameter.
 * Below timerWarningTime it switches to warning colours and a shrinking, pulsing aura, and it
 * calls Deplete once time hits zero with no gain pending. Changes come from TimerChange game
 * events or public calls and run as coroutines: gains flow in gradually through addingAmount,
 * while losses apply at once and a second "bad" circle trails behind at redBarSpeed.
 * ChangeEnabledStatus shows or hides everything and relies on the gradient arrays that Awake
 * builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DV.Events;
using DV.Utils;
using FMODUnity;
using FMOD.Studio;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class PlayerTimer : MonoBehaviour
{
    public float TimeLeft
    {
        get
        {
            return timeLeft;
        }
    }

    [Header("Listening Events")]
    public TimerChangeGameEvent TimeChanged;
    public PlayerDeadGameEvent PlayerDead;

    [Header("Sending Events")]
    public UnityEvent OnDepleted;

    public UnityEvent OnTimerStateChanged;

    public VoidGameEvent TimeDepleted;
    public Action onTimeDepleted;
    public Animator updateHealth;
    [Header("Sound")]

    [SerializeField] public EventReference increaseLifes;
    /// <summary>
    /// When true, setTime and addTime raise maxTime to fit the new time instead of clamping
    /// timeLeft down to maxTime.
    /// </summary>
    public bool amountGrows;
    public string playerHealthSoundParameter;
    public bool startEnabled;
    /// <summary>
    /// Animator hash of "Health"; it receives progress, the 0..1 fraction timeLeft / maxTime.
    /// </summary>
    public int healthParameter = Animator.StringToHash("Health");
    [Header("Beahviour")]
    public float startTime = 5.0f;
    public float intakeSpeed = 5.0f;
    public float maxTime = 10.0f;
    /// <summary>
    /// While true, Update returns at once; only ChangeEnabledStatus changes it.
    /// </summary>
    [Header("Status")][SerializeField]public bool paused = true;
    public float timeRemovalSpeed = 1.0f;
    public float baseAuraScale = 1.0f;
    public float minAuraScale = 0.2f;
    public float timerWarningTime = 5.0f;
    public Ease DyingAuraEasing = Ease.OutQuad;
    public float DyingAuraTime = 0.3f;

    [Header("Colors")]
    public Color TimeLineColor = Color.white;
    public Color TimeLineBadColor = Color.red;
    public Color growColor = Color.blue;
    public Color diminishColor = Color.red;
    public Color lastSecondsColor = Color.red;
    public Color backColor = Color.black;
    /// <summary>
    /// Rate in progress units per second at which the bad circle catches up; removeTime sets it to
    /// 0 for half a second so the lost segment lingers first.
    /// </summary>
    float redBarSpeed = 0.5f;

    [Header("Ref Sprite")]
    public SpriteRenderer aura;
    public SpriteRenderer auraRotor;
    public UnityEvent OnTimeAdded;
    [Header("References")]
    public PrefabPoolReference TimeBlip;
    public LineRenderer TimerCircle;
    public LineRenderer TimerCircleBad;
    public LineRenderer TimerCircleBack;
    public GameObject frameGroup;

    /// <summary>
    /// Set while a delayed gain waits, and it keeps Deplete from firing meanwhile;
    /// aboutToGetTimeIndex lets only the latest delayed gain clear it.
    /// </summary>
    [NonSerialized]
    public bool aboutToGetTime;
    int aboutToGetTimeIndex;
    Color originalAuraColor;

    /// <summary>
    /// Once Deplete sets this, it blocks AddTime and RemoveTime and stops draining; only OnEnable
    /// clears it.
    /// </summary>
    bool depleted;
    float timeLeft;
    float progress, progressBad;
    Gradient timerGradient;
    GradientAlphaKey[] alphaKeys;
    GradientColorKey[] colorKeys;

    Gradient timerGradientBad;
    GradientAlphaKey[] alphaKeysBad;
    GradientColorKey[] colorKeysBad;
    /// <summary>
    /// Generation counter, so only the most recently started setBarColor coroutine applies its
    /// colour.
    /// </summary>
    int setBarColorIndex;
    /// <summary>
    /// True while one addTime coroutine is feeding addingAmount into timeLeft; other gains only add
    /// to addingAmount. It also holds off the warning visuals and Deplete.
    /// </summary>
    bool incrementingAmount;
    float addingAmount = 0;
    Sequence punch;
    Tween auraDying;
    bool diyingAura;
    /// <summary>
    /// Each activation clears depletion and refills to startTime; Awake has already run, so the
    /// gradients exist.
    /// </summary>
    void OnEnable()
    {
        depleted = false;
        setTime(startTime);
    }
    void Awake()
    {
        timerGradient = new Gradient();
        // The middle key is moved to the current progress later, so the circle is opaque up to
        // that point and blends to transparent between it and the end.
        alphaKeys = new GradientAlphaKey[3] { new GradientAlphaKey(TimeLineColor.a, 0), new GradientAlphaKey(TimeLineColor.a, 0.5f), new GradientAlphaKey(0.0f, 1.0f) };
        colorKeys = new GradientColorKey[2] { new GradientColorKey(TimeLineColor, 0.0f), new GradientColorKey(TimeLineColor, 1.0f) };
        timerGradient.mode = GradientMode.Blend;
        timerGradient.colorKeys = colorKeys;
        timerGradient.alphaKeys = alphaKeys;
        TimerCircle.colorGradient = timerGradient;

        timerGradientBad = new Gradient();
        alphaKeysBad = new GradientAlphaKey[3] { new GradientAlphaKey(TimeLineBadColor.a, 0), new GradientAlphaKey(TimeLineBadColor.a, 0.5f), new GradientAlphaKey(0.0f, 1.0f) };
        colorKeysBad = new GradientColorKey[2] { new GradientColorKey(TimeLineBadColor, 0.0f), new GradientColorKey(TimeLineBadColor, 1.0f) };
        timerGradientBad.mode = GradientMode.Blend;
        timerGradientBad.colorKeys = colorKeysBad;
        timerGradientBad.alphaKeys = alphaKeysBad;
        TimerCircleBad.colorGradient = timerGradientBad;

        // Captured before any tween runs, so the punch and dying tweens can return to or fade from
        // it.
        originalAuraColor = aura.color;

        TimeChanged?.AddListener(gameObject, TimerChanged);
        PlayerDead?.AddListener(gameObject, OnPlayerDead);
    }

    private void Start()
    {
        ChangeEnabledStatus(startEnabled);
    }

    bool OnPlayerDead(DV.Events.Context ctx, PlayerDead playerDead)
    {
        ChangeEnabledStatus(false);
        return false;
    }

    public bool TimerChanged(DV.Events.Context ctx, TimerChange change)
    {
        switch (change.action)
        {
            case TimerChange.Action.Add:
                AddTime(change.time);
                break;
            // Checks depleted itself because it starts the coroutine directly instead of going
            // through AddTime.
            case TimerChange.Action.AddDelayed:
                if (depleted) break;
                StartCoroutine(addTime(change.time, change.delay));
                break;
            case TimerChange.Action.Remove:
                RemoveTime(change.time);
                break;
            case TimerChange.Action.Set:
                setTime(change.time);
                break;
            case TimerChange.Action.Enable:
                // Listeners are invoked before paused changes, so during the call they still see
                // the previous state.
                OnTimerStateChanged.Invoke();
                ChangeEnabledStatus(true);
                break;
            case TimerChange.Action.Disable:
                OnTimerStateChanged.Invoke();
                ChangeEnabledStatus(false);
                break;

        }
        return false;
    }

    public void RemoveTime(float time)
    {
        if (depleted) return;
        StartCoroutine(removeTime(time));
    }

    public void AddTime(float time, float delay = 0.0f)
    {
        if (depleted) return;
        StartCoroutine(addTime(time, delay));
    }

    /// <summary>
    /// Replaces the time without animation. With maxTime 10 and time 15, timeLeft becomes 10 and
    /// progress 1; with amountGrows, maxTime becomes 15 and progress is still 1. progressBad is
    /// reset too, so no red trail appears. depleted is left untouched.
    /// </summary>
    public void setTime(float time)
    {
        if (amountGrows)
        {
            timeLeft = time;
            maxTime = Mathf.Max(maxTime, timeLeft);
        }
        else
        {
            timeLeft = Mathf.Min(time, maxTime);
        }
        progress = timeLeft / maxTime;
        if (updateHealth != null) updateHealth.SetFloat(healthParameter, progress);
        progressBad = progress;
    }

    /// <summary>
    /// Pausing zeroes the start and progress alpha keys, which hides both circles, and the back
    /// circle becomes transparent and disabled. Unpausing restores the alphas at the current
    /// progress and progressBad.
    /// </summary>
    public void ChangeEnabledStatus(bool isEnabled)
    {
        paused = !isEnabled;
        alphaKeys[0] = new GradientAlphaKey(paused ? 0 : TimeLineColor.a, 0);
        alphaKeys[1] = new GradientAlphaKey(paused ? 0 : TimeLineColor.a, progress);
        alphaKeys[2] = new GradientAlphaKey(0.0f, 1.0f);
        timerGradient.colorKeys = colorKeys;
        timerGradient.alphaKeys = alphaKeys;
        TimerCircle.colorGradient = timerGradient;
        TimerCircle.enabled = progress > 0;

        alphaKeysBad[0] = new GradientAlphaKey(paused ? 0 : TimeLineBadColor.a, 0);
        alphaKeysBad[1] = new GradientAlphaKey(paused ? 0 : TimeLineBadColor.a, progressBad);
        alphaKeysBad[2] = new GradientAlphaKey(0.0f, 1.0f);
        timerGradientBad.colorKeys = colorKeysBad;
        timerGradientBad.alphaKeys = alphaKeysBad;
        TimerCircleBad.colorGradient = timerGradientBad;
        TimerCircleBad.enabled = progressBad > 0;

        TimerCircleBack.startColor = new Color(backColor.r, backColor.g, backColor.b, paused ? 0 : 1);
        TimerCircleBack.endColor = new Color(backColor.r, backColor.g, backColor.b, paused ? 0 : 1);
        TimerCircleBack.enabled = !paused;

        // Pausing drops any gain still flowing in; addTime's loop sees paused and exits. The bar
        // colour is reset only when the object is active, because Unity cannot start a coroutine
        // on an inactive object.
        if (paused)
        {
            aura.DOKill();
            incrementingAmount = false;
            addingAmount = 0;
            aboutToGetTime = false;
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(setBarColor(TimeLineColor, 0));
            }
        }

        if (auraRotor != null)
        {
            if (paused)
            {
                auraRotor.transform.DOKill();
            }
            else
            {
                // Spins the rotor -180 degrees per second, relative and looping without end, until
                // a pause kills it.
                auraRotor.transform.DOLocalRotate(new Vector3(0, 0, -180), 1).SetRelative(true).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
            }
        }

        aura.gameObject.SetActive(!paused);
        if (frameGroup != null) frameGroup.SetActive(!paused);
    }

    /// <summary>
    /// Applies a solid bar colour after an optional delay. If another call starts during the wait,
    /// the counter no longer matches and this one exits. For example, the 0.3 s reset that addTime
    /// schedules is dropped when a new gain starts within that time.
    /// </summary>
    IEnumerator setBarColor(Color cBar, float delay)
    {
        setBarColorIndex++;
        int index = setBarColorIndex;
        aura.DOKill();

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (index != setBarColorIndex)
        {
            yield break;
        }

        colorKeys[0] = new GradientColorKey(cBar, 0.0f);
        colorKeys[1] = new GradientColorKey(cBar, 1.0f);
        timerGradient.mode = GradientMode.Blend;
        timerGradient.colorKeys = colorKeys;
        timerGradient.alphaKeys = alphaKeys;
        TimerCircle.colorGradient = timerGradient;
    }

    int remIndex;
    /// <summary>
    /// Subtracts at once, clamps to zero and cancels any gain still flowing in by zeroing
    /// addingAmount. Example with maxTime 10 and progress 0.8: removing 2 gives progress 0.6 on the
    /// next Update. The bad bar holds at 0.8 for 0.5 s, then falls at 0.5 per second and reaches
    /// 0.6 after another 0.4 s.
    /// </summary>
    IEnumerator removeTime(float amount)
    {
        remIndex++;
        int currIndex = remIndex;
        PunchAura(diminishColor);
        addingAmount = 0;
        timeLeft -= amount;
        timeLeft = Mathf.Max(0, timeLeft);

        if (amount > 0 && TimeBlip != null)
        {
            var go = TimeBlip.getPrefabPool().GetPrefab();
            go.transform.position = transform.position;
            var txt = go.GetComponentInChildren<TMP_Text>();
            // Shows the loss as text, e.g. "-2", in diminishColor on a pooled blip at the timer's
            // position.
            txt.text = "-" + amount.ToString();
            txt.color = diminishColor;
            go.SetActive(true);
        }

        redBarSpeed = 0;
        yield return new WaitForSeconds(0.5f);
        // A later removal has taken over the freeze, so only the newest one restores the speed.
        if (remIndex != currIndex) { yield break; }

        redBarSpeed = 0.5f;
    }

    /// <summary>
    /// While delayed, aboutToGetTime keeps Update from depleting at zero. After the delay the
    /// amount joins addingAmount, and only the first running coroutine feeds it in, at intakeSpeed
    /// per second. For example, 3 s at intakeSpeed 5 takes about 0.6 s.
    /// </summary>
    IEnumerator addTime(float amount, float delay)
    {
        if (delay > 0)
        {
            aboutToGetTime = true;
            aboutToGetTimeIndex++;
            var index = aboutToGetTimeIndex;
            yield return new WaitForSeconds(delay);
            if (index == aboutToGetTimeIndex) aboutToGetTime = false;
        }

        addingAmount += amount;

        // Another coroutine is already draining addingAmount and will pick this amount up.
        if (incrementingAmount) { yield break; }

        PunchAura(growColor);
        OnTimeAdded.Invoke();
        increaseLifes.PlayOneShot(transform);
        incrementingAmount = true;
        StartCoroutine(setBarColor(growColor, 0));

        while (addingAmount > 0)
        {
            var val = Time.deltaTime * intakeSpeed;
            val = Mathf.Min(addingAmount, val);
            timeLeft += val;

            if (amountGrows)
            {
                maxTime = Mathf.Max(maxTime, timeLeft);
            }
            else
            {
                timeLeft = Mathf.Min(timeLeft, maxTime);
            }
            addingAmount = Mathf.Max(0.0f, addingAmount - val); 
            // Stops feeding if pausing cleared the timer mid-gain; progress is recomputed by
            // Update, not here.
            if (timeLeft <= 0.0f || paused) { break; }
            yield return null;
        }
        // Returns the bar to its normal colour 0.3 s after the gain ends, unless a newer
        // setBarColor call supersedes it.
        if (!paused) StartCoroutine(setBarColor(TimeLineColor, 0.3f));
        incrementingAmount = false;
    }

    /// <summary>
    /// Flashes the aura in colour c at 1.2 times base scale, then eases both back over one second.
    /// It also kills any dying pulse and clears its flag so the warning can restart later.
    /// </summary>
    void PunchAura(Color c)
    {
        if (punch != null && punch.IsActive()) punch.Kill();
        if (auraDying != null && auraDying.IsActive()) auraDying.Kill();
        diyingAura = false;
        aura.color = c;
        aura.transform.localScale = Vector3.one * baseAuraScale * 1.2f;
        punch = DOTween.Sequence().Join(aura.DOColor(originalAuraColor, 1.0f).SetEase(Ease.OutQuad))
            .Join(aura.transform.DOScale(baseAuraScale, 1.0f).SetEase(Ease.OutQuad));
    }

    /// <summary>
    /// Starts a looping yoyo fade between the original colour and 0.1 alpha. The flag makes
    /// repeated calls from Update do nothing until PunchAura clears it.
    /// </summary>
    void StartDiyingAura()
    {
        if (diyingAura) { return; }
        diyingAura = true;
        if (auraDying != null && auraDying.IsActive()) auraDying.Kill();

        aura.color = originalAuraColor;
        auraDying = aura.DOColor(originalAuraColor.withAlpha(0.1f), DyingAuraTime).SetLoops(-1, LoopType.Yoyo)
            .SetEase(DyingAuraEasing);
    }

    void Update()
    {
        if (paused)
        {
            return;
        }

        // After depletion only the bad bar keeps sliding toward the final progress.
        if (depleted)
        {
            updateBadProgress();
            //bad timer performed here
            return;
        }

        timeLeft -= Time.deltaTime * timeRemovalSpeed;
        timeLeft = Mathf.Max(timeLeft, 0);
        progress = timeLeft / maxTime;
        if (updateHealth != null) updateHealth.SetFloat(healthParameter, progress);
        // Moving the middle alpha key to progress is what visibly shortens the circle.
        alphaKeys[1] = new GradientAlphaKey(TimeLineColor.a, progress);
        //Soundtrack
        if (!string.IsNullOrEmpty(playerHealthSoundParameter)) RuntimeManager.StudioSystem.setParameterByName(playerHealthSoundParameter, progress);
        
        // While a gain is flowing in, the grow colour and aura scale set by addTime and PunchAura
        // stay untouched.
        if (!incrementingAmount)
        {
            bool warning = timeLeft < timerWarningTime;
            colorKeys[0] = new GradientColorKey(TimeLineColor, 0.0f);
            colorKeys[1] = new GradientColorKey(TimeLineColor, 1.0f);

            if (warning)
            {
                StartDiyingAura();
                colorKeys[0] = new GradientColorKey(lastSecondsColor, 0.0f);
                colorKeys[1] = new GradientColorKey(lastSecondsColor, 1.0f);
            }

            if (warning)
            {
                // The aura shrinks linearly from base to min scale over the warning window. With
                // min 0.2, base 1, warning 5 and timeLeft 2.5, the scale is 0.2 + 0.8 × 0.5 = 0.6.
                aura.transform.localScale = Vector3.one * (minAuraScale + (baseAuraScale - minAuraScale) * (timeLeft / timerWarningTime));
            }
            else
            {
                aura.transform.localScale = Vector3.one * baseAuraScale;
            }
        }

        timerGradient.colorKeys = colorKeys;
        timerGradient.alphaKeys = alphaKeys;
        TimerCircle.colorGradient = timerGradient;
        TimerCircle.enabled = timeLeft > 0;

        updateBadProgress();

        // Depletion waits while a delayed gain is pending or time is still flowing in, so a gain
        // arriving at zero can save the player.
        if (timeLeft <= 0.0f && !aboutToGetTime && !incrementingAmount)
        {
            Deplete();
        }
    }

    /// <summary>
    /// MoveTowards moves the bad bar either way at redBarSpeed, so it trails both losses and gains.
    /// A speed of 0 freezes it.
    /// </summary>
    void updateBadProgress()
    {
        progressBad = Mathf.MoveTowards(progressBad, progress, redBarSpeed * Time.deltaTime);
        alphaKeysBad[1] = new GradientAlphaKey(TimeLineBadColor.a, progressBad);
        timerGradientBad.colorKeys = colorKeysBad;
        timerGradientBad.alphaKeys = alphaKeysBad;
        TimerCircleBad.colorGradient = timerGradientBad;
        TimerCircleBad.enabled = progressBad > 0;
    }

    /// <summary>
    /// Fires the game event, then the UnityEvent, then the C# action, in that order, and hides the
    /// aura, frame and back circle. The main circle was already disabled by Update once timeLeft
    /// reached zero.
    /// </summary>
    void Deplete()
    {
        timeLeft = 0;
        depleted = true;
        aura.gameObject.SetActive(false);
        if (frameGroup != null) frameGroup.SetActive(false);
        TimeDepleted?.Raise(this);
        OnDepleted.Invoke();
        onTimeDepleted?.Invoke();
        TimerCircleBack.startColor = new Color(backColor.r, backColor.g, backColor.b, 0);
        TimerCircleBack.endColor = new Color(backColor.r, backColor.g, backColor.b, 0);
        TimerCircleBack.enabled = false;
    }

}
