/*
 * Declares a component class with no members, adding no behaviour beyond MonoBehaviour.
 */
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

public class CameraPathUtils : MonoBehaviour
{
}
