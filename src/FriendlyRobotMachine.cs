/*
 * Drives a robot arm that moves between preset positions and charges and releases a punch from a
 * connected character brain's input. Update reads the brain each frame: the action button starts
 * attackCoroutine, and the two direction inputs call MoveRobot, which tweens RobotBody with
 * DOTween. The coroutine is the only place that moves currentAttackState away from Done, and
 * Update only starts a new attack while it is Done. Hold time is mapped to punch reach, and Start
 * resets the visuals, hit box and arm rest position that the coroutine later restores.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV.SpriteToolkit;
using FMODUnity;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

public class FriendlyRobotMachine : MonoBehaviour, ICharacterBrainControlled
{
    public string actionButton = "attack";

    [Header("Movement")]
    public List<Transform> Positions;

    public float Speed = 3f;

    [Header("Sounds")]
    public EventReference moving;
    public EventReference charging;
    public EventReference attack;


    [Header("References")]
    public Transform RobotBody;
    public GameObject Arm;
    public ShakeTransform ArmShake;
    public Harm2D HardHit;
    public Collider2D HardHitCollider;
    public List<SpriteToolkitReference> toolkitReferences;
    public SpriteToolkitProfile HarmingProfile;
    public ParticleSystem particles;

    [Header("Hit")]
    public float attackSpeed = 0.1f;

    public float returnSpeed = 0.5f;

    [MinMaxSlider(0, 10, 3)]
    public MinMax HoldingTimeReach = new MinMax(1f, 3f);

    [MinMaxSlider(0, 10, 3)]
    public MinMax HoldingTimeRange = new MinMax(0f, 3f);

    public enum AttackState
    {
        Anticipating,
        Attacking,
        Returning,
        Done
    }

    /// <summary>
    /// Update starts an attack only while this is Done.
    /// </summary>
    private AttackState currentAttackState = AttackState.Done;

    /// <summary>
    /// Rest position the arm is reset to when an attack begins; it is re-read from the arm when
    /// each attack ends.
    /// </summary>
    private Vector3 ArmStartPos;
    private int currentPositionIndex;
    /// <summary>
    /// Added in Awake and used for the looping moving and charging sounds.
    /// </summary>
    protected FMODEventPlayer soundPlayer;

    protected void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }


    /// <summary>
    /// Puts every piece in its idle state: no harming profile, no particles, arm still at rest, hit
    /// box off.
    /// </summary>
    private void Start()
    {
        foreach (var t in toolkitReferences)
        {
            t.ToolkitProfile = null;
        }

        particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        currentAttackState = AttackState.Done;
        ArmShake.enabled = false;
        ArmStartPos = Arm.transform.localPosition;
        HardHit.Harming = false;
        HardHitCollider.enabled = false;
    }

    /// <summary>
    /// Reads the profile's colorReplacement, changes Contribution and assigns it back to the
    /// profile.
    /// </summary>
    private void setContributionTo(float amount)
    {
        var m_Contribution = HarmingProfile.colorReplacement;
        m_Contribution.Contribution = amount;
        HarmingProfile.colorReplacement = m_Contribution;
    }

    /// <summary>
    /// StartCoroutine runs this up to its first yield, so the state is Anticipating before Update
    /// can check it again. The charge lasts while the button is held, then the punch and the return
    /// are timed tweens.
    /// </summary>
    IEnumerator attackCoroutine()
    {
        currentAttackState = AttackState.Anticipating;
        Arm.transform.localPosition = ArmStartPos;
        Arm.transform.DOKill();
        // Draws the arm back 0.5 units over HoldingTimeRange.Max as a wind-up.
        Arm.transform.DOLocalMoveX(0.5f, HoldingTimeRange.Max)
            .SetEase(Ease.OutQuad).SetRelative();


        float timeHolded = 0f;

        foreach (var t in toolkitReferences)
        {
            t.ToolkitProfile = HarmingProfile;
        }

        particles.Play();
        soundPlayer.Play(charging, RobotBody.transform, true);


        // Also ends if the brain disconnects during the charge.
        while (_brain != null && _brain.CharacterActions.GetBoolAction(actionButton).value)
        {
            timeHolded += Time.deltaTime;
            var curve = timeHolded / HoldingTimeRange.Max;
            // The tint eases from 0 to 1 over HoldingTimeRange.Max seconds, and the arm shakes
            // once the hold passes that time.
            setContributionTo(EasingFunction.EaseOutQuad(0, 1f, Mathf.Clamp01(curve)));
            ArmShake.enabled = timeHolded > HoldingTimeRange.Max;
            yield return null;
        }

        soundPlayer.Stop(charging);

        ArmShake.enabled = false;

        // Hold time maps to reach: with range 0..3 and reach 1..3, a 1.5 s hold gives t2 = 0.5 and
        // movement = 2.
        timeHolded = Mathf.Clamp(timeHolded, HoldingTimeRange.Min, HoldingTimeRange.Max);
        float t2 = Mathf.InverseLerp(HoldingTimeRange.Min, HoldingTimeRange.Max, timeHolded);
        float movement = Mathf.Lerp(HoldingTimeReach.Min, HoldingTimeReach.Max, t2);

        currentAttackState = AttackState.Attacking;

        Arm.transform.DOKill();
        // Punch duration is reach over attackSpeed: 2 / 0.1 = 20 s.
        var totalTime = movement / attackSpeed;
        Arm.transform.DOLocalMoveX(-movement, totalTime)
            .SetEase(Ease.Linear).SetRelative();

        HardHit.transform.DOKill();
        HardHit.transform.localScale = Vector3.one;
        // Widens the hit box along with the arm: for movement 2, scale X = 3.5 / 1.5 ≈ 2.33.
        HardHit.transform.DOScaleX((movement + 1.5f) / 1.5f, totalTime).SetEase(Ease.Linear);

        HardHit.Harming = true;
        HardHitCollider.enabled = true;
        attack.PlayOneShot(RobotBody.transform);

        yield return new WaitForSeconds(totalTime);

        particles.Stop();

        setContributionTo(0);
        foreach (var t in toolkitReferences)
        {
            t.ToolkitProfile = null;
        }

        Arm.transform.DOKill();
        // The return takes distance over returnSpeed.
        float timeToGo = Mathf.Abs(Arm.transform.localPosition.x - ArmStartPos.x) / returnSpeed;
        Arm.transform.DOLocalMoveX(ArmStartPos.x, timeToGo).SetEase(Ease.OutQuad);

        HardHit.transform.DOKill();
        HardHit.transform.DOScaleX(1f, timeToGo).SetEase(Ease.OutQuad);


        // The hit box stays harmful for the first 0.2 s of the return.
        yield return new WaitForSeconds(0.2f);

        HardHit.Harming = false;
        HardHitCollider.enabled = false;


        currentAttackState = AttackState.Returning;
        yield return new WaitForSeconds(timeToGo - 0.2f);

        currentAttackState = AttackState.Done;
        ArmShake.enabled = false;
        ArmStartPos = Arm.transform.localPosition;
        HardHit.Harming = false;
        HardHitCollider.enabled = false;
    }

    /// <summary>
    /// The index is clamped to the ends of Positions, so repeated presses at an end keep the robot
    /// at the first or last position.
    /// </summary>
    public void MoveRobot(bool left)
    {
        if (left)
        {
            currentPositionIndex--;
        }
        else
        {
            currentPositionIndex++;
        }

        if (currentPositionIndex >= Positions.Count)
        {
            currentPositionIndex = Positions.Count - 1;
        }

        if (currentPositionIndex < 0)
        {
            currentPositionIndex = 0;
        }

        MoveTo(Positions[currentPositionIndex].position);
    }

    private void Update()
    {
        if (_brain != null)
        {
            if (currentAttackState == AttackState.Done && _brain.CharacterActions.GetBoolAction(actionButton).Started)
            {
                StartCoroutine(attackCoroutine());
            }

            if (_brain.CharacterActions.right.Started)
            {
                MoveRobot(true);
            }
            else if (_brain.CharacterActions.left.Started)
            {
                MoveRobot(false);
            }
        }
    }

    private void MoveTo(Vector3 position)
    {
        // Targets closer than 0.5 units are ignored, so no sound or tween starts.
        if (Vector3.Distance(RobotBody.position, position) < 0.5f)
        {
            return;
        }

        soundPlayer.Play(moving, Arm.transform, true);
        // Cancels any running move so a new target takes over.
        RobotBody.DOKill();
        // Duration gives a constant speed: 6 units at Speed 3 take 2 s.
        float time = Vector3.Distance(RobotBody.position, position) / Speed;
        RobotBody.DOMove(position, time).SetEase(Ease.Linear).OnComplete(() => { soundPlayer.Stop(moving); });
        nextChange = Time.time + time;
    }


    private float nextChange;

    private CharacterBrain _brain;

    public bool UseCamera()
    {
        return true;
    }

    /// <summary>
    /// Update and the charge loop only act while a brain is connected.
    /// </summary>
    public void Connect(CharacterBrain brain)
    {
        _brain = brain;
    }

    public void Disconnect()
    {
        _brain = null;
    }
}
