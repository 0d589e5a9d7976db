/*
 * Scene component that hands its AnimationRequest to a character's PlayAnimation2D state and can
 * disable itself afterwards. The character is either the default one, on TriggerAnimation, or any
 * actor entering its 2D trigger.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine.Events;

public class PlayAnimationStateTrigger : MonoBehaviour
{
    public PlayAnimation2D.AnimationRequest animationRequest;
    
    public CharacterActor defaultCharacter;

    public bool disableOnTrigger = true;

    public UnityEvent OnTrigger;

    void playAnimation(CharacterActor actor) {
        // If the controller's GameObject has no PlayAnimation2D, nothing happens, and OnTrigger
        // does not fire.
        var state = actor.CharacterStateController.GetComponent<PlayAnimation2D>();
        if(state != null) {
            state.PlayAnimation(animationRequest);
            OnTrigger.Invoke();
            if(disableOnTrigger) {
                gameObject.SetActive(false);
                var collider = gameObject.GetComponent<Collider2D>();
                if(collider != null)
                    collider.enabled = false;
            }
        }
    }

    public void TriggerAnimation() {
        playAnimation(defaultCharacter);
    }

    void OnTriggerEnter2D(Collider2D other) {
        CharacterActor character;
        // Only colliders registered in the actor collider cache count.
        if(CharacterActor.ActorColliderCache.TryGetValue(other, out character)) {
            playAnimation(character);
        }
    }
}
