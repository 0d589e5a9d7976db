/*
 * Moves a character actor that enters this teleporter's trigger to the paired Destination, keeping
 * its position relative to the teleporter and shifting it sideways. Awake can snap the teleporter
 * to the ground, then builds the trigger box and a TriggerDetector, whose enter event OnEnable
 * subscribes to. After the move, the destination's camera is entered with a cut and the
 * destination's OnTeleportedHere event fires.
 */
using Cinemachine;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine.Serialization;

public class Teleporter : MonoBehaviour
{
    private static float height = 10f;
    private static float groundReach = 10f;
    /// <summary>
    /// Shared by all teleporters; at most 5 ground hits are examined.
    /// </summary>
    private static RaycastHit2D[] resultBuffer = new RaycastHit2D[5];
    private static CinemachineBlendDefinition cut = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0f);

    public bool KeepVelocity = true;
    public bool KeepOffset = true;

    public float width = 1f;
    public Teleporter Destination;

    [Header("Camera Behaviour")] public VirtualCameraHandler teleportedHereCamera;
    public UnityEngine.Events.UnityEvent OnTeleportedHere;
    public bool dropToFloor = true;
    

    TriggerDetector detector;
    private void Awake()
    {
        if (dropToFloor)
        {
            int hit = Physics2D.RaycastNonAlloc(transform.position, Vector2.down, resultBuffer, groundReach);
            for(int i = 0; i < hit; i++)
            {
                RaycastHit2D h = resultBuffer[i];
                // Hits at essentially zero distance, such as a collider the ray starts inside, are
                // skipped.
                if(h.distance > 0.01f)
                {
                    transform.position = h.point;
                    break;
                }
            }
            
        }
        BoxCollider2D b = gameObject.AddComponent<BoxCollider2D>();
        b.size = new Vector2(width, height);
        // Shifting by half the height puts the box's bottom edge at the teleporter's position, so
        // the box extends 10 units upward.
        b.offset = new Vector2(0, height / 2);
        b.isTrigger = true;
        detector = gameObject.AddComponent<TriggerDetector>();
        detector.TriggerOnEnter = true;
        detector.gameObject.layer = LayerMask.NameToLayer("PlayerOnly");
    }

    private void OnEnable() => detector.OnEnterAction += OnEnter;

    private void OnDisable() => detector.OnEnterAction -= OnEnter;

    void OnEnter(Collider2D other)
    {
        if (Destination == null)
            return;
        if (!CharacterActor.ActorColliderCache.TryGetValue(other, out var actor))
            return;
        bool same_side = actor.Position.x > transform.position.x;

        Vector3 offset = Vector3.zero;

        if (KeepOffset)
        {
            // E.g. width 1 with the actor 0.3 to the right of this teleporter: the offset is -1.5
            // + 0.3 = -1.2, so it arrives 1.2 left of the destination.
            offset = same_side ? Vector2.left * width * 1.5f : (Vector2.right * width * 1.5f);
        }

        offset += actor.Position - transform.position;
        Teleport(actor, Destination.transform.position + offset, Destination);
    }

    public void Teleport(CharacterActor actor, Vector3 position, Teleporter destination)
    {
        if (KeepVelocity)
        {
            actor.Position = position;
            actor.transform.position = position;
        }
        else
        {
            actor.Teleport(position);
        }
        if (destination.teleportedHereCamera)
            destination.teleportedHereCamera.EnterWithBlend(cut);
        destination.OnTeleportedHere.Invoke();
    }
}
