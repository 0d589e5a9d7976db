/*
 * Provides parameterless hooks for inspector events that report either game ending by actor name,
 * or the scene finishing at this object's position.
 */
using UnityEngine;
using Unity.Services.Analytics;

public class AnalyticsTrigger : MonoBehaviour
{
    public void TriggerAntarFinished()
    {
        AnalyticsManager.RecordGameFinished("Antar");
    }
    public void TriggerSaviorFinished()
    {
        AnalyticsManager.RecordGameFinished("Savior");
    }
    public void TriggerSceneFinished()
    {
        AnalyticsManager.RecordSceneFinished(transform.position);
    }
}
