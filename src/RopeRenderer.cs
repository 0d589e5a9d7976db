/*
 * Draws a rope with a LineRenderer through the child capsule colliders of a hinged chain,
 * rebuilding the points every frame. Awake caches the capsules, and UpdateLineRendererPoints fills
 * the points from the anchor, each capsule's top and the last capsule's bottom.
 */
using UnityEngine;

public class RopeRenderer : MonoBehaviour
{
    public LineRenderer lineRenderer;
    public Transform FixedThreshold;

    public class HingedCapsule
    {
        public CapsuleCollider2D capsule;
        public HingeJoint2D hinge;
        public Transform transform;
    }

    HingedCapsule[] chainHingedCapsules;
    Vector3[] linePositions;

    void Awake()
    {
        CapsuleCollider2D[] chainCapsules = GetComponentsInChildren<CapsuleCollider2D>();
        chainHingedCapsules = new HingedCapsule[chainCapsules.Length];
        // There is one point per capsule top, plus the anchor and the last capsule's bottom. At
        // least one capsule is required, since updates index the last one.
        linePositions = new Vector3[chainHingedCapsules.Length + 2];
        lineRenderer.positionCount = linePositions.Length;
        lineRenderer.useWorldSpace = true;

        for (int i = 0; i < chainCapsules.Length; i++)
        {
            chainHingedCapsules[i] = new HingedCapsule()
            {
                capsule = chainCapsules[i],
                hinge = chainCapsules[i].GetComponent<HingeJoint2D>(),
                transform = chainCapsules[i].transform
            };
        }
    }

    Vector2 getTop(CapsuleCollider2D capsule)
    {
        // Measured from the attached body's position along the capsule's up axis; a body at (2, 3)
        // with height 1 and up (0, 1) gives a top of (2, 3.5).
        return capsule.attachedRigidbody.position + (Vector2)capsule.transform.up * (capsule.size.y / 2.0f);
    }
    
    Vector2 getBottom(CapsuleCollider2D capsule)
    {
        return capsule.attachedRigidbody.position - (Vector2)capsule.transform.up * (capsule.size.y / 2.0f);
    }

    // Update LineRenderer's points, based on the chain capsules
    // https://docs.unity3d.com/ScriptReference/LineRenderer.SetPosition.html
    public void UpdateLineRendererPoints()
    {
        if (lineRenderer == null)
        {
            return;
        }
        
        CapsuleCollider2D capsule = chainHingedCapsules[chainHingedCapsules.Length - 1].capsule;
        if (FixedThreshold == null)
        {
            linePositions[0] = transform.position;
            linePositions[linePositions.Length - 1] = getBottom(capsule);

            for (int i = chainHingedCapsules.Length - 1; i >= 0; i--)
            {
                linePositions[i + 1] = getTop(chainHingedCapsules[i].capsule);
            }   
        }
        else
        {
            float yThreshold = FixedThreshold.position.y;
            linePositions[0] = new Vector3(transform.position.x, yThreshold, 0);
            linePositions[linePositions.Length - 1] = getBottom(capsule);

            for (int i = chainHingedCapsules.Length - 1; i >= 0; i--)
            {
                var pos = getTop(chainHingedCapsules[i].capsule);
                // Tops above the threshold are flattened onto it; with the threshold at y 5, a top
                // at 5.4 becomes 5.
                if (pos.y > yThreshold)
                {
                    pos.y = yThreshold;
                }
                linePositions[i + 1] = pos;
            }
            
            // Reversing puts the bottom first and the anchor last. Every entry is rewritten on the
            // next call, so the in-place reversal does not carry over.
            System.Array.Reverse(linePositions);
        }

        lineRenderer.SetPositions(linePositions);
    }

    void Update()
    {
        UpdateLineRendererPoints();
    }
}
