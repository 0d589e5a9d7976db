/*
 * Trigger volume that moves a character into a named state: when a collider belonging to a
 * registered CharacterActor enters, it looks up a component by the type name in stateName on that
 * actor's state controller and queues a transition to it unless it is already current.
 */
using DG.Tweening;
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using UnityEngine.Events;
using Vector2 = UnityEngine.Vector2;

public class CharacterActorStateSetter : MonoBehaviour
{
    public string stateName;
    public bool setPosition;
    public Transform newPosition;

    public UnityEvent OnSet;

    public bool disableOnTrigger = true;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (CharacterActor.ActorColliderCache.TryGetValue(other, out CharacterActor act))
        {
            var state = act.CharacterStateController.gameObject.GetComponent(stateName);

            // A missing or non-state component skips everything below, including OnSet and
            // self-disabling.
            if (state != null && state is CharacterState)
            {
                if (act.CharacterStateController.CurrentState != state as CharacterState)
                    act.CharacterStateController.EnqueueTransition(state as CharacterState);
                OnSet.Invoke();
                // Tweens only the x coordinate to newPosition's x over 1.5 seconds, stepping in
                // fixed update.
                if (setPosition)
                    DOTween.To(() => act.Position.x, (float pos) => act.Position = new UnityEngine.Vector3(pos, act.Position.y, act.Position.z), newPosition.position.x, 1.5f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Fixed);
                if (disableOnTrigger)
                    gameObject.SetActive(false);
            }
        }
    }


}
