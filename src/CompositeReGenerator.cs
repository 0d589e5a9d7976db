/*
 * Rebuilds the geometry of this object's CompositeCollider2D each time the object is enabled, if
 * it has one.
 */
using UnityEngine;

public class CompositeReGenerator : MonoBehaviour
{
    private CompositeCollider2D collider;

    protected void Awake()
    {
        collider = GetComponent<CompositeCollider2D>();
    }

    protected void OnEnable()
    {
        if (collider != null) 
        {
            collider.GenerateGeometry();
        }
    }
}
