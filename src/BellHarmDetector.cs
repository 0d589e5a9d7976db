/*
 * Each physics step, invokes OnHarm for every ringing bell whose EffectReach covers the harm
 * origin. Disabling does not break the loop, so OnHarm can still fire once per further bell in
 * reach during that same step.
 */
using UnityEngine;
using UnityEngine.Events;
public class BellHarmDetector : MonoBehaviour
{
    public Transform bellHarmOrigin;
    public UnityEvent OnHarm;
    public bool disableOnHarm = true;
    private void FixedUpdate()
    {
        anyBellsRinging();
    }

    void anyBellsRinging()
    {
        for (int i = 0; i < EnemyBell.ringingBells.Count; i++)
        {
            EnemyBell bell = EnemyBell.ringingBells[i];
            if (Vector3.Distance(bell.transform.position, bellHarmOrigin.position) < bell.EffectReach)
            {
                OnHarm.Invoke();

                if (disableOnHarm)
                    enabled = false;
            }
        }
    }
}
