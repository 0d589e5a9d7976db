/*
 * Trigger zone for actors whose brain carries AIFearPlayer. Entering sends the actor running
 * toward destination, and leaving makes it jump forward and then switches the zone off. OnTrigger
 * fires on both.
 */
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Events;

public class JumpControllerSignal : MonoBehaviour
{
    public Transform destination;
    public UnityEvent OnTrigger;
    void OnTriggerEnter2D(Collider2D other)
    {
        // Colliders missing from ActorColliderCache, and actors without AIFearPlayer, are ignored.
        if (CharacterActor.ActorColliderCache.TryGetValue(other, out CharacterActor actor))
        {
            AIFearPlayer brain = actor.CharacterBrain.GetComponent<AIFearPlayer>();
            if (brain != null)
            {
                brain.StartRun(destination);
                OnTrigger.Invoke();
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (CharacterActor.ActorColliderCache.TryGetValue(other, out CharacterActor actor))
        {
            AIFearPlayer brain = actor.CharacterBrain.GetComponent<AIFearPlayer>();
            if (brain != null)
            {
                brain.JumpForward();
                OnTrigger.Invoke();
                // Deactivating the object and disabling its collider stops any later enter or exit
                // from firing.
                gameObject.SetActive(false);
                gameObject.GetComponent<Collider2D>().enabled = false;
            }
        }
    }
}
