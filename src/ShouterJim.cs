/*
 * Controls a shouting character. A shout plays its start animation, then after 0.7 s turns on
 * particles, the sprite, an optional wind component and a fly-away zone; StopShouting turns them
 * off again. StartShoutCycle alternates shouting and pausing without end, holding the shout while
 * infiniteShout is set. GoBack cancels all of this, waits, plays a move-back animation and tweens
 * to a target, then deactivates the object or restarts the cycle.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ShouterJim : MonoBehaviour
{
    /// <summary>
    /// Checked after each timeShouting wait, so clearing it ends the current shout at the next
    /// check, which can be up to timeShouting seconds later.
    /// </summary>
    public bool infiniteShout;
    public ParticleSystem ShoutParticles;
    public ParticleSystem MoveBackParticles;
    public float timeBetweenShouts = 4;
    public float timeShouting = 5;
    public float moveTime = 5;
    public float goBackWait = 1;

    public SpriteRenderer sprite;
    public FlyAwayZone flyAway;
    public bool disableAfterGoingBack = true;
    public Animator anim;
    public Component windControl;

    public void StartShouting() {
        StartCoroutine(StartShoutingCoroutine());
    }

    private IEnumerator StartShoutingCoroutine() {
        //Start Shouting Animation
        anim.SetTrigger(shoutStartParameter);
        yield return new WaitForSeconds(0.7f);

        ShoutParticles.Play();
        if(windControl != null)
            windControl.SetEnableTo(true);
        sprite.enabled = true;
        flyAway.SetActiveTo(true);
    }

    public void SetInfinite(bool infinite)
    {
        infiniteShout = infinite;
    }

    public void StopShouting() 
    {
        ShoutParticles.Stop();
        sprite.enabled = false;
        if(windControl != null)
            windControl.SetEnableTo(false);
        anim.SetTrigger(shoutStopParameter);
        
        flyAway.SetActiveTo(false);
    }

    public void StartShoutCycle()
    {
        StartCoroutine(ShoutCycleCoroutine());
    }

    public IEnumerator ShoutCycleCoroutine()
    {
        while(true)
        { 
            // StartShouting runs in its own coroutine, so the visible shout starts 0.7 s into the
            // timeShouting wait. With timeShouting 5, that gives about 4.3 s of active shout per
            // cycle.
            StartShouting();
            do 
            {
                yield return new WaitForSeconds(timeShouting);
            } while(infiniteShout);

            StopShouting();

            yield return new WaitForSeconds(timeBetweenShouts);
        }
    }

    public void GoBack(Transform position) 
    {
        // StopAllCoroutines also cancels a pending delayed start, so it cannot turn the shout back
        // on after GoBackCoroutine's StopShouting.
        StopAllCoroutines();

        StartCoroutine(GoBackCoroutine(position));
    }

    public IEnumerator GoBackCoroutine(Transform position) 
    {
        StopShouting();
        
        yield return new WaitForSeconds(goBackWait);
        
        anim.SetTrigger(goBackStartParameter);

        MoveBackParticles.Play();
        yield return new WaitForSeconds(0.45f);

        // The linear tween is not awaited; the wait of moveTime that follows matches its duration.
        // With goBackWait 1 and moveTime 5, BackStop fires 1 + 0.45 + 5 = 6.45 s after GoBack.
        transform.DOMove(position.position, moveTime).SetEase(Ease.Linear);

        yield return new WaitForSeconds(moveTime);
        
        anim.SetTrigger(goBackStopParameter);

        if(disableAfterGoingBack)
            gameObject.SetActive(false);
        else
            yield return ShoutCycleCoroutine();
    }
    
    
    
    /// <summary>
    /// Trigger names are hashed once per instance so that SetTrigger calls pass integer IDs instead
    /// of strings.
    /// </summary>
    int shootChestParameter = Animator.StringToHash("ShootChest");
    int shootFloorParameter = Animator.StringToHash("ShootFloor");
    int harmedParameter = Animator.StringToHash("Harmed");
    int dashEndParameter = Animator.StringToHash("DashEnd");
    int dashStartParameter = Animator.StringToHash("DashStart");
    int jumpUpParameter = Animator.StringToHash("JumpUp");
    int jumpDownParameter = Animator.StringToHash("JumpDown");
    int auraInvokeParameter = Animator.StringToHash("AuraInvoke");
    int weakParameter = Animator.StringToHash("Weak");
    int shoutStartParameter = Animator.StringToHash("ShoutStart");
    int shoutStopParameter = Animator.StringToHash("ShoutStop");
    int goBackStartParameter = Animator.StringToHash("BackStart");
    int goBackStopParameter = Animator.StringToHash("BackStop");
    int prayParameter = Animator.StringToHash("Pray");
}
