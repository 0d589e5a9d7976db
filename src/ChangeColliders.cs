/*
 * Switches colliders between trigger and solid, either for an inspector list or for every
 * Collider2D found under this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeColliders : MonoBehaviour
{
    public List<Collider2D> colliders;


    public void setAsTrigger(bool isTrigger)
    {
        for (int i = 0; i < colliders.Count; i++)
        {
            colliders[i].isTrigger = isTrigger;
        }
    }

    /// <summary>
    /// Shared by all instances and cleared before each fill, so no list is allocated per call.
    /// </summary>
    static List<Collider2D> buffer = new List<Collider2D>(10);

    public void setChildCollidersAsTrigger(bool isTrigger)
    {
        buffer.Clear();
        this.GetComponentsInChildren(buffer);

        for (int i = 0; i < buffer.Count; i++)
        {
            buffer[i].isTrigger = isTrigger;
        }
    }
}
