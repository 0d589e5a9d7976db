/*
 * Switches a one-way platform's GameObject every frame between an active layer and a ghost layer,
 * depending on which side of its edge line a tracked character stands. HideTemporarily forces the
 * ghost layer for a fixed time, for example so a character can drop through.
 */
using Cinemachine;
using DV.Utils;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;

public class OneWayEdge : IndexedMonoBehaviour<OneWayEdge>
{
    /// <summary>
    /// Threshold on the unnormalized cross product below, so its effect scales with the edge's
    /// world length.
    /// </summary>
    private static float allowedOffset = -.15f;
    private static float hideTime = .5f;
    public CharacterActorRuntimeSet Reference;
    private EdgeCollider2D edge;
    private Vector2[] edgePoints;
    private Vector2 v1;
    private Vector2 v2;
    public bool canJumpDown = true;
    public bool dynamic = false;
    [Min(0f)]
    public float Size = 1f;
    /// <summary>
    /// Static, so every instance shares the layer numbers that each Awake looks up again.
    /// </summary>
    private static int hiddenLayer;
    private static int activeLayer;
    private bool forcedHiding = false;
    private float startTime = 0f;
    

    [Button(typeof(OneWayEdge), "Adapt", "")]
    public SpriteRenderer TopSprite;


    public override OneWayEdge GetSelf(){
        return this;
    }

    protected override void Awake()
    {
        base.Awake();

        edge = GetComponent<EdgeCollider2D>();
        hiddenLayer = LayerMask.NameToLayer("GroundGhost");
        activeLayer = LayerMask.NameToLayer("GroundOneWay");

        // Replaces the collider shape with a segment from local x -1 to 1. v1 is the right end and
        // v2 the left, cached once in world space unless dynamic is set.
        edgePoints = new Vector2[]{new Vector2(-1f, 0f), new Vector2(1f, 0f)};
        edge.points = edgePoints;

        v1 = transform.TransformPoint(edgePoints[1]);
        v2 = transform.TransformPoint(edgePoints[0]);
    }

    protected void OnDisable()
    {
        gameObject.layer = hiddenLayer;
    }

    public void Update()
    {
        if(forcedHiding){
            if(Time.time - startTime > hideTime){
                forcedHiding = false;
                gameObject.layer = activeLayer;
            }else{
                gameObject.layer = hiddenLayer;
            }
        }else{   
            CharacterActor character = Reference.getOne();
            // With no character, or one moving upward, the layer is left as it was.
            if(character == null || character.Velocity.y > 0){
                return;
            }
            Vector2 p = character.Position;

            if(dynamic){
                v1 = transform.TransformPoint(edgePoints[1]);
                v2 = transform.TransformPoint(edgePoints[0]);
            }

            // 2D cross product of (v2 - v1) with (p - v1). For an unrotated edge at y 0 and length
            // 2, it is 2·p.y: 0.1 gives 0.2 (active), -0.1 gives -0.2 (ghost), and points down to
            // -0.075 stay active.
            float position = (p.x - v1.x)*(v2.y - v1.y) - (p.y - v1.y)*(v2.x - v1.x);
            gameObject.layer = position > allowedOffset
                ? activeLayer : hiddenLayer;
        }
    }

    /// <summary>
    /// Update restores the active layer once hideTime has passed since this call; calling again
    /// restarts the timer.
    /// </summary>
    public void HideTemporarily(){
        forcedHiding = true;
        startTime = Time.time;
        gameObject.layer = hiddenLayer;
    }
}
