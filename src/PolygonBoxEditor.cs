using UnityEngine;

public class PolygonBoxEditor : MonoBehaviour
{
    protected void Awake()
    {
        //remove the box collider if it exists...
        BoxCollider2D box = GetComponent<BoxCollider2D>();
        // Leaves only the polygon at runtime.
        if (box != null)
            DestroyImmediate(box);
    }

    void Reset()
    {
        BoxCollider2D box = GetComponent<BoxCollider2D>();
        PolygonCollider2D poly = GetComponent<PolygonCollider2D>();

        //some basic sanity checking, in case we got the reset call when the actual 
        //selected GameObject is the parent...
        if (box == null || poly == null || poly.pathCount != 1 || poly.GetPath(0).Length != 4)
            return;

        box.size = poly.bounds.size;
        // Bounds are in world space, so the object's position is subtracted to get a local offset.
        box.offset = poly.bounds.center - transform.position;
    }

    void OnDrawGizmosSelected()
    {
        BoxCollider2D box = GetComponent<BoxCollider2D>();
        PolygonCollider2D poly = GetComponent<PolygonCollider2D>();
        if (box == null || poly == null)
            return;

        // Runs on every gizmo draw while selected, so box edits reshape the polygon; offset (1,0),
        // size (2,4) gives (0,-2),(0,2),(2,2),(2,-2).
        poly.points = new Vector2[] {
            new Vector2(box.offset.x - (box.size.x / 2), box.offset.y - (box.size.y / 2)),
            new Vector2(box.offset.x - (box.size.x / 2), box.offset.y + (box.size.y / 2)),
            new Vector2(box.offset.x + (box.size.x / 2), box.offset.y + (box.size.y / 2)),
            new Vector2(box.offset.x + (box.size.x / 2), box.offset.y - (box.size.y / 2))
        };
    }
}
