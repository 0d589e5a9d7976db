/*
 * Plays a one-second drop when the object starts and reacts to harms reported by its HarmDetector.
 * A harm tagged Braker kills it; any other harm that carries a SimpleEvent plays the hit animation
 * and triggers that event. The harm subscription is added in OnEnable and removed in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DV;
using UnityEngine;
using UnityEngine.Events;

public class TwoFaceJumperTrain : MonoBehaviour
{
    public HarmDetector HarmDetector;
    public Animator anim;
    public UnityEvent OnHitRecieved;
    public UnityEvent OnHitWagon;
    
    private void OnEnable()
    {
        HarmDetector.onHarmed += OnHarmed;
    }

    public IEnumerator Start()
    {
        float Jump_Duration = 1f;
        anim.Play("JumpCycle");
        // Moves local Y to 0, so the landing height is relative to the parent. JumpDown fires 0.3
        // seconds before the move ends, and OnHitWagon fires at the end.
        transform.DOLocalMoveY(0, Jump_Duration).SetEase(Ease.InQuad);
        yield return new WaitForSeconds(Jump_Duration - 0.3f);
        anim.SetTrigger("JumpDown");
        yield return new WaitForSeconds(0.3f);
        OnHitWagon.Invoke();

    }



    private void OnDisable()
    {
        HarmDetector.onHarmed -= OnHarmed;
    }

    public void OnKilled()
    {
        anim.SetTrigger("Die");
        // Detaches from the parent while keeping its world position, so it no longer moves with
        // the parent.
        transform.SetParent(null, true);
    }

    private void OnHarmed(Harm2D harm, HarmDetector detector)
    {
        SimpleEvent simpleEvent = harm.gameObject.GetComponent<SimpleEvent>();

        // Harms without a SimpleEvent are ignored entirely, and OnHitRecieved is not raised for
        // them.
        if (simpleEvent == null)
        {
            return;
        }
        if (TagManager.isTaggedWith(harm.gameObject, CustomTags.Braker))
        {
            OnKilled();

        }
        else
        {
            anim.SetTrigger("Hit");
            simpleEvent.TriggerEvent();
        }


        OnHitRecieved.Invoke();
    }
}
