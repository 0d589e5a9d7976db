/*
 * Counts an enemy's time down each frame and draws it as a ring of LineRenderers. The ring's
 * visible length is the remaining fraction of maxTime, set by moving the middle alpha key of a
 * Fixed gradient. A second ring follows that fraction at redBarSpeed to show recently lost time,
 * and an aura sprite flashes, pulses and shrinks with the timer. AddTime feeds time in gradually
 * through one shared coroutine, RemoveTime subtracts at once, and Update calls Deplete once time
 * reaches zero while no addition is running. OnEnable resets the time, and Start unpauses the
 * timer and shows the aura.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DV.Utils;
using DG.Tweening;

/**
     * The timer of for an Enemy. It controls the removal and adding of time slowly, using a small circle to show it
     * */
public class EnemyTimer : MonoBehaviour
{
    [Header("Sending Events")]
    public System.Action onTimeDepleted;

    [Header("Beahviour")]
    public float startTime = 50;
    /// <summary>
    /// Seconds of time fed in per second by addTime. With 5, an addition of 10 takes 2 seconds.
    /// </summary>
    public float intakeSpeed = 5;
    public float maxTime = 50;

    [Header("Ref Sprite")]
    public SpriteRenderer aura;

    [Header("Status")]
    public bool paused = true;
    /// <summary>
    /// Seconds drained per second in Update.
    /// </summary>
    public float timeRemovalSpeed = 1;
    public float baseAuraScale=4;
    public float minAuraScale = 3;
    /// <summary>
    /// Below this many seconds, Update uses lastSecondsColor, starts the pulsing aura and shrinks
    /// it. For example, with base 4, min 3 and 20 here, 10 seconds left gives a scale of 3 + 1 ×
    /// 10/20 = 3.5.
    /// </summary>
    public float timerWarningTime = 20;
    public Ease DyingAuraEasing = Ease.OutQuad;
    public float DyingAuraTime =0.3f;

    [Header("Colors")]
    public Color TimeLineColor = Color.white;
    public Color TimeLineBadColor = Color.red;

public Color growColor = Color.blue;
    public Color diminishColor = Color.red;
    public Color lastSecondsColor = Color.red;
    
    public Color backColor = Color.black;

    public UnityEvent OnTimeAdded;

    [Header("References")]
    public LineRenderer TimerCircle;
    public LineRenderer TimerCircleBad;
    public LineRenderer TimerCircleBack;

    
    /// <summary>
    /// Speed, as a fraction per second, at which the trailing ring follows progress. removeTime
    /// sets it to 0 for 0.2s.
    /// </summary>
    float redBarSpeed = 0.5f;
    Color originalAuraColor;
    bool depleted = false;
    float timeLeft;
    /// <summary>
    /// timeLeft / maxTime, in the range 0 to 1. progressBad below is the trailing ring's fraction.
    /// </summary>
    float progress;

    float progressBad ;

    Gradient timerGradient;
    GradientAlphaKey[] alphaKeys;
    GradientColorKey[] colorKeys;
    Gradient timerGradientBad;
    GradientAlphaKey[] alphaKeysBad;
    GradientColorKey[] colorKeysBad;

    /// <summary>
    /// Generation counters, here and in remIndex: a coroutine that sees a newer value after its
    /// wait stops, so only the latest call finishes.
    /// </summary>
    int setBarColorIndex = 0;

    /// <summary>
    /// True while addTime's loop runs. addingAmount is the time still to be fed in, and calls made
    /// during the loop only add to it.
    /// </summary>
    bool incrementingAmount = false;
    float addingAmount = 0;
    Sequence punch;
    Tween auraDying;
    bool diyingAura;
    int remIndex = 0;

    public float TimeLeft
    {
        get { return timeLeft; }
    }

    /// <summary>
    /// Resets the time on every enable. setTime caps startTime at maxTime.
    /// </summary>
    private void OnEnable()
    {
        depleted = false;
        setTime(startTime);
    }

