/*
 * Obstacle that loses each hit's damage from its health and dies at zero. Every hit raises the hit
 * freeze and runs the visual feedback. Die invokes OnDead, raises EnemyDeadEvent if one is
 * assigned, and turns off the harm detector.
 */
using DG.Tweening;
using DV.Events;
using UnityEngine;
using UnityEngine.Events;

public class MultiHitObstacle : MonoBehaviour
{
    public float health = 3f;

    public enum State
    {
        Idle,
        RecievingHit,
        Dead
    }

    public UnityEvent OnDead;

    #region INSPECTOR

    [Header("References")]
    public GameObjectGameEvent EnemyDeadEvent;
    public TimeBubblePack DieTimeBubbles;
    public SpriteRenderer sprite;
    public HarmDetector harmDetector;
    public ShakeTransform shaker;
    public FloatGameEvent HitFreeze;
    public HitVisualFeedback hitVisualFeedback;
    #endregion

    #region UNITY METHODS

    protected void Awake()
    {
    }

    private void OnEnable()
    {
        harmDetector.onHarmed += onHarmed;
    }

    private void OnDisable()
    {
        harmDetector.onHarmed -= onHarmed;
    }

    #endregion

    #region COLLISION DETECTION
    void onHarmed(Harm2D harm, HarmDetector detector)
    {
        health -= harm.Damage;
        // Clamps health at zero, so health 1 hit for 3 damage becomes 0, not -2.
        health = Mathf.Max(health, 0);

        HitFreeze.Raise(this);

        hitVisualFeedback.RunFeedback();

        if (health <= 0f)
        {
            Die();

            // Time bubbles are triggered after Die, and only on the hit that kills.
            if (DieTimeBubbles != null && harm.TimeDestination != null)
            {
                DieTimeBubbles.Trigger(harm.TimeDestination, transform, this, Vector3.zero);
            }

        }

    }

    public void Die()
    {
        OnDead.Invoke();

        if (EnemyDeadEvent != null)
        {
            EnemyDeadEvent.Raise(this, gameObject);
        }
        harmDetector.active = false;
    }

    #endregion
}
