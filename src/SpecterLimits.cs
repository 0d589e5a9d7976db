/*
 * Holds left and right limit transforms for other components to read.
 */
using UnityEngine;

public class SpecterLimits : MonoBehaviour
{
    public Transform rightLimit;
    public Transform leftLimit;
}
