using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NavigationSetup : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Collects active child Selectables in hierarchy order, drops Sliders, and links the rest
        // into an explicit vertical chain. The first item has no up target and the last has no
        // down target; left and right are left unset.
        List<Selectable> selectables = new List<Selectable>();
        GetComponentsInChildren(false, selectables);
        for(int i=0; i<selectables.Count; i++)
        {
            if(selectables[i] is Slider)
            {
                selectables.RemoveAt(i);
                // Steps back after RemoveAt, so the element that shifted into slot i is checked
                // too.
                i--;
            }
        }
        for (int i = 0; i < selectables.Count; i++)
        {
            Navigation navigation = Navigation.defaultNavigation;
            navigation.mode = Navigation.Mode.Explicit;

            if (i > 0 )
            {
                navigation.selectOnUp = selectables[i - 1];
            }
            if (i < selectables.Count-1)
            {
                navigation.selectOnDown = selectables[i + 1];
            }
            selectables[i].navigation = navigation;
        }
    }
}
