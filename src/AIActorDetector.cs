/*
 * Keeps a list of the CharacterActors whose colliders are inside this object's 2D trigger. Each
 * collider is mapped to its actor through ActorColliderCache, and the detector's own actor is
 * skipped. The query methods then filter that list: an actor counts only if it is active, passes
 * filter, is on matching ground when sameGround is set, has its center outside every enabled
 * invisibleInside collider, and is not in the Harmed2D state. ActorDetected returns the first such
 * actor in entry order and stores it and its position in lastDetected and lastDetectedPosition,
 * which behaviours read afterwards.
 */
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using static Lightbug.CharacterControllerPro.Core.CharacterActor;

[UnityEngine.RequireComponent(typeof(Collider2D))]
public class AIActorDetector : MonoBehaviour
{
    public CharacterActor actor;
    public ActorFilter filter;

    /// <summary>
    /// Tag name that lets two different ground objects count as one ground when they share a parent
    /// carrying this tag.
    /// </summary>
    public static string detectorGroundLink = "AIDetectorGroundLink";
    public bool sameGround = true;

    public List<Collider2D> invisibleInside;

    private List<CharacterActor> inside = new List<CharacterActor>(3);

    public CharacterActor lastDetected { get; private set; }
    public Vector3 lastDetectedPosition { get; private set; }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (ActorColliderCache.TryGetValue(other, out CharacterActor a)) if (this.actor != a && a != null) { inside.Add(a); }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (ActorColliderCache.TryGetValue(other, out CharacterActor a)) if (this.actor != a && a != null) { inside.Remove(a); }
    }

    private bool correctGrounding(CharacterActor a)
    {
        // Passes outright when there is no own actor or sameGround is off; otherwise compares the
        // other actor's lastGroundObject with this actor's GroundObject.
        return actor == null || !sameGround || isSameGround(a.lastGroundObject, actor.GroundObject);
    }

    private bool isSameGround(GameObject go1, GameObject go2)
    {
        // True for the same object, or for two siblings under one parent tagged
        // detectorGroundLink, e.g. two platform pieces under one tagged parent; false if either
        // side is null.
        return go1 != null && go2 != null && (go1 == go2 || (go1.transform.parent != null && go1.transform.parent.CompareTag(detectorGroundLink) && go1.transform.parent == go2.transform.parent));
    }

    public bool isActorInside(CharacterActor a)
    {
        for (int i = 0; i < inside.Count; i++)
        {
            if (a == inside[i])
            {
                // Same test as ActorDetected, but for one given actor, and it does not update
                // lastDetected.
                return a.isActiveAndEnabled && filter.Pass(a) && correctGrounding(a) && !isInvisible(a.Center) && !(a.CharacterStateController.CurrentState is Harmed2D);
            }
        }
        return false;
    }

    private bool isInvisible(Vector3 pos)
    {
        for (int i = 0; i < invisibleInside.Count; i++)
        {
            if (invisibleInside[i].enabled && invisibleInside[i].OverlapPoint(pos)) return true;
        }
        return false;
    }

    public bool ActorDetected()
    {
        for (int i = 0; i < inside.Count; i++)
        {
            CharacterActor a = inside[i];
            if (a.isActiveAndEnabled && filter.Pass(a) && correctGrounding(a) && !isInvisible(a.Center) && !(a.CharacterStateController.CurrentState is Harmed2D))
            {
                lastDetected = a;
                // The position is stored when the actor is found and does not follow the actor
                // afterwards.
                lastDetectedPosition = a.Position;
                return true;
            }
        }

        return false;
    }
}
