/*
 * Spawns a particle effect when an animation event arrives, choosing the effect settings by the
 * event's string or int parameter. The effect comes either from a prefab pool or from a fixed
 * ParticleSystem. It is parented to the actor's ground object or detached, placed at the event
 * transform, mirrored to the actor's facing, tilted to the ground slope, offset and restarted.
 * Pooled instances are then handed back to the pool with a delay.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using DV.Events;
using System.Collections.Generic;
using DV.Utils;

public class CharacterAnimationEffect : MonoBehaviour
{
    [System.Serializable]
    public class CharacterAnimationEffectParameters
    {
        public string reference;
        public Transform eventPosition;
        public PrefabPoolReference effectPool;
        public ParticleSystem effectParticles;

        public bool leaveCurrentParent;
        public bool groundedOnly;

        public Vector3 offset= Vector3.zero;
        public float claimDelay=2f;
        public bool inheritScale=true;
        public float scaleMultiplier=1f;
        public bool inheritRotation=true;
        public bool setAsGroundChild = true;
    }

    public AnimationGameEvent animationEvent;
    public CharacterActor actor; // Reference to the character actor

    public List<CharacterAnimationEffectParameters> Effects;

    public bool debug;
    private Dictionary<string,CharacterAnimationEffectParameters> effectsPool;

    void Awake()
    {
        // Keyed by reference; a repeated reference keeps the later entry.
        effectsPool = new Dictionary<string, CharacterAnimationEffectParameters>();
        for (int i = 0; i < Effects.Count; i++)
        {
            effectsPool[Effects[i].reference] = Effects[i];
        }

        animationEvent.AddListener(this.gameObject, OnAnimEvent);
    }

    private bool OnAnimEvent(Context ctx, AnimationEvent e)
    {
        CharacterAnimationEffectParameters p;

        // An empty string selects by position in Effects; otherwise the string selects by
        // reference.
        if (string.IsNullOrEmpty(e.stringParameter))
        {
            p = Effects[e.intParameter];
        }
        else
        {
            p= effectsPool[e.stringParameter];
        }

        if (debug)
            Debug.Log("Got Event: " + e.stringParameter+" - "+p);

        // Returns before spawning anything when the effect is ground-only and the actor is
        // airborne.
        if (p.groundedOnly && actor!=null && !actor.IsGrounded)
        {
            return true;
        }

        PrefabPool pool = null;
        ParticleSystem effect = null;
        if (p.effectPool != null)
        {
            pool = p.effectPool.getPrefabPool();
            effect = pool.GetPrefab<ParticleSystem>(true);
        }
        else
        {
            effect = p.effectParticles;
        }

        // Stays null unless the effect is parented to the ground, and it decides which scale the
        // offset is divided by below.
        Transform ground = null;
        if (actor != null && p.setAsGroundChild&&actor.GroundObject)
        {
            effect.transform.SetParent(actor.GroundObject.transform, false);
            ground = actor.GroundObject.transform;
        }
        else if (!p.leaveCurrentParent)
        {
            effect.transform.SetParent(null, false);
        }

        effect.transform.position = p.eventPosition.transform.position;

        Vector3 s = effect.transform.localScale;
        // The x scale keeps its size times scaleMultiplier and takes its sign from facing: a
        // localScale.x of -2, a multiplier of 1.5 and facing left give -3.
        if (actor != null && p.inheritScale)
        {
            float scale = Mathf.Abs(s.x);
            effect.transform.localScale = new Vector3((actor.Forward.x > 0 ? scale : -scale) * p.scaleMultiplier, s.y, s.z);
        }
        else
        {
            effect.transform.localScale = new Vector3(Mathf.Abs(s.x)*p.scaleMultiplier, s.y, s.z);
        }

        if (actor != null && p.inheritRotation)
        {
            // Rotates about z by the signed angle from the actor's up to the ground normal, so the
            // effect lies along a slope.
            effect.transform.rotation = Quaternion.Euler(0, 0, Vector3.SignedAngle(actor.Up, actor.GroundStableNormal, Vector3.forward));
        }
        else
        {
            effect.transform.rotation = Quaternion.identity;  // Reset to world space rotation
        }

        Vector3 offset;

        if (actor == null)
        {
            offset = new Vector3(p.scaleMultiplier * p.offset.x, p.offset.y, p.offset.z);
        }
        else
        {
            // The x offset mirrors with facing, matching the scale flip above.
            offset = new Vector3((actor.Forward.x > 0 ? 1 : -1) *p.scaleMultiplier * p.offset.x, p.offset.y, p.offset.z);
        }


        if (ground != null)
        {
            s = ground.transform.localScale;
        }
        else
        {
            s = Vector3.one;
        }

        // localPosition is in the parent's space, so each offset axis is divided by the ground's
        // scale: with a ground scale x of 2, an offset x of 1 adds 0.5, which is still 1 in world
        // units.
        effect.transform.localPosition += new Vector3(offset.x / Mathf.Abs(s.x), offset.y / Mathf.Abs(s.y), offset.z / Mathf.Abs(s.z));


        // Play the particle effect
        effect.Stop();
        effect.Play();

        // Only pooled instances are claimed, with the effect's claimDelay.
        if (pool != null)
            pool.Claim(effect.gameObject, p.claimDelay);

        return true;
    }
}
