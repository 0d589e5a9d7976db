/*
 * Turns a BoxCollider2D into a narrow ladder grab area and, on enable, casts down from its top to
 * find the floor it reaches. It then shortens the box to end at that floor, either adopting an
 * edge collider found there or spawning a top edge from a prefab between side floors. The static
 * LadderMap records which colliders belong to which ladders, so climbing code can look them up;
 * each ladder is removed from it on disable. Grab and drop notify both the inspector UnityEvents
 * and the code callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Demo;
using Lightbug.Utilities;
using DG.Tweening;
using UnityEngine.Events;
using DV.Utils;
using DV;

/// <summary>
/// This will be able to be grabbed by the player, and the player will be able to climb it.
/// </summary>
public class Ladder2D : IndexedMonoBehaviour<Ladder2D>, IGrabbable
{
    /// <summary>
    /// Gates both the SetupTopEdge call in OnEnable and the gizmo drawing.
    /// </summary>
    public bool setupTopEdge = true;
    /// <summary>
    /// Only read when SetupTopEdge builds an edge between side floors; it then regroups that edge
    /// and the floors under one tagged parent.
    /// </summary>
    public bool linkGrounds = true;
    public Platform AttachedTo;
    public GameObject TopEdgePrefab;
    /// <summary>
    /// When set, this transform is used as the link parent instead of a newly created one.
    /// </summary>
    public Transform linkGroundsAsChildOf;
    public LayerMask floorMask;
   

    /// <summary>
    /// This is the mapping between each edge collider and its ladders. Because when we climb a ladder we need to disable the edgecollider so you can't jump to it.
    /// </summary>
    public static Dictionary<Collider2D, List<Ladder2D>> LadderMap = new Dictionary<Collider2D, List<Ladder2D>>();

    /// <summary>
    /// Scratch list reused by removeLadder, so empty keys are removed after enumerating
    /// LadderMap.Keys rather than during it, which would make the enumeration throw.
    /// </summary>
    static List<Collider2D> toRemove = new List<Collider2D>();


    /// <summary>
    /// Kept out of serialization; it is assigned at runtime by SetupTopEdge.
    /// </summary>
    [System.NonSerialized]
    public EdgeCollider2D TopEdge;
    
    

    BoxCollider2D _boxCollager;

    /// <summary>
    /// Forced as the box width in OnEnable, whatever width the scene gave it.
    /// </summary>
    const float grabAreaWidth = .35f;

    /// <summary>
    /// How far to look down when seting up the top edge of the ladder.
    /// </summary>
    const float downSearch = 1f;

    /// <summary>
    /// How far to the side to look for additional floors when setting up the top edge of the ladder.
    /// </summary>
    const float sideReach = .5f;
    

    public BoxCollider2D boxCollider
    {
        get { return _boxCollager; }
    }

    [SerializeField] private UnityEvent OnGrabbed;
    [SerializeField] private UnityEvent OnDropped;

    public System.Action<CharacterActor, IGrabbable> onGrabbed { get; set; }

    public System.Action<CharacterActor, IGrabbable> onDropped { get; set; }


    /// <summary>
    /// The inspector event runs first, then the code callback if one is set; characterDropped uses
    /// the same order.
    /// </summary>
    public void characterGrabbed(CharacterActor actor)
    {
        OnGrabbed.Invoke();
        onGrabbed?.Invoke(actor, this);
    }

    public void characterDropped(CharacterActor actor)
    {
        OnDropped.Invoke();
        onDropped?.Invoke(actor, this);
    }

    /// <summary>
    /// Middle of the box's top side in world space: the local offset raised by half the height,
    /// then transformed. For example, offset (0,1) with size.y 2 gives local (0,2).
    /// </summary>
    public Vector3 TopReference
    {
        get
        {
            Vector2 offset = _boxCollager.offset;
            Vector3 topLocal = new Vector3(offset.x, offset.y + _boxCollager.size.y / 2f);
            return _boxCollager.transform.TransformPoint(topLocal);
        }
    }


    public Vector3 BottomReference
    {
        get
        {
            Vector2 offset = _boxCollager.offset;
            Vector3 bottomLocal = new Vector3(offset.x, offset.y - _boxCollager.size.y / 2f);
            return _boxCollager.transform.TransformPoint(bottomLocal);
        }
    }

    public override Ladder2D GetSelf()
    {
        return this;
    }

    /// <summary>
    /// Caches the collider that OnEnable, the reference points and SetupTopEdge all rely on; Unity
    /// runs Awake before OnEnable on the same object.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _boxCollager = GetComponent<BoxCollider2D>();
    }

    public void SetupTopEdge()
    {
        // Cast down from the top of the grab area; an edge found here is the top edge, while any
        // other floor is probed at the sides below, which puts a top edge of its own on it.
        RaycastHit2D rayCeil = Physics2D.Raycast(TopReference, -transform.up, downSearch, floorMask);
        // A direct hit on an edge collider from the centre ray is adopted as the top edge, and
        // nothing is spawned.
        if (rayCeil.collider is EdgeCollider2D)
        {
            TopEdge = (EdgeCollider2D) rayCeil.collider;
            addLadder(TopEdge, this);
            // Lowering the centre by d/2 while the height becomes (1 - d/h)*h = h - d keeps the
            // bottom fixed and moves the top down to the hit. For example, h 3 and d 0.4 give
            // height 2.6 and a centre 0.2 lower.
            _boxCollager.offset = new Vector2(_boxCollager.offset.x, _boxCollager.offset.y - (rayCeil.distance / 2));
            _boxCollager.size = new Vector2(_boxCollager.size.x, (1-(rayCeil.distance / _boxCollager.size.y)) * _boxCollager.size.y);
        }
        else
        {
            // Side probes start sideReach to the right and to the left of the top point along the
            // ladder's own axes.
            RaycastHit2D rayCeilr = Physics2D.Raycast(TopReference + transform.right * sideReach, -transform.up, downSearch,
                floorMask);
            RaycastHit2D rayCeill = Physics2D.Raycast(TopReference - transform.right * sideReach, -transform.up, downSearch,
                floorMask);

           

            if (rayCeill.collider != null || rayCeilr.collider != null)
            {
                // A missed cast reports distance 0, so with one hit this is that hit's distance;
                // with two hits it is the deeper one.
                float rayLength = (rayCeill.distance > rayCeilr.distance) ? rayCeill.distance : rayCeilr.distance;
                // Puts the edge and the box top 0.003 below the deeper hit point.
                rayLength += 0.003f;
                // An edge from an earlier enable is reused rather than spawned again.
                if (TopEdge == null)
                {
                    // Spawned under the ladder's parent, with the ladder's local rotation,
                    // directly below the top point.
                    GameObject newedge = Instantiate(TopEdgePrefab, TopReference - transform.up * rayLength, transform.localRotation, transform.parent);
                    TopEdge = newedge.GetComponent<EdgeCollider2D>();
                }
               
                TopEdge.GetComponent<OneWayEdge>().Size = (float) 0.5;
                TopEdge.transform.localScale = new Vector3(sideReach, 1f, 1f);
                addLadder(TopEdge, this);
                _boxCollager.offset = new Vector2(_boxCollager.offset.x, _boxCollager.offset.y - (rayLength / 2));
                _boxCollager.size = new Vector2(_boxCollager.size.x, (1 - (rayLength / _boxCollager.size.y)) * _boxCollager.size.y);

                // If only one side hit a floor, the edge is shifted about 0.2 along its parent's x
                // axis toward that side. Each side that did hit has its floor collider registered
                // for this ladder as well.
                if(rayCeilr.collider == null){
                    TopEdge.transform.localPosition += Vector3.left * 0.19999999f;
                }else{
                    addLadder(rayCeilr.collider, this);
                }
                if (rayCeill.collider == null)
                {
                    TopEdge.transform.localPosition += Vector3.right * 0.19999999f;
                }else{
                    addLadder(rayCeill.collider, this);
                }

                // Relinking is needed when the edge has no parent, when its parent lacks the
                // ground-link tag, or when a hit floor has a different parent; it is skipped only
                // when they already share one tagged parent.
                if (linkGrounds)
                {
                    var linkCondition = TopEdge.transform.parent == null;
                    linkCondition = linkCondition || !TopEdge.transform.parent.CompareTag(AIActorDetector.detectorGroundLink);

                    if(!linkCondition && rayCeill.collider != null && TopEdge.transform.parent != rayCeill.collider.transform.parent){
                        linkCondition = true;
                    }
                    if(!linkCondition && rayCeilr.collider != null && TopEdge.transform.parent != rayCeilr.collider.transform.parent){
                        linkCondition = true;
                    }

                    if (linkCondition){
                        // The right floor's parent is preferred; if neither side hit, parentLink
                        // stays null and a new link object goes to the scene root.
                        Transform parentLink = null;
                        if (rayCeilr.collider != null){
                            parentLink = rayCeilr.collider.transform.parent;
                        }else if (rayCeill.collider != null){
                            parentLink = rayCeill.collider.transform.parent;
                        }

                        Transform aiGroundLink = linkGroundsAsChildOf;
                        if (aiGroundLink == null){
                            aiGroundLink = new GameObject("Ladder AIGroundLink").transform;
                            aiGroundLink.parent = parentLink;
                        }
                        // The tag is applied even to a supplied linkGroundsAsChildOf, since the
                        // check above tests for it.
                        aiGroundLink.gameObject.tag = AIActorDetector.detectorGroundLink;
                        // Reparenting through Transform.parent keeps world positions, so the edge
                        // and floors stay where they are.
                        TopEdge.transform.parent = aiGroundLink;
                        if (rayCeilr.collider != null)
                        {
                            rayCeilr.collider.transform.parent = aiGroundLink;
                        }
                        if (rayCeill.collider != null)
                        {
                            rayCeill.collider.transform.parent = aiGroundLink;
                        }
                        
                    }
                }

            }
        }
    }



    /// <summary>
    /// The width and x centring are reset before the top edge is set up, so the side rays start
    /// from the centred top point.
    /// </summary>
    void OnEnable()
    {
        _boxCollager.offset = new Vector2(0, _boxCollager.offset.y);
        _boxCollager.size = new Vector2(grabAreaWidth, _boxCollager.size.y);

        if(setupTopEdge){
            SetupTopEdge();
        }
    }

    /// <summary>
    /// Drops this ladder from every collider's list and removes any key left empty.
    /// </summary>
    void OnDisable()
    {
        removeLadder(this);
    }


    /// <summary>
    /// There is no duplicate check: adding the same pair twice stores the ladder twice, and
    /// removeLadder removes one entry per list per call.
    /// </summary>
    public static void addLadder(Collider2D c, Ladder2D ladder){
        if(LadderMap.TryGetValue(c, out var v)){
            v.Add(ladder);
        } else {
            LadderMap[c] = new List<Ladder2D>{ladder};
        }
    }

    public static void removeLadder(Ladder2D ladder){
        toRemove.Clear();
        foreach (Collider2D c in LadderMap.Keys){
            LadderMap[c].Remove(ladder);
            if(LadderMap[c].Count == 0){
                toRemove.Add(c);
            }
        }
        for (int i = 0; i < toRemove.Count; i++)
        {
            LadderMap.Remove(toRemove[i]);
        }
    }

    /// <summary>
    /// World vector from bottom to top; its length is the box height after scaling.
    /// </summary>
    public Vector3 BottomToTop
    {
        get { return TopReference - BottomReference; }
    }

    /// <summary>
    /// Draw the downward search rays used to set up the top edge
    /// </summary>
    void OnDrawGizmos()
    {
        // In edit mode Awake does not run for this script, so the collider is fetched lazily
        // before the reference points are read.
        if(!setupTopEdge){
            return;
        }

        if (_boxCollager == null){
            _boxCollager = GetComponent<BoxCollider2D>();
        }

        Vector3 gizmoPoint;
        gizmoPoint = TopReference;
        CustomUtilities.DrawArrowGizmo(gizmoPoint, gizmoPoint - transform.up * downSearch, Color.blue);
        gizmoPoint = TopReference + transform.right * sideReach;
        CustomUtilities.DrawArrowGizmo(gizmoPoint, gizmoPoint - transform.up * downSearch, Color.blue);
        gizmoPoint = TopReference - transform.right * sideReach;
        CustomUtilities.DrawArrowGizmo(gizmoPoint, gizmoPoint - transform.up * downSearch, Color.blue);
    }
}
