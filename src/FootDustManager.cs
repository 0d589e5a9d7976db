/*
 * Spawns pooled foot-dust particles where an animation event fires, but only while the actor
 * stands on a ground object.
 */
using DV.Events;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

public class FootDustManager : MonoBehaviour
{
    public AnimationGameEvent footDustEvent;
    public Transform eventPosition;
    public CharacterActor actor;
    public PrefabPoolReference Dust;

    private void Awake()
    {
        footDustEvent.AddListener(gameObject, OnFootDust);
    }

    private bool OnFootDust(Context ctx, AnimationEvent e)
    {
        if (actor.GroundObject != null)
        {
            PrefabPool pool = Dust.getPrefabPool();
            ParticleSystem dust = pool.GetPrefab<ParticleSystem>(true);

            // Parenting to the ground object makes the dust move with it.
            dust.transform.SetParent(actor.GroundObject.transform, false);
            dust.transform.position = eventPosition.position;

            Vector3 scale = dust.transform.localScale;
            // Using the absolute width keeps the mirroring from flipping back when a pooled system
            // is reused.
            float width = Mathf.Abs(scale.x);
            dust.transform.localScale = new Vector3(actor.Forward.x > 0 ? width : -width, scale.y, scale.z);
            // Tilts the dust by the signed angle from the actor's up to the ground normal; flat
            // ground gives 0.
            dust.transform.rotation = Quaternion.Euler(0, 0, Vector3.SignedAngle(actor.Up, actor.GroundStableNormal, Vector3.forward));

            // Stopping first restarts a reused system from the beginning.
            dust.Stop();
            dust.Play();
            pool.Claim(dust.gameObject, 2f);
        }
        return true;
    }
}
