/*
 * Simulates and draws a hanging rope built from a chain of capsule links joined by 2D hinges,
 * which a character can grab and climb. Awake first makes the child link count match Length, then
 * gathers the links in order, builds the angle-limit presets and sizes the line renderer. Each
 * frame the renderer follows the link bodies. Each physics step, links above FixedThreshold are
 * locked. While a character holds the rope, PlayerGrabbedUpdate starts and stops the climbing
 * sounds, and setLinkAngleLimits stiffens the links nearest the hand. Grab and drop notifications
 * go to both the serialized UnityEvents and the code-side actions.
 */
using Lightbug.CharacterControllerPro.Core;
using Lightbug.Utilities;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DV.Utils;
using UnityEngine.Events;
using FMODUnity;

public class Rope2D : IndexedMonoBehaviour<Rope2D>, IGrabbable
{

    public System.Action<CharacterActor, IGrabbable> onGrabbed { get; set; }
    public System.Action<CharacterActor, IGrabbable> onDropped { get; set; }

    public Rigidbody2D atachedTo;
    public Transform FixedThreshold;
    public Transform VisualThreshold;
    public bool grabbable = true;

    /// <summary>
    /// Has no effect in the code shown here.
    /// </summary>
    [Range(0, 2)]
    public float swingMultiplier = 1f;

    public float attachedLinkAnlgeLimit = 100;

    [Space]
    public float freeLinkAngleLimit = 1;
    public float grabbedLinkAngleLimit = 15;

    [Space]
    [Range(5, 100)]
    public int Length = 5;

    /// <summary>
    /// Starts at float.MinValue so the first FixedUpdate always sees a change and applies the fixed
    /// limits.
    /// </summary>
    private float lastYDiff = float.MinValue;

    [Header("Sounds")]
    public EventReference GetOutEvent;
    public EventReference GetInEvent;
    public EventReference MoveUpEvent;
    public EventReference MoveDownEvent;

    public LineRenderer RopeRenderer;
    /// <summary>
    /// These four presets are built once in Awake from the inspector values, so later edits to the
    /// limit fields have no effect until the next Awake.
    /// </summary>
    JointAngleLimits2D freeLimits;
    JointAngleLimits2D grabbedLimits;
    JointAngleLimits2D fixedLimits;
    JointAngleLimits2D attachedLinkLimits;
    HingedCapsule[] chainHingedCapsules;
    Vector3[] linePositions;
    private const int minSize = 5;
    /// <summary>
    /// Holds every link, and getClosestLinks re-sorts it in place by distance.
    /// </summary>
    List<HingedCapsule> buffer = new List<HingedCapsule>();

    [SerializeField] private UnityEvent OnGrabbed;
    [SerializeField] private UnityEvent OnDropped;

    public override Rope2D GetSelf() { return this; }

    private FMODEventPlayer soundEventPlayer;

    private MovementStatus currentMovementStatus = MovementStatus.Quiet;

    public enum MovementStatus
    {
        Up,
        Quiet,
        Down
    };

    /// <summary>
    /// Velocity within ±0.1 on y counts as Quiet, so small jitter does not restart sounds. A loop
    /// only starts when the status changes into Up or Down, and the opposite loop is stopped. For
    /// example, going from Down to Up plays MoveUpEvent and stops MoveDownEvent. The new status is
    /// stored for the next call.
    /// </summary>
    public void PlayerGrabbedUpdate(Vector2 velocity, CharacterActor actor)
    {

        MovementStatus status = MovementStatus.Quiet;

        if (velocity.y > 0.1f)
        {
            status = MovementStatus.Up;
        }
        if (velocity.y < -0.1f)
        {
            status = MovementStatus.Down;
        }

        switch (status)
        {
            case MovementStatus.Quiet:
                if (currentMovementStatus == MovementStatus.Up)
                {
                    soundEventPlayer.Stop(MoveUpEvent);
                }
                else if (currentMovementStatus == MovementStatus.Down)
                {
                    soundEventPlayer.Stop(MoveDownEvent);
                }
                break;
            case MovementStatus.Up:
                if (currentMovementStatus != MovementStatus.Up)
                {
                    soundEventPlayer.Play(MoveUpEvent, actor, true);
                }
                if (currentMovementStatus == MovementStatus.Down)
                {
                    soundEventPlayer.Stop(MoveDownEvent);

                }
                break;
            case MovementStatus.Down:
                if (currentMovementStatus != MovementStatus.Down)
                {
                    soundEventPlayer.Play(MoveDownEvent, actor, true);
                }
                if (currentMovementStatus == MovementStatus.Up)
                {
                    soundEventPlayer.Stop(MoveUpEvent);
                }
                break;
            default:
                break;

        }
        currentMovementStatus = status;
    }

