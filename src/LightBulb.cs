/*
 * Switches a bulb between on and off by recoloring its back sprite and, when they are assigned, by
 * toggling a 2D light and setting the overlay's SecondAlpha to 0.5 or 0, with an optional FMOD
 * one-shot. Every entry point funnels into the private goToStatus. Start applies startStatus
 * silently; the other paths play sound unless Turn is called with playSound false.
 */
using System.Collections;
using FMODUnity;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.Utilities;
using NaughtyAttributes;
using UnityEngine;

public class LightBulb : MonoBehaviour
{
    public enum Status
    {
        On,
        Off
    }

    /// <summary>
    /// startStatus is read once in Start, so changing it afterwards has no effect on the bulb.
    /// </summary>
    [Button(typeof(LightBulb), "TurnOn")]
    [Button(typeof(LightBulb), "TurnOff")]
    public Status startStatus;
    public SpriteRenderer backSprite;
    public VolumetricOverlay spriteOverlay;
    public UnityEngine.Rendering.Universal.Light2D light;
    public Color offColor;
    public Color onColor;
    public EventReference turnOn;
    public EventReference turnOff;

    public void TurnOn()
    {
        goToStatus(Status.On);
    }

    public void TurnOff()
    {
        goToStatus(Status.Off);
    }

    private void Start()
    {
        goToStatus(startStatus, false);
    }


    /// <summary>
    /// Overlapping calls each run their own timer, so the first to expire switches the bulb off
    /// even if a later call asked for longer.
    /// </summary>
    public void TurnOnFor(float time)
    {
        StartCoroutine(TurnOnForCoroutine(time));
    }

    public void Turn(bool On)
    {
        Turn(On, true);
    }

    public void Turn(bool On, bool playSound)
    {
        if (On)
        {
            goToStatus(Status.On, playSound);
            return;
        }
        goToStatus(Status.Off, playSound);
    }

    IEnumerator TurnOnForCoroutine(float time)
    {
        Turn(true);
        // WaitForSeconds uses scaled game time, so a lower timeScale also delays the switch-off.
        yield return new WaitForSeconds(time);
        Turn(false);
    }

    private void goToStatus(Status status, bool playSound)
    {
        switch (status)
        {
            case Status.On:
                backSprite.color = onColor;
                // light and spriteOverlay are optional and null-checked; backSprite is not checked
                // and must be assigned.
                if (light != null)
                {
                    light.enabled = true;
                }
                if (spriteOverlay != null)
                {
                    spriteOverlay.SecondAlpha = 0.5f;
                    spriteOverlay.OnValidate();
                }
                if (playSound)
                {
                    turnOn.PlayOneShot(transform);
                }
                break;
            case Status.Off:
                backSprite.color = offColor;
                if (light != null)
                {
                    light.enabled = false;
                }
                if (spriteOverlay != null)
                {
                    spriteOverlay.SecondAlpha = 0;
                    spriteOverlay.OnValidate();
                }
                if (playSound)
                {
                    turnOff.PlayOneShot(transform);
                }
                break;
            default:
                break;
        }
    }

    public void goToStatus(Status status)
    {
        goToStatus(status, true);
    }
}
