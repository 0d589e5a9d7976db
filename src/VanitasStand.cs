/*
 * Shows a collected vanitas item on a stand and, when asked, flies it to a destination. Start
 * shows the sprite only if the save already holds the item, and MoveToDestination and ChainEvent
 * also act only for a collected item. The move tweens colour, scale and position together over
 * movementTime while a sound plays with vanitaIndex as a parameter. When the position tween
 * completes, it stops the sound, starts the shake, detaches the stand from its parent and dims the
 * destination light.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine.Rendering.Universal;
using DV.Utils;
using UnityEngine.Events;
using Task = System.Threading.Tasks.Task;
using System;
using DV.Events;

public class VanitasStand : MonoBehaviour
{
    public VanitasItem item;

    public SpriteRenderer VanitasRenderer;
    public Transform destination;

    public ShakeTransform shake;

    public Ease movementEase = Ease.InOutQuad;
    public float movementTime = 2;

    public float vanitaIndex;

    public UnityEvent DestinationReached;
    public UnityEvent MovementStarted;

    FMODEventPlayer soundPlayer;
    public FMODUnity.EventReference movingsound;

    protected void Awake()
    {
        // The sound player is added at runtime, so Awake has to run before any move starts.
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    private void Start()
    {
        if (item == null)
            return;

        bool has = SaveGameManager.Instance.HasVanitas(item);

        VanitasRenderer.sprite = item.worldSprite;
        VanitasRenderer.gameObject.SetActive(has);
    }

    public SimpleEvent chainEvent;

    public void ChainEvent()
    {
        if (SaveGameManager.Instance.HasVanitas(item))
        {
            chainEvent.TriggerEvent();
        }
    }

    public void MoveToDestination()
    {
        if (item == null)
            return;

        if (SaveGameManager.Instance.HasVanitas(item))
        {
            VanitasRenderer.DOColor(Color.white, movementTime);
            VanitasRenderer.transform.DOScale(new Vector3(1.4f, 1.4f, 1.4f), movementTime);
            MovementStarted.Invoke();
            soundPlayer.Play(movingsound, transform, true, new FMODEvent.ParamReferece { Name = "Index", ValueFloat = vanitaIndex });

            transform.DOMove(destination.position, movementTime)
                .SetEase(movementEase)
                .OnComplete(() =>
                {
                    DestinationReached.Invoke();
                    soundPlayer.Stop(movingsound);
                    shake.enabled = true;
                    // Passing true keeps the world position, so the stand stays where the tween
                    // left it after it leaves its parent.
                    transform.SetParent(null, true);

                    var light = destination.GetComponentInChildren<Light2D>();
                    // Tweens the first Light2D under the destination from its current intensity to
                    // 0.7 over 0.3 seconds.
                    DOTween.To(() => light.intensity, (intensity) => light.intensity = intensity, 0.7f, 0.3f).SetEase(Ease.InOutQuad);
                    
                }
            );
        }
    }
}