    public void SetSimulationTo(bool simulated)
    {
        // Switches each link body, then the optional object under the last link, which may carry
        // either body type, so the whole rope freezes or resumes together.
        for (int index = 0; index < chainHingedCapsules.Length; index++)
        {
            chainHingedCapsules[index].hinge.attachedRigidbody.simulated = simulated;
        }
        if (lastLinkChild != null)
        {
            if (lastLinkChild.TryGetComponent(out Rigidbody2D rb))
                rb.simulated = simulated;
            if (lastLinkChild.TryGetComponent(out RigidbodyComponent2D rbc2D))
                rbc2D.simulated = simulated;
        }
        // Disabling also stops Update. OnDisable then refreshes the line once, so the frozen rope
        // is still drawn where it stopped.
        this.enabled = simulated;
    }

    private void OnDisable()
    {
        UpdateLineRendererPoints();
    }

    public IEnumerator BreakCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Points the first hinge at its own link's body, so the hinge no longer holds it to
        // atachedTo or the body it was joined to. The rope also stops accepting grabs.
        chainHingedCapsules[0].hinge.connectedBody = chainHingedCapsules[0].capsule.attachedRigidbody;
        grabbable = false;
    }

    public void Break(float delay)
    {
        StartCoroutine(BreakCoroutine(delay));
    }

    public void characterGrabbed(CharacterActor actor)
    {
        // The serialized event fires before the code-side action, so that order holds for all
        // listeners.
        OnGrabbed.Invoke();

        if (onGrabbed != null)
            onGrabbed(actor, this);


        FMODExtensions.PlayOneShot(GetInEvent, actor);

        // Resets the climb state, so the first PlayerGrabbedUpdate call after grabbing starts a
        // sound as soon as the character moves.
        currentMovementStatus = MovementStatus.Quiet;

    }

    public void characterDropped(CharacterActor actor)
    {
        OnDropped.Invoke();

        if (onDropped != null)
            onDropped(actor, this);


        // Stops both loops whatever the current status is, so no climbing sound keeps playing
        // after release.
        soundEventPlayer.Stop(MoveDownEvent);
        soundEventPlayer.Stop(MoveUpEvent);

        FMODExtensions.PlayOneShot(GetOutEvent, actor);

        currentMovementStatus = MovementStatus.Quiet;
    }

    /// <summary>
    /// Groups the collider, joints and transform of one rope link, so the rest of the class can
    /// reach them through one entry.
    /// </summary>
    public class HingedCapsule
    {
        public CapsuleCollider2D capsule;
        public HingeJoint2D hinge;
        public DistanceJoint2D distanceJoint;
        public Transform transform;
    }

    Vector2 getTop(CapsuleCollider2D capsule)
    {
        // Uses the body position as the centre and moves half the capsule height along the link's
        // own up axis. For example, a size.y of 0.5 puts the top 0.25 above the centre, following
        // rotation.
        return capsule.attachedRigidbody.position + (Vector2)capsule.transform.up * (capsule.size.y / 2);
    }
    Vector2 getBottom(CapsuleCollider2D capsule)
    {
        return capsule.attachedRigidbody.position - (Vector2)capsule.transform.up * (capsule.size.y / 2);
    }

    public void UpdateLineRendererPoints()
    {
        if (RopeRenderer == null)
        {
            return;
        }

        // linePositions has two more entries than there are links. Index 0 is the top anchor,
        // index i+1 is link i, and the last index is the end point. The loop also writes the last
        // link's position into the final slot.
        CapsuleCollider2D last = chainHingedCapsules[chainHingedCapsules.Length - 1].capsule;
        if (VisualThreshold == null)
        {
            linePositions[0] = getTop(chainHingedCapsules[0].capsule);
            linePositions[linePositions.Length - 1] = last.attachedRigidbody.position;

            for (int index = chainHingedCapsules.Length - 1; index >= 0; index--)
            {
                linePositions[index + 1] = chainHingedCapsules[index].capsule.attachedRigidbody.position;
            }
        }
        else
        {
            float thresholdY = VisualThreshold.position.y;

            // The anchor point sits at the threshold height, and any link above it is clamped
            // down. For example, with the threshold at y 2, a link at y 2.5 is drawn at y 2.
            linePositions[0] = new Vector3(getTop(chainHingedCapsules[0].capsule).x, thresholdY, 0);
            linePositions[linePositions.Length - 1] = last.attachedRigidbody.position;

            for (int index = chainHingedCapsules.Length - 1; index >= 0; index--)
            {

                Vector3 segmentPosition = chainHingedCapsules[index].capsule.attachedRigidbody.position;

                if (segmentPosition.y > thresholdY)
                {
                    segmentPosition.y = thresholdY;
                }

                linePositions[index + 1] = segmentPosition;
            }
            // In this branch the array is reversed, so the points run from the end of the rope up
            // to the anchor.
            System.Array.Reverse(linePositions);
        }
        RopeRenderer.SetPositions(linePositions);
    }

    void Update()
    {
        UpdateLineRendererPoints();
    }

    protected void OnEnable()
    {

        // Awake runs before the first OnEnable, so the link array already exists here.
        StartCoroutine(KillChainVelocity(1));

    }

    /// <summary>
    /// Zeroes every link's velocity after each of 60 × iterations physics steps, so the chain
    /// settles instead of swinging after it is enabled or rebuilt.
    /// </summary>
    IEnumerator KillChainVelocity(int iterations = 1)
    {
        for (int n = 0; n < 60 * iterations; n++)
        {

            yield return new WaitForFixedUpdate();
            for (int index = chainHingedCapsules.Length - 1; index >= 0; index--)
            {
                chainHingedCapsules[index].hinge.attachedRigidbody.velocity = new Vector2(0, 0);
            }

        }
    }

    void FixedUpdate()
    {

        // When FixedThreshold defaults to this transform, diff stays 0. The locking then runs only
        // on the first step, unless the threshold is a separate object that moves.
        float diff = this.transform.position.y - FixedThreshold.position.y;


        // Re-checks only when the offset has moved more than 0.1 since the last check. This loop
        // only locks links. setLinkAngleLimits is where links below the threshold get other
        // limits.
        if (Mathf.Abs(diff - lastYDiff) > 0.1f)
        {
            for (int index = chainHingedCapsules.Length - 1; index >= 0; index--)
            {

                if (isFixed(chainHingedCapsules[index]))
                {
                    chainHingedCapsules[index].hinge.limits = fixedLimits;
                }
            }
            lastYDiff = diff;
        }

    }

    public float BottomY
    {
        get
        {
            HingedCapsule hc = BottomHinge;
            // Centre of the last link minus half its height, measured along world y without
            // rotation.
            return hc.transform.position.y - hc.capsule.size.y / 2;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // The player is added here rather than found, so every rope has its own instance for the
        // looping climb sounds.
        soundEventPlayer = gameObject.AddComponent<FMODEventPlayer>();

        // Links are created or destroyed before they are gathered below, so the arrays match
        // Length.
        CreateAdditionalLinks();

        //gather all links, ordered from first to last
        CapsuleCollider2D[] children = GetComponentsInChildren<CapsuleCollider2D>();

        buffer.Clear();
        if (FixedThreshold == null)
        {
            FixedThreshold = this.transform;
        }

        chainHingedCapsules = new HingedCapsule[children.Length];
        linePositions = new Vector3[chainHingedCapsules.Length + 2];

        if (RopeRenderer != null)
        {
            this.RopeRenderer.positionCount = linePositions.Length;
            this.RopeRenderer.useWorldSpace = true;
        }

        freeLimits = new JointAngleLimits2D
        {
            min = -freeLinkAngleLimit,
            max = freeLinkAngleLimit,
        };

        grabbedLimits = new JointAngleLimits2D
        {
            min = -grabbedLinkAngleLimit,
            max = grabbedLinkAngleLimit,
        };

        attachedLinkLimits = new JointAngleLimits2D
        {
            min = -attachedLinkAnlgeLimit,
            max = attachedLinkAnlgeLimit,
        };

        fixedLimits = new JointAngleLimits2D
        {
            min = 0,
            max = 0,
        };

        // GetComponentsInChildren returns links in hierarchy order. CreateAdditionalLinks moved
        // the last link to the end of that order, so index 0 is the top link. Every link must have
        // a HingeJoint2D, or the next line fails.
        for (var index = 0; index < children.Length; index++)
        {
            chainHingedCapsules[index] = new HingedCapsule
            {
                capsule = children[index],
                hinge = children[index].GetComponent<HingeJoint2D>(),
                transform = children[index].transform,
                distanceJoint = children[index].GetComponent<DistanceJoint2D>()
            };

            chainHingedCapsules[index].hinge.limits = freeLimits;
            buffer.Add(chainHingedCapsules[index]);

        }

        if (atachedTo != null)
        {
            // The top link hangs from atachedTo and gets the wider limit. Every other link starts
            // with freeLimits.
            chainHingedCapsules[0].hinge.connectedBody = atachedTo;
            chainHingedCapsules[0].hinge.limits = attachedLinkLimits;
        }



    }

    /// <summary>
    /// Static scratch list shared by all ropes, cleared before each use.
    /// </summary>
    static List<CapsuleCollider2D> capsules = new List<CapsuleCollider2D>();
    private GameObject lastLinkChild;
    private Vector3 lastLinkChildLocalPosition;

    bool isFixed(HingedCapsule hc)
    {
        // A link counts as fixed when its body is above FixedThreshold on world y.
        return hc.capsule.attachedRigidbody.position.y > FixedThreshold.position.y;
    }

    /// <summary>
    /// Expects links in nearest-first order, as getClosestLinks returns them. Among all links,
    /// those above the threshold are locked. Of the rest, those at positions below count get
    /// grabbedLimits and the others get freeLimits. For example, with count 3, the three nearest
    /// unlocked links stiffen. Afterwards the top link is locked or given its attachment limit
    /// again, whatever its position in the list.
    /// </summary>
    public void setLinkAngleLimits(List<HingedCapsule> links, int count)
    {
        for (int index = 0; index < links.Count; index++)
        {

            if (isFixed(links[index]))
            {
                links[index].hinge.limits = fixedLimits;
            }
            else
            {
                links[index].hinge.limits = (index < count) ? grabbedLimits : freeLimits;
            }

        }

        if (isFixed(chainHingedCapsules[0]))
        {
            chainHingedCapsules[0].hinge.limits = fixedLimits;
        }
        else
        {
            if (atachedTo != null)
            {
                chainHingedCapsules[0].hinge.limits = attachedLinkLimits;
            }
        }
    }

    void CreateAdditionalLinks()
    {

        // Gathers the current links in hierarchy order, so the first and last entries are the
        // rope's ends.
        capsules.Clear();

        GetComponentsInChildren<CapsuleCollider2D>(capsules);

        DistanceJoint2D dj = null;

        //sets the joints right
        // add as many as needed until the desired size is achieved
        if (capsules.Count == Length)
        {

            // With the count already right, it only records the object under the last link and its
            // local position.
            GameObject lastCapsuleGO = capsules[capsules.Count - 1].gameObject;
            if (lastCapsuleGO != null)
            {
                if (lastCapsuleGO.transform.childCount > 0)
                {
                    lastLinkChild = lastCapsuleGO.transform.GetChild(0).gameObject;
                    lastLinkChildLocalPosition = lastLinkChild.transform.localPosition;
                }
            }
        }
        else
        {
            if (capsules.Count > Length)
            {
                // any extra capsules must be destroyed
                for (int index = capsules.Count - 1; index > Length - 1; index--)
                {
                    // DestroyImmediate removes links Length through Count-1 at once, so Awake's
                    // later gather finds Length links. For example, 8 links with Length 5 removes
                    // indices 7, 6 and 5.
                    DestroyImmediate(capsules[index].gameObject);
                }
            }
            else
            {
                //Adds new ones, copied and pasted from the one above it

                GameObject reference = capsules[capsules.Count - 2].gameObject;
                // Growing needs at least three existing links. The spacing between the second- and
                // third-to-last links is repeated for each new clone.
                Vector3 offset = capsules[capsules.Count - 2].transform.position - capsules[capsules.Count - 3].transform.position;

                for (int a = 0; a < (Length - capsules.Count); a++)
                {

                    GameObject newCapsule = Instantiate(reference, reference.transform.position + offset, Quaternion.identity, this.transform);
                    // The numbering continues from the existing links. For example, with 5 links,
                    // the first clone is named "Link (4)".
                    newCapsule.name = "Link (" + (a + capsules.Count - 1).ToString() + ")";
                    // Each clone hangs from the link before it. The clones are inserted between
                    // the old second-to-last link and the last link.
                    newCapsule.GetComponent<HingeJoint2D>().connectedBody = reference.GetComponent<Rigidbody2D>();

                    dj = newCapsule.GetComponent<DistanceJoint2D>();
                    if (dj != null)
                    {
                        dj.connectedBody = reference.GetComponent<Rigidbody2D>();
                    }
                    reference = newCapsule;

                }

                GameObject last = capsules[capsules.Count - 1].gameObject;
                last.name = "Link (last)";
                // The original last link is moved under the final clone and placed last in the
                // hierarchy, so it stays the end of the rope.
                last.GetComponent<HingeJoint2D>().connectedBody = reference.GetComponent<Rigidbody2D>();

                dj = last.GetComponent<DistanceJoint2D>();
                if (dj != null)
                {
                    dj.connectedBody = reference.GetComponent<Rigidbody2D>();
                }
                last.transform.SetAsLastSibling();

                DistanceJoint2D distanceJoint = capsules[0].GetComponent<DistanceJoint2D>();
                if (distanceJoint != null)
                {
                    distanceJoint.autoConfigureConnectedAnchor = false;
                    distanceJoint.autoConfigureDistance = false;
                    // Sets the top link's maximum length to the number of links times the link
                    // spacing, less 0.01 per link. For example, Length 10 with a spacing of 0.5
                    // gives 5 − 0.1 = 4.9.
                    distanceJoint.distance = Length * Mathf.Abs(offset.y) - (Length * 0.01f);
                }


                last.transform.SetPositionAndRotation(reference.transform.position + offset, Quaternion.identity);

                if (last != null)
                {
                    if (last.transform.childCount > 0)
                    {
                        lastLinkChild = last.transform.GetChild(0).gameObject;
                        lastLinkChildLocalPosition = lastLinkChild.transform.localPosition;
                    }
                }

            }
        }
    }

    public List<HingedCapsule> getClosestLinks(Vector3 position)
    {
        // Sorts by squared distance, which gives the same order as true distance without square
        // roots. The shared list is returned, so its order changes with each call.
        buffer.Sort((x, y) =>
        {
            return Vector3.SqrMagnitude(x.transform.position - position).CompareTo(Vector3.SqrMagnitude(y.transform.position - position));
        });

        return buffer;
    }

    public Vector3 BottomPosition
    {
        get
        {
            // Centre of the last link plus half its height straight up along world y.
            return chainHingedCapsules[chainHingedCapsules.Length - 1].transform.position + (Vector3.up * chainHingedCapsules[chainHingedCapsules.Length - 1].capsule.size.y / 2);
        }
    }

    public Vector3 TopPosition
    {
        get
        {
            // Centre of the first link minus half its height straight down along world y.
            return chainHingedCapsules[0].transform.position + (Vector3.down * chainHingedCapsules[0].capsule.size.y / 2);
        }
    }

    /// Last link of the chain
    public HingedCapsule BottomHinge { get { return chainHingedCapsules[chainHingedCapsules.Length - 1]; } }

    /// Teh first link of the chain
    public HingedCapsule TopHinge { get { return chainHingedCapsules[0]; } }

    public float TopY
    {
        get
        {
            HingedCapsule hc = TopHinge;
            // Centre of the first link plus half its height along world y.
            return hc.transform.position.y + hc.capsule.size.y / 2;
        }
    }

}