    /// <summary>
    /// Both rings get Fixed-mode gradients with alpha keys at 0, 0.5 and 1. The middle key's time
    /// later moves to show progress, and the key arrays are kept so they can be edited in place and
    /// reassigned.
    /// </summary>
    void Awake()
    {
        timerGradient = new Gradient();
        alphaKeys = new GradientAlphaKey[3] { 
            new GradientAlphaKey(TimeLineColor.a, 0), 
            new GradientAlphaKey(TimeLineColor.a, 0.5f),
            new GradientAlphaKey(0, 1) 
        };
        colorKeys = new GradientColorKey[2] { 
            new GradientColorKey(TimeLineColor, 0), 
            new GradientColorKey(TimeLineColor, 1) } ;

        timerGradient.mode = GradientMode.Fixed;
        timerGradient.colorKeys = colorKeys;
        timerGradient.alphaKeys = alphaKeys;
        TimerCircle.colorGradient = timerGradient;


        
        timerGradientBad = new Gradient();
        alphaKeysBad = new GradientAlphaKey[3] {
            new GradientAlphaKey(TimeLineBadColor.a, 0),
            new GradientAlphaKey(TimeLineBadColor.a, 0.5f),
            new GradientAlphaKey(0, 1)
        };
        colorKeysBad = new GradientColorKey[2] {
            new GradientColorKey(TimeLineBadColor, 0),
            new GradientColorKey(TimeLineBadColor, 1) } ;

        timerGradientBad.mode = GradientMode.Fixed;
        timerGradientBad.colorKeys = colorKeysBad;
        timerGradientBad.alphaKeys = alphaKeysBad;
        TimerCircleBad.colorGradient = timerGradientBad;

        // Kept as the resting colour for every aura tween.
        originalAuraColor = aura.color;
    }

    void Start()
    {
        ChangeEnabledStatus(true);
    }

    /*
     * Changes the amount of time by removing it instantly
     * */
    public void RemoveTime(float time)
    {
        if (!depleted)
        {
            StartCoroutine(removeTime(time));
        }
    }

    /*
     * Controls the addition of more time. Adding it slowly (instead of adding it instantly)
     * */
    public void AddTime(float time,float delay=0)
    {
        if (!depleted)
        {
            StartCoroutine(addTime(time,delay));
        }
    }

    /// <summary>
    /// Clamped only at the top. progressBad jumps straight to progress, so the trailing ring shows
    /// no loss after a set.
    /// </summary>
    public void setTime(float time)
    {
        timeLeft = Mathf.Min(time, maxTime);
        progress = timeLeft / maxTime;
        progressBad = progress;
    }

    /// <summary>
    /// Pausing sets all three rings to zero alpha, stops the aura tweens, drops any pending
    /// addition and resets the bar colour at once. Resuming restores the alphas at the current
    /// fractions. When controlAura is true, the aura object is also shown or hidden.
    /// </summary>
    void ChangeEnabledStatusAura(bool isEnabled,bool controlAura)
    {
        paused = !isEnabled;
        alphaKeys[0] = new GradientAlphaKey(paused ? 0 : TimeLineColor.a, 0);
        alphaKeys[1] = new GradientAlphaKey(paused?0:TimeLineColor.a, progress);
        alphaKeys[2] = new GradientAlphaKey(0, 1);

        timerGradient.colorKeys = colorKeys;
        timerGradient.alphaKeys = alphaKeys;
        TimerCircle.colorGradient = timerGradient;


        alphaKeysBad[0] = new GradientAlphaKey(paused ? 0 : TimeLineBadColor.a, 0);
        alphaKeysBad[1] = new GradientAlphaKey(paused ? 0 : TimeLineBadColor.a, progressBad);

        alphaKeysBad[2] = new GradientAlphaKey(0, 1);

        timerGradientBad.colorKeys = colorKeysBad;
        timerGradientBad.alphaKeys = alphaKeysBad;
        TimerCircleBad.colorGradient = timerGradientBad;

        TimerCircleBack.startColor = new Color(backColor.r, backColor.g, backColor.b, paused ? 0 : 1);
        TimerCircleBack.endColor= new Color(backColor.r, backColor.g, backColor.b, paused ? 0 : 1);

        if (paused)
        {
            aura.DOKill();
            incrementingAmount = false;
            addingAmount = 0;
            StartCoroutine(setBarColor(TimeLineColor, 0));

        }


        if (controlAura) {
            aura.gameObject.SetActive(!paused);
        }


    }
    public void ChangeEnabledStatus(bool isEnabled)
    {
        ChangeEnabledStatusAura(isEnabled, true);
    }
    public void ChangeEnabledStatusKeepAura(bool isEnabled)
    {
        ChangeEnabledStatusAura(isEnabled, false);
    }

