/*
 * Breaks a sprite into pre-placed piece objects that fly outward. Awake can hide the pieces.
 * Split, immediately or after a delay, runs a one-time coroutine that can shake the sprite and
 * wait a random delay before hiding it. It then activates each piece, detaches it and tweens it
 * with DOTween away from awayFrom (or this object), turned by a random angle within ±angleRange,
 * and can fade it. Particles, an optional deactivation timer and the start/done events frame the
 * sequence, and editor helpers draw piece directions as gizmos and apply sprite sorting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using NaughtyAttributes;

public class PiecesSplitterAnimated : MonoBehaviour
{
    public bool disablePiecesOnAwake = true;

    [Space]
    public float movementTime = 2f;
    public float distance = 1;

    public bool fadeOut = true;

    [ButtonAttribute(typeof(PiecesSplitterAnimated), nameof(GetOneAngle), "")]
    [Range(0f, 180f)]
    public float angleRange = 10f;
    
    [Space]
    public float deactivateAfterSplit = -1;

    [ShowIf("vibrateBeforeSplitting")]
    public float vibrationTime = 0.5f;

    [ShowIf("delaySplit")]
    [MinMaxSlider(0, 10)]
    public Vector2 delaySplitRange = new Vector2(0, 1);

    [Header("Pieces Sprites Setup")]
    [SortingLayer]
    public int spriteLayer;
    public int spriteLayerOrder;

    [NaughtyAttributes.Button]
    public void SetupPiecesSprites()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].GetComponent<SpriteRenderer>().sortingLayerID = spriteLayer;
            pieces[i].GetComponent<SpriteRenderer>().sortingOrder = spriteLayerOrder;
        }
    }


    public SpriteRenderer splittedSprite;

    [Space]
    public List<GameObject> pieces;

    public ParticleSystem splitParticles;

    public Ease easing;

    public Transform awayFrom;

    public bool vibrateBeforeSplitting;

    public bool delaySplit;

    public UnityEvent OnSplitDone;
    public UnityEvent OnSplitStart;

    /// <summary>
    /// Only the first split runs; later Split calls, including delayed ones, return at once.
    /// </summary>
    private bool splitted;

    void Awake() {
        splitted = false;
        
        for (int i = 0; i < pieces.Count; i++) {
            GameObject g = pieces[i];
            if (disablePiecesOnAwake)
                g.SetActive(false);
        }
    }

    void OnDrawGizmos() {
        for (int i = 0; i < pieces.Count; i++) {
            if (pieces[i] != null)
                UnityExtensions.draw(getPieceDirection(pieces[i].transform), pieces[i].transform.position, Color.blue, distance);
        }
    }

   Vector2 getPieceDirection(Transform t) {
        var away = awayFrom == null ? transform : awayFrom;
        // Points from the centre to the piece in 2D, since the z part is dropped; a piece exactly
        // at the centre gets a zero direction.
        return (t.position - away.position).normalized;
   }

   
    Vector2 getPieceRandomDirection(Transform t) {
        var dir = getPieceDirection(t);
        // The base direction is passed to Rotate with a uniform random value between -angleRange
        // and angleRange.
        var newDir = dir.Rotate(Random.Range(-angleRange, angleRange));
        return newDir;
   }

    /// <summary>
    /// Draws one random sample per piece in red, as a preview of the spread set by angleRange.
    /// </summary>
    public void GetOneAngle() {
        for (int i = 0; i < pieces.Count; i++) {
            if (pieces[i] != null)
                UnityExtensions.draw(getPieceRandomDirection(pieces[i].transform), pieces[i].transform.position, Color.red, distance, 0.2f);
        }        
    }

    IEnumerator SplitCoroutine() {
        if (splitted)
            yield break;

        splitted = true;
        OnSplitStart.Invoke();

        if (vibrateBeforeSplitting && splittedSprite != null) {
            // The shake offsets the sprite, so its position is saved here and restored afterwards.
            var pos = splittedSprite.transform.position;
            splittedSprite.transform.DOShakePosition(vibrationTime, 0.15f);
            yield return new WaitForSeconds(vibrationTime);
            splittedSprite.transform.position = pos;
        }
       
        if (delaySplit)
            yield return new WaitForSeconds(Random.Range(delaySplitRange.x, delaySplitRange.y));

        if (splittedSprite != null)
            splittedSprite.enabled = false;

        for (int i = 0; i < pieces.Count; i++) {
            GameObject g = pieces[i];
            g.SetActive(true);

            var d = getPieceRandomDirection(g.transform);
            // Kills tweens already on the piece, so the new move does not run against an old one.
            g.transform.DOKill();
            // Target is the 2D position plus direction × distance, with z set to 0 by the cast.
            // Example: a piece at (1, 0) with the centre at the origin, distance 1 and no rotation
            // moves to (2, 0).
            g.transform.DOMove((Vector3)((Vector2)g.transform.position + d * distance), movementTime).SetEase(easing);
            if (fadeOut)
                g.GetComponent<SpriteRenderer>().DOFade(0f, movementTime * 0.8f).SetEase(Ease.OutQuad);
            // Detached, keeping its world position, so Hide deactivating this object does not hide
            // the pieces.
            g.transform.parent = null;
        }

        if (splitParticles != null)
            splitParticles.Play();

        if (deactivateAfterSplit >= 0)
            StartCoroutine(Hide(deactivateAfterSplit));
        
        // Fires as soon as the tweens start, not when they finish.
        OnSplitDone.Invoke();
    }

    [NaughtyAttributes.Button(null, NaughtyAttributes.EButtonEnableMode.Playmode)]
    public void Split() {
        // The coroutine runs on this component, so deactivating the GameObject before it ends
        // stops the split midway.
        StartCoroutine(SplitCoroutine());
    }

    public void Split(float delay) {
        StartCoroutine(ExplodeIn(delay));
    }

    IEnumerator ExplodeIn(float time) {
        yield return new WaitForSeconds(time);
        Split();
    }


    public IEnumerator Hide(float time) {
        yield return new WaitForSeconds(time);
        // Deactivates this object only; pieces are already detached by then.
        gameObject.SetActive(false);
    }

}
