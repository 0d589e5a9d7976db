/*
 * Runs an enemy as a timed state machine in Update. When a player's centre enters the detection
 * box it prepares, then fires alternately from two shooters about once per second until the player
 * leaves, then waits and returns to idle. Hits from the attached harm detector reduce health and
 * trigger freeze and flash feedback. At zero health Die runs, which disables the detector and
 * fades the sprite out.
 */
using DG.Tweening;
using UnityEngine;
using DV.Events;
using UnityEngine.Events;

public class GroundShooter : MonoBehaviour
{
    public enum DetectionZone
    {
        Near,
        None
    }

    public enum State
    {
        Idle, 
        Preparing,
        Shooting,
        Returning,
        Harmed,
        Dead,
    }

    [Header("Movement")]
    public Collider2D DetectionBox;

    public float health = 3;
    public UnityEvent OnDead;

    [Header("References")]
    public GameObjectGameEvent EnemyDeadEvent;
    public TimeBubblePack DieTimeBubbles;
    public Rigidbody2D body;
    public SpriteRenderer sprite;
    public HarmDetector harmDetector;
    public Animator animator;
    public FloatGameEvent HitFreeze;
    public HitVisualFeedback hitVisualFeedback;
    public CharacterActorRuntimeSet Players;
    public ProjectileShooter shooterPar;
    public ProjectileShooter shooterOdd;

    
    // Animator
    private int startAttackParameter = Animator.StringToHash("Shoot");
    private int stopAttackParameter = Animator.StringToHash("StopShooting");
    private int dieParameter = Animator.StringToHash("Die");
    private int harmedParameter = Animator.StringToHash("Harmed");

    private State currentState;

    private float timeEnteredState;

    /// <summary>
    /// Counts shots in the current burst and also sets how many seconds must pass before the next
    /// shot.
    /// </summary>
    private int shootTimes = 0;

    protected void Awake()
    {
        currentState = State.Idle;
    }

    private void OnEnable()
    {
        harmDetector.onHarmed += onHarmed;
    }

    private void OnDisable()
    {
        harmDetector.onHarmed -= onHarmed;
    }

    /// <summary>
    /// Health is clamped at 0, so damage beyond what remains is dropped; time bubbles spawn only on
    /// the killing hit and only when both the pack and the harm's destination exist.
    /// </summary>
    private void onHarmed(Harm2D harm, HarmDetector detector)
    {
        health -= harm.Damage;
        health = Mathf.Max(health, 0);

        HitFreeze.Raise(this, EventScope.Object, -1);

        hitVisualFeedback.RunFeedback();

        if (health <= 0)
        {
            Die();

            if (DieTimeBubbles != null && harm.TimeDestination != null)
            {
                DieTimeBubbles.Trigger(harm.TimeDestination, transform, this, Vector3.zero);
            }
        }
    }

    /// <summary>
    /// Disabling the harm detector stops further hits from reaching onHarmed; the sprite fades to
    /// transparent over 0.5 s after a 2.5 s delay.
    /// </summary>
    public void Die()
    {
        currentState = State.Dead;
        timeEnteredState = Time.time;

        OnDead.Invoke();

        if (EnemyDeadEvent != null)
        {
            EnemyDeadEvent.Raise(this, EventScope.Object, gameObject, null);
        }

        animator.SetTrigger(dieParameter);
        harmDetector.active = false;

        sprite.DOFade(0, 0.5f).SetDelay(2.5f);
    }

    private DetectionZone PlayerDetection
    {
        get
        {
            // Only the centre point of one player from the set is tested.
            if (DetectionBox.OverlapPoint(Players.getOne().Center))
            {
                return DetectionZone.Near;
            }

            return DetectionZone.None;
        }
    }

    void Update()
    {
        switch (currentState)
        {
            case State.Idle:
                if (PlayerDetection != DetectionZone.None)
                {
                    currentState = State.Preparing;
                    timeEnteredState = Time.time;

                    animator.SetTrigger(startAttackParameter);
                }

                break;
            case State.Preparing:
                // After 0.67 s of preparation, the first shot comes from shooterPar at once,
                // leaving shootTimes at 1.
                if (Time.time - timeEnteredState > 0.67f)
                {
                    currentState = State.Shooting;
                    shootTimes = 0;
                    timeEnteredState = Time.time;

                    shooterPar.Shoot();
                    shootTimes += 1;
                }

                break;
            case State.Shooting:
                if (PlayerDetection == DetectionZone.None)
                {
                    currentState = State.Returning;
                    timeEnteredState = Time.time;

                    animator.SetTrigger(stopAttackParameter);

                    break;
                }

                // Shot n fires once more than n seconds have passed in this state. At 1 s
                // shootTimes is 1, which is odd, so shooterOdd fires; at 2 s shooterPar fires, and
                // so on.
                if (Time.time - timeEnteredState > shootTimes)
                {
                    if(shootTimes % 2 == 0) shooterPar.Shoot();
                    else shooterOdd.Shoot();

                    shootTimes++;
                }
                break;
            case State.Returning:
                if (Time.time - timeEnteredState > 0.75f)
                {
                    currentState = State.Idle;
                    timeEnteredState = Time.time;
                }

                break;
            case State.Harmed:
            // Dead shares this case but never leaves it; only Harmed returns to Idle after one
            // second and re-enables the detector.
            case State.Dead:
                if (Time.time - timeEnteredState > 1 && currentState == State.Harmed)
                {
                    currentState = State.Idle;
                    harmDetector.active = true;
                }
                break;
        }
    }

    public virtual void UpdateAnimatorParamaters()
    {
    }
}
