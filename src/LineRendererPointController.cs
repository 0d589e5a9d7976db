/*
 * Each frame, pins chosen line renderer points to transforms. Every ControlPoints entry writes its
 * transform's world position, converted into the line renderer's local space, into the point at
 * its index.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class LineRendererPointController : MonoBehaviour
{
    [Button(typeof(LineRendererPointController), "Update")]
    public LineRenderer lineRenderer;
    public List<TransformIndex> ControlPoints;

    public void Update()
    {
        for (int i = 0; i < ControlPoints.Count; i++)
        {
            lineRenderer.SetPosition(ControlPoints[i].index, lineRenderer.transform.worldToLocalMatrix.MultiplyPoint(ControlPoints[i].transform.position));
        }
    }

    [Serializable]
    public class TransformIndex
    {
        /// <summary>
        /// Must be a valid position index on lineRenderer.
        /// </summary>
        public int index;
        public Transform transform;
    }
}
