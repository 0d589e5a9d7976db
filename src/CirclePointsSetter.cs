/*
 * Lays out Fill of a circle of NumEdges segments and Radius, centred on the top of the circle. The
 * points are written to an EdgeCollider2D and a LineRenderer on the same object when present,
 * optionally in reverse order.
 */
using System;
using UnityEngine;

public class CirclePointsSetter : MonoBehaviour
{
    [Button(typeof(CirclePointsSetter), nameof(SetPoints))]
    public int NumEdges = 20;
    public float Radius = 1f;
    [Range(0.01f, 1)]
    public float Fill = 1;
    public bool Reverse = true;


    public void SetPoints()
    {
        // Start angle of the arc, so it spans from 90 − Fill·180 to 90 + Fill·180 degrees. For
        // example, Fill 0.5 covers 0° to 180°, the upper half.
        float degrees = (90 - Fill * 180) * Mathf.Deg2Rad;

        EdgeCollider2D col = gameObject.GetComponent<EdgeCollider2D>();
        LineRenderer lr = gameObject.GetComponent<LineRenderer>();


        Vector2[] points = new Vector2[NumEdges + 1];
        Vector3[] points2 = new Vector3[NumEdges];


        for (int i = 0; i < NumEdges; i++)
        {
            float angle = (2 * Mathf.PI) * i / NumEdges;

            float x = Radius * Mathf.Cos(angle + degrees);
            float y = Radius * Mathf.Sin(angle + degrees);
            points[i] = new Vector2(x, y);
            points2[i] = new Vector3(x, y);
        }

        // Extra copy of the first point, so a full collider closes the circle.
        points[NumEdges] = points[0];

        if (col != null)
        {
            // With 21 points and Fill 0.5, ceil(10.5) = 11 points, covering 10 segments, which is
            // exactly half of 20.
            int newLength = Mathf.CeilToInt(points.Length * Fill);
            Array.Resize(ref points, newLength);

            if (Reverse) Array.Reverse(points);

            col.points = points;
        }

        if (lr != null)
        {
            // At Fill 0.5, (20 + 1) × 0.5 rounds up to 11 positions. At Fill 1 it stays at 20, so
            // the line does not repeat its first point.
            int newLength = Mathf.CeilToInt((points2.Length + (Fill<1f?1:0)) * Fill);
            lr.positionCount = newLength;
            Array.Resize(ref points2, newLength);

            if (Reverse) Array.Reverse(points2);

            lr.SetPositions(points2);
        }
    }
}
