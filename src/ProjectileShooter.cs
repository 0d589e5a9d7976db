/*
 * Fires pooled projectiles from a list of origin transforms: from all of them, chosen indexes, a
 * random one, the first N, or a timed burst. Every path goes through ShootFrom. ShootFrom takes a
 * Projectile from the pool fetched in Start, copies the origin's pose and optionally its scale,
 * sets speed and height tracking, then calls Shoot. Inactive origins are skipped, but OnShoot is
 * still invoked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DV.Utils;
using UnityEngine;
using UnityEngine.Events;

public class ProjectileShooter : MonoBehaviour
{
    public List<Transform> Origins;
    public float SpeedMultiplier = 1f;
    public PrefabPoolReference ProjectilePool;

    public bool setOriginScale;
    public Transform localYProjectilesTo;
    private PrefabPool pool;

    public UnityEvent OnShoot;

    private void Start()
    {
        // The pool is looked up here, so shooting before Start has run finds no pool.
        pool = ProjectilePool.getPrefabPool();
    }

    public void Shoot()
    {
        for(int i = 0; i < Origins.Count; i++)
        {
            ShootFrom(Origins[i]);
        }
        OnShoot.Invoke();
    }

    public void ShootIndexes(params int[] indexes)
    {
        for(int i = 0; i < indexes.Length; i++)
        {
            ShootFrom(Origins[indexes[i]]);
        }
        OnShoot.Invoke();
    }

    public void MultiShoot()
    {
        StartCoroutine(MultiShootCoroutine());
    }

    public void ShootDelayed(float delay)
    {
        StartCoroutine(ShootCoroutine(delay));
    }

    private IEnumerator MultiShootCoroutine()
    {
        Transform last = null;
        // The burst fires four projectiles from the first origin, 0.03 s apart, after a 0.1 s
        // wait.
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < 4; i++)
        {
            var trans = ShootFrom(Origins[0]);
            OnShoot.Invoke();

            if(i > 0 && trans != null && last != null)
            {
                // Each later shot is moved 0.5 units behind the previous one along that one's up
                // axis; a previous shot at (0,0) facing (0,1) puts this one at (0,-0.5).
                trans.position = last.position - last.up * 0.5f;
            }
            last = trans;

            yield return new WaitForSeconds(0.03f);

        }


    }
    private IEnumerator ShootCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        Shoot();
    }


    public void ShootMultiplied(float mult)
    {
        for (int i = 0; i < Origins.Count; i++)
        {
            ShootFrom(Origins[i], mult);
        }
        OnShoot.Invoke();
    }

    public void ShootRandom()
    {
        ShootFrom(Origins[UnityEngine.Random.Range(0, Origins.Count)]);
        OnShoot.Invoke();
    }

    public Transform ShootRandomTransform()
    {
        var trans= ShootFrom(Origins[UnityEngine.Random.Range(0, Origins.Count)]);
        OnShoot.Invoke();
        return trans;
    }

    private Transform ShootFrom(Transform origin, float mult = -1f)
    {
        // Returning null lets callers such as the burst tell that no projectile was fired.
        if(!origin.gameObject.activeInHierarchy)
        {
            return null;
        }

        var projectile = pool.GetPrefab<Projectile>();
        // A negative mult means no override; the default -1 selects SpeedMultiplier, while 0 would
        // freeze the projectile.
        projectile.speedMultiplier = mult >= 0f ? mult : SpeedMultiplier;
        if (setOriginScale)
        {
            projectile.transform.localScale = origin.localScale;
        }

        projectile.transform.SetPositionAndRotation(origin.position, origin.rotation);
        // Runs after positioning because SetYOffset measures the gap from the projectile's new
        // height; a null target turns tracking off.
        projectile.SetYOffset(localYProjectilesTo);
        projectile.Shoot();

        return projectile.transform;
    }

    public void ShootSome(int count)
    {
        // A negative count means every origin; larger counts are clamped, so 5 with 3 origins
        // fires 3.
        if(count < 0)
        {
            count = Origins.Count;
        }

        count = Mathf.Min(count, Origins.Count);
        for (int i = 0; i < count; i++)
        {
            ShootFrom(Origins[i]);
        }
        OnShoot.Invoke();
    }
}
