/*
 * Controls a rotatable glass that takes in a lighthouse ray and sends out an exit ray only while a
 * ray is hitting it, a spark is inserted and it is open. Three flags hold this state: rayHitting,
 * sparkIn and open. SetOpen, setRayHitting, putSparkControlled and removeSpark each update one
 * flag, then turn the exit ray, its sound, the glass colours and the center bulb on or off through
 * setExitRay. The glass turns through the angles in angleCycle. This can be driven by ChangeAngle,
 * or by a connected CharacterBrain's up and down input, which FixedUpdate reads only while a spark
 * is in.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Utils;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

public class RayBlocker : MonoBehaviour, ICharacterBrainControlled, IOppenable
{
    public bool startsWithSpark = false;
    public List<float> angleCycle;
    public int startAngleIndex = 0;

    [Header("References")]
    public Transform Glass;
    public LighthouseRay exitRay;
    public InteractableDialogue dialogue;
    public SimpleBrainInteractable rotationInteractable;
    public SpriteRenderer enterGlass;
    public Transform CenterBulb;
    public SpriteRenderer exitGlass;
    public SpriteRenderer spark;
    public CoverAnimator coverAnim;
    public EventReference soundIdle;
    public EventReference turnOn;
    public EventReference changingDirection;
    private FMODEventPlayer soundPlayer;

    /// <summary>
    /// Passing false switches the exit ray off and turns the enter glass white.
    /// </summary>
    public void SetOpen(bool value)
    {
        open = value;
        // Open with a ray but no spark colours only the enter glass; the exit ray waits for
        // putSparkControlled.
        if (open && rayHitting)
        {
            if (sparkIn)
            {
                setExitRay(true);
            }
            enterGlass.color = LighthouseRay.color.withAlpha(enterGlass.color.a);
        }
        else if (!open)
        {
            enterGlass.color = Color.white.withAlpha(enterGlass.color.a);
            setExitRay(false);
        }
    }

    protected void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    public void setStartWithSpark(bool value)
    {
        startsWithSpark = value;
    }

    public void setStartAngleIndex(int index)
    {
        startAngleIndex = index;
    }

    public float degreesPerSecond = 12.5f;
    /// <summary>
    /// Index into angleCycle, not an angle in degrees.
    /// </summary>
    private int currentAngle;
    private bool rayHitting;
    private bool sparkIn;
    private bool open;
    public bool SparkAndRay
    {
        get
        {
            return rayHitting && sparkIn;

        }
    }
    private float nextChange = 0f;
    /// <summary>
    /// Raised by each timed spark, so a coroutine removes the spark only if no newer one began
    /// during its wait.
    /// </summary>
    private int coroutineIndex;

    void Start()
    {
        _brain = null;
        Glass.DOKill();
        // Start can be run again through SetTurnOnIndex; killing tweens first stops an earlier
        // rotation.
        currentAngle = startAngleIndex;
        if (rotationInteractable != null)
        {
            rotationInteractable.interactableNow = false;
            rotationInteractable.highLight.enabled = false;
        }

        if (startsWithSpark)
        {
            // The starting spark opens the cover instantly and plays no turn-on sound.
            putSparkControlled(false);
        }
    }

    public void ChangeAngle()
    {
        // Wraps around: with three angles, index 2 goes back to 0.
        currentAngle++;
        if (currentAngle >= angleCycle.Count)
        {
            currentAngle = 0;
        }
        LookTo(angleCycle[currentAngle]);

    }

    public void ChangeAngleDirection(bool up)
    {
        // Input is ignored until the rotation started by the last LookTo should have ended.
        if (Time.time < nextChange) return;

        if (up)
        {
            currentAngle--;
        }
        else
        {
            currentAngle++;
        }
        // Unlike ChangeAngle, this clamps at both ends, so pressing past the first or last angle
        // leaves the index there.
        if (currentAngle >= angleCycle.Count)
        {
            currentAngle = angleCycle.Count - 1;
        }

        if (currentAngle < 0)
        {
            currentAngle = 0;
        }
        LookTo(angleCycle[currentAngle]);


    }

    private void LookTo(float angle)
    {
        Glass.DOKill();
        soundPlayer.Play(changingDirection, Glass.transform);
        // The duration scales with the shortest angular distance; turning from 0 to 90 degrees at
        // 12.5 degrees per second takes 7.2 s.
        float time = Mathf.Abs(Mathf.DeltaAngle(Glass.localRotation.eulerAngles.z, angle)) / degreesPerSecond;
        Glass.DOLocalRotate(new Vector3(0f, 0f, angle), time).SetEase(Ease.InOutQuad)
        .OnComplete(() => {
            soundPlayer.Stop(changingDirection);
        });

        nextChange = Time.time + time;
    }

    public void putSparkControlled(bool playSound)
    {
        if (spark != null)
            spark.enabled = true;
        if (coverAnim != null)
            coverAnim.Open(this, instant: !playSound);

        // The glass turns to the current angle over 0.33 s after a 1 s delay.
        var q = Glass.DOLocalRotate(new Vector3(0f, 0f, angleCycle[currentAngle]), 0.33f)
        .SetEase(Ease.Linear).
        SetDelay(1f);

        dialogue?.DisableDialogInteractions();


        sparkIn = true;
        if (playSound)
        {
            turnOn.PlayOneShot(spark.transform, new FMODEvent.ParamReferece[] { });
        }

        if (rayHitting && open)
        {
            setExitRay(true);
        }

        if (rotationInteractable != null)
        {
            rotationInteractable.interactableNow = true;
            rotationInteractable.highLight.enabled = true;
        }

    }

    public void SetTurnOnIndex(int index)
    {
        // Setting both fields and calling Start again puts the spark in at once, with no sound, at
        // the given angle.
        startsWithSpark = true;
        startAngleIndex = index;
        Start();
    }

    public void putSpark()
    {
        putSparkControlled(true);
    }
    public void putSparkFor(float time)
    {
        StartCoroutine(sparkCoroutine(time));
    }

    private IEnumerator sparkCoroutine(float time)
    {
        coroutineIndex++;
        var index = coroutineIndex;
        putSpark();
        yield return new WaitForSeconds(time);
        /*
            This is so if somehow another spark was put before this one ended,
            then this one wont end the other effect 
        */
        if (index == coroutineIndex)
        {
            removeSpark();
        }
    }

    public void removeSpark()
    {
        if (spark != null)
            spark.enabled = false;
        if (coverAnim != null)
        {
            coverAnim.Close(this);
        }

        sparkIn = false;
        setExitRay(false);

        if (rotationInteractable != null)
        {
            rotationInteractable.interactableNow = false;
        }
    }

    private void setExitRay(bool enabled)
    {
        exitRay.enabled = enabled;
        if (enabled)
        {
            soundPlayer.Play(soundIdle, exitGlass.transform);
        }
        else
        {
            soundPlayer.Stop(soundIdle);
        }

        // The exit glass keeps its own alpha and takes the ray colour when lit, white otherwise.
        exitGlass.color = (enabled ? LighthouseRay.color : Color.white).withAlpha(exitGlass.color.a);
        if (CenterBulb != null)
        {
            CenterBulb.gameObject.SetActive(enabled);
        }
    }
    public void setRayHitting(bool hitting)
    {
        rayHitting = hitting;
        // Unlike SetOpen, every other case here, including a closed blocker, resets the enter
        // glass and turns the exit ray off.
        if (rayHitting && open)
        {
            if (sparkIn)
            {
                setExitRay(true);
            }
            enterGlass.color = LighthouseRay.color.withAlpha(enterGlass.color.a);
        }
        else
        {
            enterGlass.color = Color.white.withAlpha(enterGlass.color.a);
            setExitRay(false);
        }

    }

    public bool UseCamera()
    {
        return true;
    }

    private CharacterBrain _brain;

    public void Connect(CharacterBrain brain)
    {
        _brain = brain;
    }

    public void Disconnect()
    {
        _brain = null;
    }

    private void FixedUpdate()
    {
        if (_brain == null || !sparkIn)
        {
            return;
        }

        // Down is checked first and returns, so if both keys start on the same step only the
        // downward change applies.
        if (_brain.CharacterActions.down.Started)
        {
            ChangeAngleDirection(up: false);
            return;
        }
        if (_brain.CharacterActions.up.Started)
        {
            ChangeAngleDirection(up: true);
        }
    }
}
