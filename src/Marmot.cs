/*
 * Drives a patrolling enemy with one endless coroutine, StateCycle, which picks rolling, flipping
 * or moving from waitingForAction each frame and goes back to waiting after each action. Animation
 * events set one-shot flags that the coroutine waits on, and a roll requested through AttackRoll
 * comes before any other choice. Movement is done with DOTween on the transform along Forward and
 * is measured against the first player in Players. Revive starts the cycle on the first Start and
 * on each later enable.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using UnityEngine;

public class Marmot : MonoBehaviour {
    public Animator animator;
    public AnimationGameEvent StartRollAttack;
    public AnimationGameEvent FlipDone;
    public Harm2D harm;
    public CharacterActorRuntimeSet Players;
    public Sprite2DFlipper spriteFlipper;
    public Transform LeftLimit, RightLimit;
    public ParticleSystem RightParticles, LeftParticles;
    public float rollAttackDistance = 30f, rollAttackTime = 2f, maxDistanceFromPlayer = 30f, timeToChaseToPlayer = 2f;
    /// <summary>
    /// Always plus or minus Vector2.right; it flips on each FlipDone and sets the direction of
    /// moves, rolls and particles.
    /// </summary>
    private Vector2 Forward = Vector2.right;
    private int movingParameter = Animator.StringToHash("isMoving");
    private int attackRollParameter = Animator.StringToHash("Roll");
    private int flipTrigger = Animator.StringToHash("Flip");
    private int attackRollDoneParameter = Animator.StringToHash("RollDone");
    public bool canChasePlayer = false;
    private Vector2 PlayerDirection {
        get {
            Vector2 enemyPosition = this.transform.position;
            Vector2 playerDirection = (Vector2)Players.getOne().Position - enemyPosition;
            return playerDirection.normalized;
        }
    }

    public void setChasingPlayer(bool chase) {
        canChasePlayer = chase;
    }

    public void playAnimation(string animation) {
        animator.Play(animation);
    }

    public enum State { idle, waitingForAction, moving, flipping, rolling }
    /// <summary>
    /// Public and set by Revive; StateCycle is the only other writer.
    /// </summary>
    public State currentState;

    protected void Awake() {
        StartRollAttack.AddListener(gameObject, onStartRollAttack);
        FlipDone.AddListener(gameObject, onFlipDone);
    }

    private bool started;

    protected void Start() {
        Revive();

        started = true;
    }

    /// <summary>
    /// On first activation OnEnable runs before Start, so the started flag keeps that enable from
    /// starting a second StateCycle; later enables call Revive, which starts a new one.
    /// </summary>
    private void OnEnable() {
        if (started) {
            Revive();
        }
    }

    void Revive() {
        currentState = State.waitingForAction;
        StartCoroutine(StateCycle());
    }

    private bool onFlipDoneTriggered;
    /// <summary>
    /// Runs on the flip animation's event: it flips the sprite and reverses Forward at that moment,
    /// then raises the flag that FlipTrigerred consumes.
    /// </summary>
    private bool onFlipDone(Context ctx, AnimationEvent e) {
        spriteFlipper.ForceFlip();
        Forward = -Forward;
        onFlipDoneTriggered = true;
        return false;
    }
    /// <summary>
    /// The flag is cleared when read, so the WaitUntil releases once and a stale flag cannot end
    /// the next flip early.
    /// </summary>
    private bool FlipTrigerred() {
        var res = onFlipDoneTriggered;
        if(res)
            onFlipDoneTriggered = false;
        return res;
    }

    private bool startRollTriggered;
    private bool onStartRollAttack(Context ctx, AnimationEvent e) {
        startRollTriggered = true;
        return false;
    }
    /// <summary>
    /// Same clear-on-read pattern for the roll's start event.
    /// </summary>
    private bool RollTrigerred() {
        var res = startRollTriggered;
        if(res)
            startRollTriggered = false;
        return res;
    }

    /// <summary>
    /// Set by AttackRoll after its delay and cleared when a roll begins, so several calls before
    /// then lead to a single roll.
    /// </summary>
    bool rollTriggered;
    public void AttackRoll(float delay = 0f) {
       StartCoroutine(StartRollAttackCoroutine(delay));
    }

    IEnumerator StartRollAttackCoroutine(float delay) {
        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }
        
        rollTriggered = true;
    }
    /// <summary>
    /// Example: facing right with the player at x=10 and the marmot at x=20, the gap of 10 is over
    /// 5 and the player is behind, so it flips. Within 5 units it never flips.
    /// </summary>
    bool needFlip() {
        var playerPos = Players.getOne().Position;
        var needToChasePlayer = Mathf.Abs(playerPos.x - transform.position.x) > 5f;
        var haveToFlip= Forward.x > 0f? playerPos.x < transform.position.x : playerPos.x > transform.position.x;
        return canChasePlayer && needToChasePlayer && haveToFlip;
    }

    bool needToAdvance() {
        // A negative value means the player is to the left.
        float distanceToPlayer = Players.getOne().Position.x - transform.position.x;

        bool needAdvance = false;
        // Blocks advancing when the marmot is already past the limit on the player's side, for
        // example LeftLimit at 0, marmot at -3 and player at -50.
        if(this.LeftLimit != null) {
            needAdvance = needAdvance ||
                          distanceToPlayer < 0 && this.transform.position.x < LeftLimit.position.x;
        }

        if (this.RightLimit != null) {
            needAdvance = needAdvance ||
                          distanceToPlayer > 0 && this.transform.position.x > RightLimit.position.x;
        }
        
        // Advances only when the player is more than maxDistanceFromPlayer away and the
        // enemy is not past the limit on that side. With defaults of 30 and 2 s, a move covers 29
        // units in 2 seconds.
        return !needAdvance && canChasePlayer && (Mathf.Abs(distanceToPlayer) > maxDistanceFromPlayer);
    }

    /// <summary>
    /// Priority in waitingForAction is roll, then flip, then advance. With none of these it stays
    /// waiting and checks again after the frame yield at the end.
    /// </summary>
    public IEnumerator StateCycle() {
        while (true) {
            switch (currentState) {
                case State.waitingForAction: {
                    if (rollTriggered) {
                        currentState = State.rolling;
                    } else if (needFlip()) {
                        currentState = State.flipping;
                    } else if (needToAdvance()) {
                        currentState = State.moving;
                    }
                    break;
                }
                case State.moving: {
                    // The tween and the wait both last timeToChaseToPlayer, so isMoving clears as
                    // the move ends.
                    animator.SetBool(movingParameter, true);
                    this.transform.DOMove(this.transform.position +
                                          (Vector3)Forward * (this.maxDistanceFromPlayer - 1f), (this.timeToChaseToPlayer))
                        .SetEase(Ease.InOutQuad);
                    yield return new WaitForSeconds(timeToChaseToPlayer);
                    animator.SetBool(movingParameter, false);
                    currentState = State.waitingForAction;
                    break;
                }
                case State.flipping: {
                    animator.SetTrigger(flipTrigger);
                    // Waits for the FlipDone animation event, which reverses Forward.
                    yield return new WaitUntil(FlipTrigerred);
                    currentState = State.waitingForAction;
                    break;
                }
                case State.rolling: {
                    // Cleared before the roll, so an AttackRoll during this roll queues another
                    // one.
                    rollTriggered = false;
                    animator.Play(attackRollParameter);
                    // The slide begins only once the roll animation fires StartRollAttack.
                    yield return new WaitUntil(RollTrigerred);

                    (Forward.x > 0f ? RightParticles : LeftParticles)?.Play();

                    // Moves rollAttackDistance in total along the facing direction: 28 units
                    // linearly, then 2 units easing out. With default values that is 28 units over
                    // 2 s, then 2 units over 1 s.
                    this.transform.DOMoveX((rollAttackDistance - 2f) * Forward.x, rollAttackTime).SetRelative().SetEase(Ease.Linear);
                    yield return new WaitForSeconds(rollAttackTime);
                    // RollDone is set between the linear slide and the short ease-out.
                    animator.SetTrigger(attackRollDoneParameter);
                    this.transform.DOMoveX(2f * Forward.x, 1f).SetRelative().SetEase(Ease.OutQuad);
                    yield return new WaitForSeconds(1);
                    currentState = State.waitingForAction;
                    break;
                }
            }

            yield return null;
        }
    }
}
