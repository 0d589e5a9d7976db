/*
 * Declares a component class with no members, adding no behaviour beyond MonoBehaviour.
 */
using UnityEngine;

public class BrokenSavior : MonoBehaviour
{
}
