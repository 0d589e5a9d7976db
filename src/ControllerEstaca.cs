/*
 * A stake that pops out along its local up axis with a random tilt and then returns to its rest
 * position. It can start retracted, stick out automatically when enabled, or be triggered after a
 * random delay. Disabling it mid-animation snaps it back to rest.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ControllerEstaca : MonoBehaviour
{
    public float up = 1f;
    public float initialRotation = -15;
    public float rotationVariation = 10;

    public float timeOut = 0.3f;
    public float timeUp = 0.15f;
    public float timeDown = 0.3f;

    public bool StickOutOnEnable = true;
    public bool RetractOnAwake = false;

    public ParticleSystem particles;

    private Vector3 restPosition;

    protected void Awake() 
    {
        if (RetractOnAwake) 
        {
            transform.localPosition -= transform.up * up;
        }    
    }

    protected void OnEnable()
    {
        if (StickOutOnEnable) 
        {
            // StickOut is scheduled through Invoke rather than called directly.
            Invoke("StickOut", 0);
        }
    }

    protected void OnDisable()
    {
        // DOKill returns how many tweens it stopped. If any were running, the stake is snapped
        // back to the position stored by StickOut.
        if (transform.DOKill() > 0)
        {
            transform.localPosition = restPosition;
        }
    }

    public void StickOutDelayed(float delay)
    {
        StartCoroutine(StickOutCoroutine(delay));
    }

    IEnumerator StickOutCoroutine(float delay)
    {
        // The wait is a random time between zero and delay.
        yield return new WaitForSeconds(Random.value * delay);
        StickOut();
    }

    public void StickOut() 
    {
        Vector3 initialPos = transform.localPosition;
        restPosition = initialPos;
        // The tilt adds initialRotation plus a random amount within ±rotationVariation to the
        // current angle. For example, z 0 with -15 and 10 gives between -25 and -5, and repeated
        // calls keep adding to the angle.
        float rot = transform.localRotation.eulerAngles.z + initialRotation + (-rotationVariation + Random.value * rotationVariation * 2);
        transform.localRotation = Quaternion.Euler(0, 0, rot);
        transform.DOLocalMove(initialPos + transform.up * up, timeUp).SetEase(Ease.Linear);

        if (particles != null)
        { 
            var cMain = particles.main;
            // The particles start when the rise ends.
            cMain.startDelay = timeUp;
            particles.Play();
        }
        
        // The return starts after timeUp + timeOut, for example 0.15 + 0.3 = 0.45 s.
        transform.DOLocalMove(initialPos, timeDown).SetEase(Ease.Linear).SetDelay(timeUp + timeOut);
    }
    

}
