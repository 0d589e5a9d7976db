/*
 * A faster, fixed chase. StartChase drops the enemy 8.6 units onto the floor, then makes JumpCount
 * jumps of JumpLength to the right. Each jump is requested with the JumpUp trigger and carried out
 * when the JumpMoment animation event runs JumpToDestination, which returns the state to Idle.
 * After the last jump, the idle sound plays through an FMODEventPlayer added in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using DV.Events;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Demo;
using Cinemachine;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;

public class TwoFaceJumperPasillo : MonoBehaviour
{
    [Header("Sounds")]
    public EventReference landSound;
    public EventReference jumpSound;
    public EventReference idleSound;

    [Header("References")]
    public Rigidbody2D body;
    public Animator animator;
    public AnimationGameEvent JumpMoment;
    public ParticleSystem FloorParticles;
    public ParticleSystem FloorFallDust;
    public Cinemachine.CinemachineImpulseSource ShakeFloor;

    /// <summary>
    /// Added at runtime in Awake and used only for the idle sound at the end of the chase.
    /// </summary>
    private FMODEventPlayer eventPlayer;

    public int JumpCount = 12;
    public float JumpLength = 7.5f;

    public enum State { Idle, Jumping, Dead };

    private static int jumpUpParameter = Animator.StringToHash("JumpUp");
    private static int jumpDownParameter = Animator.StringToHash("JumpDown");
    private static int fallingParameter = Animator.StringToHash("Falling");

    public State currentState;
    private Vector3 jumpDestination;

    
    private void FloorSlam()
    {
        FloorParticles?.Play();
        ShakeFloor?.GenerateImpulse();
        FloorFallDust?.Play();
        landSound.PlayOneShot(transform);
    }


    protected void Awake()
    {
        currentState = State.Idle;
        eventPlayer = gameObject.AddComponent<FMODEventPlayer>();
        JumpMoment.AddListener(this.gameObject, onJumpMoment);
    }

    

    private bool onJumpMoment(Context ctx, AnimationEvent e)
    {
        if (currentState == State.Jumping)
        {
            StartCoroutine(JumpToDestination());
        }
        return true;
    }

    private IEnumerator JumpToDestination()
    {
        float Jump_Duration = 0.3f;
        // Each jump takes at least 0.45 seconds: a 0.3-second arc to 4 units above the target,
        // then a 0.15-second straight drop.
        transform.DOJump(jumpDestination + Vector3.up * 4f, 1f, 1, Jump_Duration);
        jumpSound.PlayOneShot(transform);
        yield return new WaitForSeconds(Jump_Duration);
        animator.SetTrigger(jumpDownParameter);
        transform.DOMove(jumpDestination, 0.15f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.15f);
        FloorSlam();
        // The state returns to Idle right after landing, with no recovery pause, so Chase requests
        // the next jump as soon as its WaitUntil next polls.
        currentState = State.Idle;
    }

    private bool JumpFinished()
    {
        return currentState != State.Jumping;
    }

    public void StartChase()
    {
        StartCoroutine(Chase());
    }

    private IEnumerator Chase()
    {

        WaitUntil jumpFinish = new WaitUntil(JumpFinished);

        int Jump_Count = JumpCount;
        float jumpDistance = JumpLength;

        currentState = State.Idle;

        animator.SetTrigger(jumpDownParameter);
        transform.DOMove(transform.position + Vector3.down * 8.6f, 0.15f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.15f);
        FloorSlam();

        // With the defaults, 12 jumps of 7.5 units leave the enemy 90 units right of where it
        // first landed.
        while (Jump_Count > 0)
        {
            int t = Jump_Count--;
            Vector2 direction = Vector2.right * jumpDistance;

            jumpDestination = transform.position + (Vector3)direction;

            currentState = State.Jumping;
            animator.SetTrigger(jumpUpParameter);

            yield return jumpFinish;
        }
        eventPlayer.Play(idleSound);
        currentState = State.Idle;
    }

    private void FixedUpdate()
    {
    }

    public virtual void UpdateAnimatorParamaters()
    {

    }
}
