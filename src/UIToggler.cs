/*
 * On start, hides every listed canvas when the build manager is in trailer mode, then disables
 * itself.
 */
using DV.Utils;
using System.Collections.Generic;
using UnityEngine;

public class UIToggler : MonoBehaviour
{
    public List<Canvas> canvases;

    protected void Start()
    {
        if (BuildGameManager.Instance.TrailerMode)
        {
            for (int i = 0; i < canvases.Count; i++)
            {
                canvases[i].enabled = false;
            }
            
        }
        this.enabled = false;
    }
}
