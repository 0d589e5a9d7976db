/*
 * Extension helpers for layer mask checks and for rotating 2D vectors.
 */
using NaughtyAttributes;
using UnityEngine;

public static class UnityExtensions
{

    public static bool ContainsLayer(this LayerMask mask, int layer)
    {
        // OR-ing in the layer's bit leaves the mask unchanged only if that bit is already set;
        // e.g. layer 3 in mask 8 gives 8 == 8, so true.
        return mask == (mask | 1 << layer);
    }

    public static bool ContainsLayer(this LayerMask mask, GameObject go)
    {
        return mask.ContainsLayer(go.layer);
    }

    public static Vector2 Rotate(this Vector2 v, float degrees) {
        float radians = degrees * Mathf.Deg2Rad;
        float sin     = Mathf.Sin(radians);
        float cos     = Mathf.Cos(radians);
     
        float tx = v.x;
        float ty = v.y;
     
        // Standard counterclockwise rotation; 90 degrees turns (1, 0) into about (0, 1).
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);
        return v;
    }

    public static void draw(this Vector2 v, Vector2 position, Color color, float scale = 1f, float duration = 0f, bool drawDirection = true)
    {
    }
}
