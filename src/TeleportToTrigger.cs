using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


/// <summary>
/// When a character whose brain has AIFearPlayer enters this trigger, the character is teleported
/// to destination and OnTrigger is raised, optionally once only.
/// </summary>
public class TeleportToTrigger : MonoBehaviour
{

    public Transform destination;

    public bool disableOnTrigger = true;

    public UnityEvent OnTrigger;

    private void OnTriggerEnter2D(Collider2D other)
    {
        CharacterActor actor;
        if (CharacterActor.ActorColliderCache.TryGetValue(other, out actor))
        {
            // Other characters entering the trigger are ignored.
            var fearAI = actor.CharacterBrain.GetComponent<AIFearPlayer>();
            if(fearAI != null)
            {
                fearAI.TeleportTo(destination);
                OnTrigger.Invoke();

                // Deactivating the object and its collider keeps the trigger from firing again.
                if(disableOnTrigger)
                {
                    gameObject.SetActive(false);
                    gameObject.GetComponent<Collider2D>().enabled = false;
                }
            }
        }
    }
}
