/*
 * Each frame, moves trakingObject to the bounds center plus offset of the latest collider to enter
 * this trigger, and stops once that same collider exits.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class TriggerFollower : MonoBehaviour
{
    public Transform trakingObject;
    public Vector3 offset;
    private Collider2D inside;
    void Awake()
    {
        inside = null;
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        inside = other;
    }
    void OnTriggerExit2D(Collider2D other)
    {
        if (inside != other)
            return;
        inside = null;
    }
    void OnTriggerStay2D(Collider2D other) { }
    void Update()
    {
        if (inside == null)
            return;
        trakingObject.position = inside.bounds.center + offset;
    }
}
