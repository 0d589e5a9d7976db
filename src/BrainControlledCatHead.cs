/*
 * Runs a brain-controlled boss sequence in which the player spins a rotating head, picks cannons
 * with directional input and fires pooled spike projectiles against a countdown timer. Connecting
 * the brain starts initialization coroutines that load every cannon, light the selected one, start
 * the timer and play the first music. A VoidGameEvent reports each destroyed generator and
 * decrements the current stage's entry in GeneratorsPerStage; when it reaches zero, nextStage
 * swaps the active generator pack, resets the timer and changes music. Running out of time plays
 * the kill timeline and forces spike harm on the player, while a stage marked finishHere saves the
 * checkpoint, winds the rotors down, releases the player and plays the elevator. The shared flags
 * started, deadCat and doneCat gate all rotation and input handling in Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using Lightbug.CharacterControllerPro.Implementation;
using Void = DV.Events.Void;

[AddComponentMenu("Dynamic Platform/Brain Controlled Cat Head")]
public class BrainControlledCatHead : MonoBehaviour, ICharacterBrainControlled
{

    /// <summary>
    /// Seconds loaded into the timer as both max and current time when initialization ends; stage 0
    /// uses this, because nextStage only sets timer values for stages after the first.
    /// </summary>
    public float startTime = 10;

	public PrefabPoolReference spikes;

    public List<Rotor> rotors;

    [Serializable]
    public class Rotor
    {
        public Transform origin;
        /// <summary>
        /// Degrees per second around Z, indexed by currentStage in Update, so it needs an entry for
        /// every stage that can become current.
        /// </summary>
        public int[] stageSpeeds;
        /// <summary>
        /// Z angle this rotor tweens to over 3 seconds once the sequence is won.
        /// </summary>
        public float finalAngle = 180;
    }

    public List<Cannon> Cannons;
    [Serializable]
    public class Cannon
    {
        public LightBulb bulb;
        public InteractionHighlight highlight;
        public Transform SpikeStart;
        /// <summary>
        /// Indices into Cannons of the neighbour chosen by each direction; a negative value means
        /// that direction has no neighbour and the input is ignored.
        /// </summary>
        public int right;
        public int left;
        public int up;
        public int down;

        /// <summary>
        /// Set true only 0.5 s after a spike is parented and starts rising, and cleared on each
        /// shot or reload.
        /// </summary>
        [NonSerialized]
        public bool readyToShoot;
        /// <summary>
        /// Set true for every cannon in Start; loadSpike checks it after its delay and abandons the
        /// load when it is false.
        /// </summary>
        [NonSerialized]
        public bool reload;
        [NonSerialized]
        public Projectile loadedSpike;
    }

    /// <summary>
    /// One pack per stage; only the current stage's origin is kept active.
    /// </summary>
    public List<GeneratorPack> stageGenerators;
    [Serializable]
    public class GeneratorPack
    {
        public Transform origin;
        public float speed;
        /// <summary>
        /// Timer seconds applied when this stage begins, for every stage after stage 0.
        /// </summary>
        public float time;
        /// <summary>
        /// When nextStage runs while this pack is current, it starts the exit sequence instead of
        /// advancing.
        /// </summary>
        public bool finishHere;
        public EventReference rotationLoopEvent;
    }

    /// <summary>
    /// Remaining generators per stage, decremented in place, so the inspector values are consumed
    /// as play goes on.
    /// </summary>
    public List<int> GeneratorsPerStage;

    public PlayerTimer Timer;

    public Transform ProjectileSkipColliders;

    /// <summary>
    /// -1 means no stage has begun yet; Update returns early while it is negative.
    /// </summary>
    private int currentStage = -1;
    /// <summary>
    /// Degrees per second squared by which the Rotator's speed moves toward the stage speed.
    /// </summary>
    public float targetRotorAcceleration = 1;

    //Game Events
    public VoidGameEvent GeneratorGoneEvent;

    [Header("References")]
    public SimpleBrainInteractable Interactable;
    public RoomCover CatCover;
    public PlayableDirector Elevator, KillTimeline;
    public Transform Swapper;
    public Transform Rotator;
    public Checkpoint SaveCheckpoint;
    public List<Component> deactivateOnFinished;

    [Header("Dead Ref")]
    public SpriteRendererTinter tinterTop;
    public SpriteRendererTinter tinterBottom;
    public ParticleSystem smokeParticles;
    public CharacterActorRuntimeSet player;

    [NonSerialized]
    public bool deadCat = false, doneCat = false;

    [Header("Sounds")]
    public FMODEvent musicEvent1;
    public FMODEvent musicEvent2, musicEvent3, musicEvent4;
    public FMODGameEvent playMusicEvent;
    public EventReference changeGunSoundEvent;
    public EventReference shootSoundEvent;
    public EventReference reloadSoundEvent;
    public EventReference winSoundEvent, winSoundEvent2;
    private FMODEventPlayer soundPlayer;
    /// <summary>
    /// True only from the end of InitializeCatCoroutine until the brain disconnects or the exit
    /// sequence runs.
    /// </summary>
    private bool started = false;
    public string actionButton = "attack";
    public Ease spikeMovementEasing = DG.Tweening.Ease.InOutQuad;
    public float spikeMovement = 3;

    public bool UseCamera()
    {
        return true;
    }

    CharacterBrain _brain;

    /// <summary>
    /// Initialization only starts a coroutine that waits 2 s, so the brain is always stored before
    /// any input is read.
    /// </summary>
    public void Connect(CharacterBrain brain)
    {
        OnStartCat();
        _brain = brain;
    }

    public void Disconnect()
    {
        OnStopCat();

        _brain = null;
    }

    public void OnStartCat()
    {
        Timer.gameObject.SetActive(true);
        // OnStopCat removes this handler, so connects and disconnects need to stay paired or the
        // handler would run twice.
        Timer.onTimeDepleted += OnTimeDepleted;
        InitializeCat();
    }

    public void OnStopCat()
    {
        started = false;
        Timer.ChangeEnabledStatus(false);
        Timer.onTimeDepleted -= OnTimeDepleted;
    }

    private void OnTimeDepleted()
    {
        deadCat = true;

        lastSelectedCannon.bulb.Turn(false);
        lastSelectedCannon.highlight.enabled = false;
        KillTimeline.Play();

        StartCoroutine(KillPlayer());
    }

    /// <summary>
    /// Waits 3.1 s after the kill timeline starts, then goes from the brain's parent to its
    /// CharacterActor, state controller and Harmed2D to force spike harm; it needs _brain to still
    /// be set at that point.
    /// </summary>
    public IEnumerator KillPlayer()
    {
        yield return new WaitForSeconds(3.1f);
        _brain.transform.parent.GetComponent<Lightbug.CharacterControllerPro.Core.CharacterActor>().CharacterStateController.GetComponent<Harmed2D>().ForcedHarm = Harm2D.HarmType.Spikes;

    }

    public void InitializeCat()
    {
        StartCoroutine(InitializeCatCoroutine());
    }

    private IEnumerator InitializeCatCoroutine()
    {
        // Spikes load with delayScale 0.33 (0.99 s) and become ready 0.5 s later, about 1.49 s
        // after this loop, which is after started turns true 1 s later.
        yield return new WaitForSeconds(2);

        for (int i = 0; i < Cannons.Count; ++i)
        {
            StartCoroutine(loadSpike(Cannons[i], 0.33f));
        }

        lastSelectedCannon.bulb.Turn(true);
        lastSelectedCannon.highlight.enabled = true;

        yield return new WaitForSeconds(1);

        started = true;

        Timer.maxTime = startTime;
        Timer.setTime(startTime);

        playMusicEvent.Raise(this, EventScope.Local, musicEvent1, null);

        Timer.ChangeEnabledStatus(true);
    }

    /// <summary>
    /// Turns off exiting the interaction before interacting with one actor from the runtime set;
    /// ExitCatCoroutine turns it back on.
    /// </summary>
    public void GrabLever()
    {
        Interactable.canExitInteraction = false;
        Interactable.Interact(player.getOne());
    }

    private void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();

        // Every pack starts hidden; nextStage shows them one at a time.
        for (int i = 0; i < stageGenerators.Count; ++i)
        {
            stageGenerators[i].origin.gameObject.SetActive(false);
        }
    }

    // Start is called before the first frame update
    private void Start()
    {
        spikePool = spikes.getPrefabPool();

        for (int i = 0; i < Cannons.Count; ++i)
        {
            Cannons[i].bulb.Turn(false);
            Cannons[i].highlight.enabled = false;
            Cannons[i].reload = true;
        }

        // Cannon 0 is the default selection, but it is only lit in InitializeCatCoroutine.
        lastSelectedCannon = Cannons[0];

        currentStage = -1;

        GeneratorGoneEvent.AddListener(this, OnGeneratorGone);

        // The instant first call pauses the timer and activates stage 0 without setting timer
        // values or starting a loop sound.
        StartCoroutine(nextStage(true));
    }

    void OnEnable()
    {
        _brain = null;
    }

    // VoidGameEvent implementation
    public bool OnGeneratorGone(Context ctx, Void a)
    {
        // Example: with GeneratorsPerStage[1] = 3, the third event brings it to 0 and schedules
        // the next stage; events arriving during nextStage's 1 s wait still hit the same stage
        // and, being at or below zero, each schedule another advance.
        GeneratorsPerStage[currentStage] -= 1;

        if (GeneratorsPerStage[currentStage] <= 0)
        {
            GoToNextStage();
        }

        return false;
    }

    private void Shot(Cannon cannon)
    {
        if (deadCat || doneCat)
        {
            return;
        }

        cannon.readyToShoot = false;

        // Points the spike's harm origin and time destination at this head before launch.
        cannon.loadedSpike.harm.harmingTransform = transform;
        cannon.loadedSpike.harm.TimeDestination = transform;

        // Detaches the spike while keeping its world position, so it stops following the cannon's
        // hierarchy once fired.
        cannon.loadedSpike.transform.SetParent(null, true);
        cannon.loadedSpike.Shoot();

        shootSoundEvent.PlayOneShot(transform);

        if (cannon.reload)
        {
            StartCoroutine(loadSpike(cannon));
        }
    }

    private PrefabPool spikePool;

    /// <summary>
    /// Example: after a shot the wait is 3 s and the spike is ready 3.5 s later; at start it is
    /// 0.99 s and about 1.49 s. The pooled spike is reset to SpikeStart's origin, then tweened up
    /// by spikeMovement over 0.5 s, and readiness waits out the same 0.5 s.
    /// </summary>
    private IEnumerator loadSpike(Cannon cannon, float delayScale = 1)
    {
        cannon.readyToShoot = false;
        yield return new WaitForSeconds(3 * delayScale);

        if (!cannon.reload)
        {
            yield break;
        }

        cannon.loadedSpike = spikePool.GetPrefab<Projectile>();

        cannon.loadedSpike.transform.SetParent(cannon.SpikeStart, false);
        cannon.loadedSpike.skipCollidingWith = ProjectileSkipColliders;

        cannon.loadedSpike.transform.localRotation = Quaternion.identity;
        cannon.loadedSpike.transform.localPosition = Vector3.zero;

        // SetRelative adds spikeMovement to the current local Y, which the line above has just
        // zeroed.
        cannon.loadedSpike.transform.DOLocalMoveY(spikeMovement, 0.5f).SetRelative().SetEase(spikeMovementEasing).Play();

        reloadSoundEvent.PlayOneShot(transform);

        yield return new WaitForSeconds(0.5f);
        cannon.readyToShoot = true;
    }

    private Cannon lastSelectedCannon;

    public void GoToNextStage()
    {
        StartCoroutine(nextStage());
    }

    /// <summary>
    /// Pauses the timer only before the first stage; later calls wait 1 s, hide the current stage's
    /// generators, then either advance or exit.
    /// </summary>
    public IEnumerator nextStage(bool instant = false)
    {
        if(currentStage == -1)
        {
            Timer.paused = true;
        }

        if (!instant)
        {
            yield return new WaitForSeconds(1);
        }

        if (currentStage >= 0)
        {
            stageGenerators[currentStage].origin.gameObject.SetActive(false);
        }

        // Music follows the stage being left, so leaving stage 1 plays musicEvent2 as stage 2
        // starts; stage 0's music comes from initialization.
        if (currentStage == 1) {
            playMusicEvent.Raise(this, EventScope.Local, musicEvent2, null);
        }
        else if (currentStage == 2)
        {
            playMusicEvent.Raise(this, EventScope.Local, musicEvent3, null);
        }
        else if (currentStage == 3)
        {
            playMusicEvent.Raise(this, EventScope.Local, musicEvent4, null);
        }

        // The list needs a finishHere pack at or before its last element, because advancing past
        // the last index would go out of range.
        if (currentStage < 0 || !stageGenerators[currentStage].finishHere)
        {
            currentStage += 1;

            stageGenerators[currentStage].origin.gameObject.SetActive(true);

            // Loop sounds from earlier stages are not stopped here; the exit sequence stops every
            // pack's loop.
            if (currentStage > 0)
            {
                Timer.setTime(stageGenerators[currentStage].time);
                Timer.paused = false;
                soundPlayer.Play(stageGenerators[currentStage].rotationLoopEvent, transform);
            }
        }
        else
        {
            StartCoroutine(ExitCatCoroutine());
        }
    }

    private IEnumerator ExitCatCoroutine()
    {
        // Without a connected brain there is no actor to release, so nothing in the exit sequence
        // runs.
        if(_brain==null)
        {
            yield break;
        }

        doneCat = true;
        winSoundEvent.PlayOneShot(transform);
        winSoundEvent2.PlayOneShot(transform);
        lastSelectedCannon.bulb.Turn(false);
        lastSelectedCannon.highlight.enabled = false;

        Timer.ChangeEnabledStatus(false);

        // The checkpoint only stores if it is currently interactable.
        SaveCheckpoint.saveCheckpoint();
        started = false;

        for (int i = 0; i < rotors.Count; ++i)
        {
            // Rotors and Rotator tween for 3 s, which matches the wait below before the loop
            // sounds stop.
            rotors[i].origin.DORotate(new Vector3(0, 0, rotors[i].finalAngle), 3);
        }

        Rotator.DORotate(new Vector3(0, 0, 0), 3);

        deactivateOnFinished.DisableAll();

        yield return new WaitForSeconds(3);

        for (int i = 0; i < stageGenerators.Count; ++i)
        {
            soundPlayer.Stop(stageGenerators[i].rotationLoopEvent);
        }

        // Re-enables exiting, which GrabLever turned off, before interacting with the player's
        // actor.
        Interactable.canExitInteraction = true;
        Interactable.Interact(_brain.transform.parent.gameObject.GetComponent<Lightbug.CharacterControllerPro.Core.CharacterActor>());
        Interactable.disabledInteactable = true;
        // The elevator only starts after the interactable's control delay plus a 0.05 s margin.
        yield return new WaitForSeconds(Interactable.delayToControl+0.05f);

        Elevator.Play();

    }

    /// <summary>
    /// Rotator's angular speed in degrees per second, kept across stages so speed changes ramp; for
    /// example, going from 0 to 90 with acceleration 30 takes 3 s.
    /// </summary>
    private float currentVelocity = 0;
    private void Update()
    {
        if(currentStage < 0)
        {
            return;
        }

        if (started && !deadCat && !doneCat) { 
            for (int i = 0; i < rotors.Count; ++i)
            {
                Rotor rotor = rotors[i];

                Vector3 angle = rotor.origin.localRotation.eulerAngles;

                // The rotation is rebuilt from the Z euler alone, which resets any X or Y tilt to
                // zero.
                rotor.origin.localRotation = Quaternion.Euler(0, 0, angle.z + rotor.stageSpeeds[currentStage] * Time.deltaTime);
            }

            GeneratorPack gp = stageGenerators[currentStage];

            Transform origin = Rotator;
            Vector3 angle2 = origin.localRotation.eulerAngles;
            currentVelocity = Mathf.MoveTowards(currentVelocity, gp.speed, targetRotorAcceleration * Time.deltaTime);
            float finalAngle = angle2.z + currentVelocity * Time.deltaTime;
            origin.localRotation = Quaternion.Euler(0, 0, finalAngle);
        }

        // Each direction is checked against the neighbours of the cannon selected before this
        // frame, so when several are pressed at once the later check wins: right over left over
        // down over up.
        Cannon selectedCannon = lastSelectedCannon;

        if (started && !deadCat && !doneCat && _brain != null)
        {
            var brain = _brain;

            // The shoot press is read before the selection changes, so a press in the same frame
            // fires the newly selected cannon if it is loaded.
            bool shootButton = brain.CharacterActions.GetBoolAction(actionButton).Started;

            var currentInput = brain.CharacterActions;

            if (currentInput.up.Started && lastSelectedCannon.up >= 0)
            {
                selectedCannon = Cannons[lastSelectedCannon.up];
            }

            currentInput = brain.CharacterActions;
            if (currentInput.down.Started && lastSelectedCannon.down >= 0)
            {
                selectedCannon = Cannons[lastSelectedCannon.down];
            }

            currentInput = brain.CharacterActions;
            if (currentInput.left.Started && lastSelectedCannon.left >= 0)
            {
                selectedCannon = Cannons[lastSelectedCannon.left];
            }

            currentInput = brain.CharacterActions;
            if (currentInput.right.Started && lastSelectedCannon.right >= 0)
            {
                selectedCannon = Cannons[lastSelectedCannon.right];
            }

            if (lastSelectedCannon != selectedCannon)
            {
                changeGunSoundEvent.PlayOneShot(transform);
                lastSelectedCannon.bulb.Turn(false);
                lastSelectedCannon.highlight.enabled = false;
                selectedCannon.bulb.Turn(true);
                selectedCannon.highlight.enabled = true;
                lastSelectedCannon = selectedCannon;
            }

            if (shootButton && lastSelectedCannon.readyToShoot)
            {
                Shot(lastSelectedCannon);
            }
        }
    }
}
