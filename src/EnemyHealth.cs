/*
 * Holds an enemy's health as a float. Harm subtracts damage and invokes OnDeath whenever the
 * result is zero or below.
 */
using DG.Tweening;
using DV.Sets;
using UnityEngine;
using UnityEngine.Events;


[AddComponentMenu("Character/EnemyHealth")]
public class EnemyHealth : MonoBehaviour
{
    public float health = 5.0f;

    public bool isDead
    {
        get
        {
            return health <= 0.0f;
        }
    }
    public UnityEvent OnDeath;

    public void Harm(float damage)
    {
        health -= damage;
        if (health <= 0.0f)//die
        {
            OnDeath.Invoke();
        }
    }

    public bool DiesWithHarm(float damage)
    {
        // Example: health 2 and damage 2 returns true.
        return health <= damage;
    }
}
