/*
 * Makes this object's Animator keep its state across disables.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class KeepAnimatorStateOnDisable : MonoBehaviour
{
    private void Awake()
    {
        GetComponent<Animator>().keepAnimatorStateOnDisable = true;
    }
}
