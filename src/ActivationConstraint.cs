/*
 * Mirrors this object's enabled state onto a list of dependants: enabling it activates them,
 * disabling it deactivates them, and destroyed or unassigned entries are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActivationConstraint : MonoBehaviour
{
    public List<Transform> Dependants;
    private void OnEnable()
    {
        for (int i = 0; i < Dependants.Count; i++) 
        {
            if(Dependants[i])
                Dependants[i].gameObject?.SetActive(true);
        }
    }
    private void OnDisable()
    {
        for (int i = 0; i < Dependants.Count; i++)
        {
            if (Dependants[i])
                Dependants[i].gameObject?.SetActive(false);
        }
    }
}
