/*
 * Drives a bell enemy that idles with a looping sound. When the player enters its trigger, it
 * forces a tentacle harm on that actor and plays the matching tentacle animation. When hit, it
 * plays sound, freeze and visual feedback, and opens its eyelid. The player trigger stays off for
 * timeHarmed seconds before the idle loop resumes. An InfiniteFall harm instead makes the body
 * fall under physics and deactivates the object three seconds later.
 */
using System.Collections;
using System;
using UnityEngine;
using DV.Events;
using PowerTools;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using Lightbug.CharacterControllerPro.Core;
using FMODUnity;

public class BigBell : MonoBehaviour
{
    public float timeHarmed = 4.0f;

    [Header("References")]
    public HarmDetector harmDetector;
    public ShakeTransform shaker;
    public FloatGameEvent HitFreeze;
    public HitVisualFeedback hitVisualFeedback;
    public TimeBubblePack HitTimeBubbles;
    public Animator EyeLidAnim;
    public TriggerDetector playerDetector;
    public SimpleSpriteAnimator TentaclesAnimator;
    public SimpleSpriteAnimator TentaclesAnimatorAntar;
    public UnityEvent tentaclesExit;
    public Rigidbody2D bellBody;

    public enum State { Listening, Harmed }
    public EventReference idleLoop;
    public EventReference getHit;
    public EventReference getHitPunch;
    public EventReference attack;
    public EventReference death;

    public bool allowSkipSounds;

    /// <summary>
    /// Added in Awake so it already exists when Start plays the idle loop.
    /// </summary>
    FMODEventPlayer soundPlayer;

    protected void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
        soundPlayer.allowSkipSounds = allowSkipSounds;
    }

    protected void Start()
    {
        soundPlayer.Play(idleLoop);
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the handlers paired with the active
    /// lifetime.
    /// </summary>
    private void OnEnable() //Subscribe to the events from the DetectHarm object
    {   
        harmDetector.onHarmed += onHarmed;
        playerDetector.OnEnterAction += onEnterPlayer;
    }
	private void OnDisable()
	{
        harmDetector.onHarmed -= onHarmed;
        playerDetector.OnEnterAction -= onEnterPlayer;
    }
    void onEnterPlayer(Collider2D other)
	{
        bool isAntar = false;
        // The harm is forced only when the collider maps to a cached actor. Otherwise the idle
        // loop still stops, the attack plays and the non-Antar tentacles animate. Antar is
        // detected by a case-insensitive "antar" in the actor name.
        if (CharacterActor.ActorColliderCache.TryGetValue(other, out CharacterActor actor))
		{
            isAntar = actor.name.ToLower().Contains("antar"); //no need to send the name from the trigger
            // Turned off so that staying in or re-entering the trigger cannot attack again.
            playerDetector.TriggerOnEnter = false;
            
            Harmed2D harmed = actor.CharacterStateController.GetComponent<Harmed2D>();
            harmed.ForcedHarm = Harm2D.HarmType.Tentacles;
            actor.CharacterStateController.EnqueueTransition(harmed);
            
        }

        soundPlayer.Stop(idleLoop);
        
        attack.PlayOneShot(transform);

		if (isAntar)
            TentaclesAnimatorAntar.PlayDefaultAnim();
        else
            TentaclesAnimator.PlayDefaultAnim();

        tentaclesExit.Invoke();
    }
    void Harm(Harm2D harm)
    {
        // A new hit restarts the timer, so repeated hits extend the harmed window instead of
        // stacking coroutines.
        StopAllCoroutines();
        StartCoroutine(HarmedCoroutine(harm));
    }
    public void HarmBell()
    {
        // Passing null skips the time bubbles, since they need a harm with a TimeDestination.
        Harm(null);
    }
    IEnumerator HarmedCoroutine(Harm2D harm)
    {
        soundPlayer.Stop(idleLoop);
        soundPlayer.Play(getHit);
        getHitPunch.PlayOneShot(transform);
        HitFreeze.Raise(this, EventScope.Everywhere);
        hitVisualFeedback.RunFeedback();

        if (HitTimeBubbles != null && harm != null && harm.TimeDestination != null)
            HitTimeBubbles.Trigger(harm.TimeDestination, transform, this);
        playerDetector.TriggerOnEnter = false;
        EyeLidAnim.SetTrigger("On");

        yield return new WaitForSeconds(timeHarmed);
        EyeLidAnim.SetTrigger("Off");
        
        soundPlayer.Stop(getHit);
        soundPlayer.Play(idleLoop);
        // The trigger is re-armed only after the harmed period ends.
        playerDetector.TriggerOnEnter = true;
    }
    IEnumerator DeactivateAftarFall()
	{
        yield return new WaitForSeconds(3);
        gameObject.SetActive(false);
    }
    void onHarmed(Harm2D harm, HarmDetector detector)
	{
		// Harm runs first because it stops all coroutines; starting the deactivation afterwards
		// keeps it from being cancelled. Here the harm argument must be non-null, since its type
		// is read.
		Harm(harm);
		if (harm.harmType == Harm2D.HarmType.InfiniteFall)
		{
            bellBody.simulated = true;
            bellBody.bodyType = RigidbodyType2D.Dynamic;
            bellBody.AddTorque(20f);
            death.PlayOneShot(transform);
            harmDetector.setActive(false);
            playerDetector.TriggerOnEnter = false;
            // With the default 4 s timeHarmed, the object deactivates at 3 s, before the harmed
            // coroutine can re-arm the trigger.
            StartCoroutine(DeactivateAftarFall());
        }
    }
}
