/*
 * Collects every SpringControl below this object at Awake, inactive ones included. Override then
 * applies windOverride to all of them, and RestoreGlobal clears it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpringControlWindOverride : MonoBehaviour
{
    public Wind windOverride;

    List<SpringControl> springs;

    void Awake()
    {
       springs = new List<SpringControl> ();
       // The list is filled only once, so springs added later are not included.
       GetComponentsInChildren(true, springs);
    }

    public void Override()
    {
        for (int i = 0; i < springs.Count; i++)
        {
            springs[i].SetWindOverride(windOverride);
        }
    }

    public void RestoreGlobal()
    {
        for (int i = 0; i < springs.Count; i++)
        {
            springs[i].ClearWindOverride();
        }
    }

}
