/*
 * Holds a zone's origin, an on/off flag, a fly intensity, a horizontal velocity cap and an event
 * raised for fly-aways.
 */
using UnityEngine;
using UnityEngine.Events;
using DV.Utils;

public class FlyAwayZone : IndexedMonoBehaviour<FlyAwayZone>
{
    public Transform origin;
    public bool isActive = true;
    public float flyIntensity = -1f;
    public float maxVelocityX = 5f;
    public UnityEvent onFlyAway;

    public override FlyAwayZone GetSelf()
    {
        return this;
    }
    
    private void Start()
    {
        // The intensity is made non-negative here, so the default of -1 becomes 1 once Start runs.
        flyIntensity = Mathf.Abs(flyIntensity);
    }

    public void SetActiveTo(bool active)
    {
        this.isActive = active;
    }
}
