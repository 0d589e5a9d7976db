/*
 * Holds an isActive flag on an object that SetActiveTo can switch at runtime.
 */
using UnityEngine;
using DV.Utils;

public class FlyAwayProtection : IndexedMonoBehaviour<FlyAwayProtection>
{
    public bool isActive = true;

    public override FlyAwayProtection GetSelf()
    {
        return this;
    }

    public void SetActiveTo(bool active)
    {
        this.isActive = active;
    }
}