    /// <summary>
    /// Each call bumps setBarColorIndex and kills the aura's tweens, and after the delay only the
    /// most recent call applies its colour. For example, addTime's 0.3s reset to TimeLineColor is
    /// dropped if another addition starts within that window.
    /// </summary>
    IEnumerator setBarColor(Color cBar,float delay)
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
            //theres another setBarColor running so stop it
            yield break;
        }


        colorKeys[0] = new GradientColorKey(cBar, 0);
        colorKeys[1] = new GradientColorKey(cBar, 1);
        timerGradient.mode = GradientMode.Fixed;
        timerGradient.colorKeys = colorKeys;
        timerGradient.alphaKeys = alphaKeys;
        TimerCircle.colorGradient = timerGradient;

    }

    IEnumerator addTime(float amount,float delay)
    {
        addingAmount += amount;
        // The running loop keeps using addingAmount, so this call's amount is still fed in.
        if (incrementingAmount)
        {
            //already in the process of incrementing the time
            yield break;
        }

        PunchAura(growColor);
        OnTimeAdded.Invoke();
        incrementingAmount = true;

        StartCoroutine(setBarColor(growColor, 0));

        //Increments the time every second, instead ofr instantly
        while (addingAmount > 0)
        {
            // The step for each frame is capped at what is left. Any part above maxTime is still
            // taken from addingAmount, and so is lost.
            float inc = Time.deltaTime * intakeSpeed;
            inc = Mathf.Min(addingAmount, inc);
            timeLeft += inc;
            timeLeft = Mathf.Min(timeLeft, maxTime);
            addingAmount-=inc;
            addingAmount = Mathf.Max(0, addingAmount);
            if (timeLeft <= 0 || paused)
            {
                break; //should stop as well - not really important
            }
            yield return null;
        }
        // Returns to the normal bar colour after 0.3s. A paused timer already had its colour reset
        // by ChangeEnabledStatusAura.
        if (!paused)
        {
            StartCoroutine(setBarColor(TimeLineColor, 0.3f));
        }
        incrementingAmount = false;
        

    }

    /// <summary>
    /// Flashes the aura to c at 1.2 times baseAuraScale, then tweens the colour and scale back over
    /// 1s. Any running punch or dying pulse is killed first, and the dying flag is cleared so
    /// Update can start the pulse again.
    /// </summary>
    void PunchAura(Color c)
    {
        if (punch != null && punch.IsActive())
        {
            punch.Kill();
        }
        if (auraDying != null && auraDying.IsActive())
        {
            auraDying.Kill();
        }

        diyingAura = false;
        aura.color = c;
        aura.transform.localScale = Vector3.one * baseAuraScale*1.2f;
        punch = DOTween.Sequence()
            .Join(aura.DOColor(originalAuraColor, 1).SetEase(Ease.OutQuad))
            .Join(aura.transform.DOScale(baseAuraScale, 1).SetEase(Ease.OutQuad))
            ;
    }

    /// <summary>
    /// Starts the pulse at most once until PunchAura clears the flag. The loop fades the aura to
    /// alpha 0.1 and back, with no end.
    /// </summary>
    void StartDiyingAura()
    {
        if (diyingAura)
        {
            return;
        }
        diyingAura = true;
        if (auraDying != null && auraDying.IsActive())
        {
            auraDying.Kill();
        }
        aura.color = originalAuraColor;
        auraDying = aura.DOColor(originalAuraColor.withAlpha(0.1f), DyingAuraTime).SetLoops(-1,LoopType.Yoyo).SetEase(DyingAuraEasing);
        
    }


    /*
     * Controls the removal of time. Removes it instantly instead of slowly
     * */
    IEnumerator removeTime(float amount)
    {
        // Example: with maxTime 50, removing 10 when 30 are left moves progress from 0.6 to 0.4 on
        // the next Update. The trailing ring holds at 0.6 for 0.2s, then at 0.5 per second needs
        // 0.4s to catch up. Clearing addingAmount below ends a running addTime loop on its next
        // frame.
        remIndex++;
        int currIndex = remIndex;
        PunchAura(diminishColor);
        addingAmount = 0;
        timeLeft -= amount;
        timeLeft = Mathf.Max(0, timeLeft);

        redBarSpeed = 0;
        yield return new WaitForSeconds(0.2f);
        if (remIndex != currIndex)
        {
            yield break;
        }
        redBarSpeed = 0.5f;

    }

    // Update is called once per frame
    void Update()
    {
        // A paused timer does not drain, draw or deplete.
        if (paused)
        {
            return;
        }

        // After depletion, only the trailing ring keeps moving, until it reaches progress.
        if (depleted)
        {
            updateBadProgress();
            return;
        }
        //this decrements the timer bar every second, instead of instantly. This was done mostly to incorporate bars that rather than reducing instantly, it reduces over time, "leaking".Its the same with the adding but in the reverse (bad and good keys)

        timeLeft -= Time.deltaTime*timeRemovalSpeed;
        timeLeft = Mathf.Max(timeLeft, 0);
        progress = timeLeft / maxTime;

        //changing the color bar at the bottom of the screen
        alphaKeys[1] = new GradientAlphaKey(TimeLineColor.a, progress);

        bool lastTime = timeLeft < timerWarningTime;
        // While time is being added, the grow colour set by setBarColor stays, and the warning
        // colour, pulse and shrink are held back.
        if (!incrementingAmount)
        {

            colorKeys[0] = new GradientColorKey(TimeLineColor, 0);
            colorKeys[1] = new GradientColorKey(TimeLineColor, 1);

            if (lastTime)
            {
                //fading out the aura
                StartDiyingAura();
                colorKeys[0] = new GradientColorKey(lastSecondsColor, 0);
                colorKeys[1] = new GradientColorKey(lastSecondsColor, 1);
            }


            if (lastTime)
            {
                aura.transform.localScale = Vector3.one*(minAuraScale +(baseAuraScale-minAuraScale)*(timeLeft/timerWarningTime));
            }
        }
        
        timerGradient.colorKeys = colorKeys;
        timerGradient.alphaKeys = alphaKeys;
        TimerCircle.colorGradient = timerGradient;

        
        updateBadProgress();
        
        // Skipped while addTime's loop runs. That loop stops by itself when time reaches zero,
        // which then lets depletion happen.
        if (timeLeft <= 0&&!incrementingAmount)
        {
            Deplete();
        }
    }
    private void updateBadProgress()
    {
        progressBad = Mathf.MoveTowards(progressBad, progress, redBarSpeed* Time.deltaTime);
        alphaKeysBad[1] = new GradientAlphaKey(TimeLineBadColor.a, progressBad);

        timerGradientBad.colorKeys = colorKeysBad;
        timerGradientBad.alphaKeys = alphaKeysBad;
        TimerCircleBad.colorGradient = timerGradientBad;
    }

    /// <summary>
    /// Update checks depleted first, so this runs only once until OnEnable clears the flag. It also
    /// hides the back ring.
    /// </summary>
    void Deplete()
    {
        timeLeft = 0;
        depleted = true;
        aura.gameObject.SetActive(false);
        if (onTimeDepleted!=null)
        {
            onTimeDepleted();
        }
        TimerCircleBack.startColor = new Color(backColor.r, backColor.g, backColor.b, 0);
        TimerCircleBack.endColor = new Color(backColor.r, backColor.g, backColor.b, 0);
    }
}
