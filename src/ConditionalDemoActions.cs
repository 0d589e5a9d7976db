/*
 * Uses the SaveGameManager's demo flag to choose behaviour.
 */
using System.Collections.Generic;
using DV.Utils;
using UnityEngine;
using UnityEngine.Events;

public class ConditionalDemoActions : MonoBehaviour
{
    [Header("Awake Actions")]
    public List<Component> DisableOnDemo;
    public List<Component> EnableOnDemo;
    public UnityEvent OnDemo;

    [Header("Trigger Actions")]
    public UnityEvent OnDemoTrigger;
    public UnityEvent OnGameTrigger;
    void Awake()
    {
        
       // In a demo build, Awake disables one list of components, enables another and invokes
       // OnDemo.
       if(SingletonScriptableObject<SaveGameManager>.Instance.isDemo) 
        {
            wasDemo();
        }
    }

    /// <summary>
    /// Trigger fires OnDemoTrigger or OnGameTrigger depending on the same flag.
    /// </summary>
    public void Trigger()
    {
        if (SingletonScriptableObject<SaveGameManager>.Instance.isDemo)
        {
            OnDemoTrigger.Invoke();
        }
        else 
        {
            OnGameTrigger.Invoke();
        }
    }

    private void wasDemo() 
    {
        DisableOnDemo.DisableAll();
        EnableOnDemo.EnableAll();
        OnDemo.Invoke();
    }
}
