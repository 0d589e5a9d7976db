/*
 * A pooled falling drop that breaks on its first contact. It stops simulating, plays the break
 * clip and sound, and hands itself back to PrefabPool with a 0.5 s delay so the clip can play.
 */
using PowerTools;
using UnityEngine;
using DV.Utils;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(SimpleSpriteAnimator))]
public class Drop : MonoBehaviour {
    Rigidbody2D body;
    SimpleSpriteAnimator spriteAnimator;

    public AnimationClip breakClip;

    public FMODEvent breakSound;

    /// <summary>
    /// Awake runs before OnEnable, so body is set. Turning simulation back on lets a reused drop
    /// fall again after breaking.
    /// </summary>
    void OnEnable() {
        body.simulated = true;
    }
    
    void Awake() {
        body = GetComponent<Rigidbody2D>();
        spriteAnimator = GetComponent<SimpleSpriteAnimator>();
    }

    void OnCollisionEnter2D(Collision2D col) {
        body.simulated = false;
        spriteAnimator.PlayClip(breakClip);
        breakSound.Event.PlayOneShot(transform, breakSound.Params);

        // Recycle back
        PrefabPool.CollectPrefab(gameObject, 0.5f);
    }
}
