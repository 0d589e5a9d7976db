/*
 * On contact with a character actor, triggers the time bubble pack from this object toward the
 * actor, disables this object's collider so it fires once, plays a sound and invokes onTaken.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using FMODUnity;
using UnityEngine.Events;

public class CollectableTime : MonoBehaviour
{
    public TimeBubblePack timeBubbles;

    public EventReference takeSound;
    public UnityEvent onTaken;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (CharacterActor.ActorColliderCache.TryGetValue(other, out CharacterActor actor))
        {
            // The offset points along the actor's up axis to just under its body height.
            timeBubbles.Trigger(actor.transform, transform, this, actor.Up * (actor.BodySize.y - 0.1f));
            gameObject.GetComponent<Collider2D>().enabled = false;

            FMODExtensions.PlayOneShot(takeSound, transform);
            onTaken.Invoke();
        }
    }
}
