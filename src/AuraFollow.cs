/*
 * Trails the anchor plus offset each LateUpdate with smooth damping, and snaps straight there
 * instead when more than 2.5 units away.
 */
using UnityEngine;

public class AuraFollow : MonoBehaviour
{
    public Transform anchor;
    public float delay = 1;
    public float maxSpeed = 10;
    public Vector3 offset;

    private Vector3 refSpeed;

    void LateUpdate()
    {
        if (Vector3.Distance(transform.position, anchor.position + offset) > 2.5f)
            transform.position = anchor.position + offset;
        else
            transform.position = Vector3.SmoothDamp(transform.position, anchor.position + offset, ref refSpeed, delay, maxSpeed);
    }
}
