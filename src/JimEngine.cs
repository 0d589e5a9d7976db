/*
 * Optionally hides both blade walls at start. Assemble shows both walls, waits 0.75 seconds and
 * then starts their second blade choreography with no extra delay.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JimEngine : MonoBehaviour
{
    private Transform follow = null;
    public bool startOpen;
    public BladeShooterWall FrontWall;
    public BladeShooterWall BackWall;

    void Awake()
    {
    }

    protected void Start()
    {
        if (startOpen)
        {
            FrontWall.HideAll();
            BackWall.HideAll();
        }
    }

    public void Assemble()
    {
        StartCoroutine(AssembleCoroutine());
    }

    IEnumerator AssembleCoroutine()
    {
        FrontWall.ShowAll();
        BackWall.ShowAll();
        // 3/4f is float division and gives 0.75, whereas 3/4 would be integer zero.
        yield return new WaitForSeconds(3/4f);
        FrontWall.StartBladeCoreography2(0f);
        BackWall.StartBladeCoreography2(0f);
    }

    void Update()
    {
    }
}
