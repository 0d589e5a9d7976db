/*
 * Copies origin's local scale onto destination every frame, and disables itself when either
 * reference is missing.
 */
using UnityEngine;

public class LocalScaleSetter : MonoBehaviour
{
    public Transform origin;
    public Transform destination;

    void Awake() {
        enabled = origin != null && destination != null;
    }

    void Update()
    {
        destination.localScale = origin.localScale;
    }
}
