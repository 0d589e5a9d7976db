/*
 * A serialized edge between AI behaviours. After a delay it tests its condition against entity at
 * a limited rate, and a pass means the machine may move to destination.
 */
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;

[System.Serializable]
public class AIBehaviourTransition
{
    public bool muted;
    public Object entity;
    public AICondition condition;
    public CharacterAIBehaviour destination;
    public bool destinationIsPrevBehaviour;
    public float delayChecking;

    float timeInState = 0f;
    float timeSinceUpdate = 0f;

    [Range(1, 60)]
    public float updateFPS = 60;

    CharacterAIBehaviour origin;

    public virtual void EnterIn(CharacterAIBehaviour origin)
    {
        timeInState = 0;
        // Starts the update timer at a random phase within one interval, so transitions entered on
        // the same frame do not all test on the same frames.
        timeSinceUpdate = Random.value * (1f / updateFPS);
        this.origin = origin;
    }

    public bool Pass(float dt)
    {
        bool isPass = false;
        // No test happens until delayChecking seconds have gone by since EnterIn.
        if (timeInState < delayChecking)
        {
            timeInState += dt;
            return false;
        }

        if (muted)
        {
            return isPass;
        }

        // With updateFPS 10, the condition is tested at most once every 0.1 s, and Pass returns
        // false between tests. A null condition passes on every test.
        if (timeSinceUpdate >= 1f / updateFPS)
        {
            if (condition == null)
            {
                isPass = true;
            }
            else
            {
                isPass = condition.Pass(entity, origin, timeInState);
            }
            timeSinceUpdate = 0f;
        }
        timeSinceUpdate += dt;
        timeInState += dt;

        return isPass;
    }
}
