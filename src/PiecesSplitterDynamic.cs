/*
 * Breaks an object into prepared rigidbody pieces and throws them outward. Awake parks the pieces
 * with a chosen body type, can deactivate them, and stops simulation on a second list. A Split
 * call then runs one coroutine. That coroutine can shake the intact sprite and wait a random
 * delay. It then hides the sprite and launches every piece with an impulse away from awayFrom, or
 * from this transform, plus random spin. The splitted flag is set before any wait, so the sequence
 * runs at most once and later Split calls, including delayed ones, exit at once.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NaughtyAttributes;
using FMODUnity;


/// <summary>
/// A script to split a sprites into parts and apply explosion forces.
/// Useful for destroying breakable objects
/// </summary>
public class PiecesSplitterDynamic : MonoBehaviour
{
    #region Fields

    public SpriteRenderer splittedSprite;
    /// <summary>
    /// Bodies whose simulation Awake switches off; nothing in this class turns them back on.
    /// </summary>
    public List<Rigidbody2D> disableSimulationList = new List<Rigidbody2D>();
    public bool disablePiecesOnAwake = true;
    public RigidbodyType2D bodyTypeOnAwake = RigidbodyType2D.Static;

    [Space]
    public float simulationTime = 4;
    public float force = 4;

    [Button(typeof(PiecesSplitterDynamic), "GetOneAngle", ""), Range(0, 180)]
    public float forceAngleRange = 10;
    [Range(0, 300)]
    public float rotationForceRange = 100;
    [ShowIf(nameof(vibrateBeforeSplitting))]
    public float vibrationTime = 0.5f;
    [ShowIf(nameof(delaySplit)), MinMaxSlider(0, 10)]
    public Vector2 delaySplitRange = new Vector2(0, 1);

    /// <summary>
    /// Seconds after the split before this object deactivates; any negative value keeps it active.
    /// </summary>
    public float deactivateAfterSplit = -1;

    [Space]
    public List<Rigidbody2D> pieces = new List<Rigidbody2D>();

    public ParticleSystem splitParticles;
    public bool triggerVisualFeedback = false;
    public Transform awayFrom;

    [Space]
    public bool vibrateBeforeSplitting = false;
    public bool delaySplit = false;

    public UnityEvent OnSplitStart;
    public UnityEvent OnSplitDone;

    // Sounds
    [Header("Sounds")]
    public EventReference splitSoundEvent;

    public PlaySound splitSound;

    [Header("Pieces Rigidbody2D Setup")]
    public float gravityScale = 1;
    public float mass = 1;
    public PhysicsMaterial2D material;

    private bool splitted = false;

    #endregion Fields

    #region Methods

    /// <summary>
    /// Editor button that copies gravityScale, mass and material onto each non-null piece; it runs
    /// only when pressed, not at Awake or split time.
    /// </summary>
    [NaughtyAttributes.Button()]
    public void SetupPiecesRigidbodies()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            Rigidbody2D body = pieces[i];
            if (body != null)
            {
                body.gravityScale = gravityScale;
                body.mass = mass;
                body.sharedMaterial = material;
            }
        }
    }

    /// <summary>
    /// Parks the pieces before the first frame; with the Static default they do not fall while the
    /// object is still whole.
    /// </summary>
    void Awake()
    {
        splitted = false;
        for (int i = 0; i < pieces.Count; i++)
        {
            Rigidbody2D body = pieces[i];
            body.bodyType = bodyTypeOnAwake;
            if (disablePiecesOnAwake)
            {
                body.gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < disableSimulationList.Count; i++)
        {
            disableSimulationList[i].simulated = false;
        }
    }

    void OnDrawGizmos()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i] != null)
            {
                getPieceDirection(pieces[i].transform).draw((Vector2)pieces[i].transform.position, Color.blue);
            }
        }
    }

    /// <summary>
    /// Unit vector from the origin (awayFrom if set, else this transform) to the piece; a piece
    /// sitting exactly on the origin gets a zero vector and so no push.
    /// </summary>
    Vector2 getPieceDirection(Transform t)
    {
        return (t.position - (awayFrom != null ? awayFrom : transform).position).normalized;
    }

    /// <summary>
    /// Spreads the push: the base direction is turned by a random amount within plus or minus
    /// forceAngleRange, so with 10 each piece deviates by up to 10 either side.
    /// </summary>
    Vector2 getPieceRandomDirection(Transform t)
    {
        return getPieceDirection(t).Rotate(Random.Range(-this.forceAngleRange, this.forceAngleRange));
    }

    /// <summary>
    /// Editor preview that draws one random direction sample per piece in red, unlike OnDrawGizmos,
    /// which draws the unrotated direction in blue.
    /// </summary>
    public void GetOneAngle()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i] != null)
            {
                getPieceRandomDirection(pieces[i].transform).draw((Vector2)pieces[i].transform.position, Color.red, 1, 0.1f);
            }
        }
    }

    IEnumerator SplitCoroutine()
    {
        if(splitted) yield break;
        splitted = true;

        OnSplitStart.Invoke();

        if (vibrateBeforeSplitting && splittedSprite != null)
        {
            // The position is saved before the tween and written back after the wait, so the shake
            // cannot leave the sprite displaced.
            Vector3 pos = splittedSprite.transform.position;
            splittedSprite.transform.DOShakePosition(vibrationTime, 0.15f, 30);
            yield return new WaitForSeconds(vibrationTime);

            splittedSprite.transform.position = pos;
        }

        if (delaySplit)
        {
            // Float Random.Range picks a value inside delaySplitRange; the default (0, 1) waits up
            // to one second.
            yield return new WaitForSeconds(Random.Range(delaySplitRange.x, delaySplitRange.y));
        }

        if (splittedSprite != null)
        {
            // Only the renderer is switched off; the object stays active so this coroutine and a
            // later Hide keep running.
            splittedSprite.enabled = false;
        }

        for (int i = 0; i < pieces.Count; i++)
        {
            Rigidbody2D piece = pieces[i];
            // Pieces may have been deactivated in Awake, and an inactive body is not simulated, so
            // activation must come before the forces.
            piece.gameObject.SetActive(true);

            Vector2 pieceRandomDirection = getPieceRandomDirection(piece.transform);

            // Switching to Dynamic before the impulse matters, because forces on a Static body
            // have no effect.
            piece.bodyType = RigidbodyType2D.Dynamic;
            piece.simulated = true;
            piece.AddForce(pieceRandomDirection * this.force, ForceMode2D.Impulse);
            piece.AddTorque(Random.Range(-rotationForceRange, rotationForceRange));


            if (simulationTime > 0)
            {
                // After simulationTime seconds the piece fades over 0.35 s and then deactivates;
                // zero or a negative value keeps pieces visible indefinitely.
                piece.GetComponent<SpriteRenderer>().DOFade(0, 0.35f).SetDelay(simulationTime).SetEase(Ease.OutQuad).OnComplete(() =>
                {
                    piece.gameObject.SetActive(false);
                });
            }

            if(triggerVisualFeedback)
            {
                piece.GetComponent<HitVisualFeedback>()?.RunFeedback();
            }

            // Unparenting keeps pieces active if Hide later deactivates this object, which would
            // otherwise deactivate its children too.
            piece.transform.parent = null;
        }

        if (splitParticles != null)
        {
            splitParticles.Play();
        }

        if(deactivateAfterSplit >= 0)
        {
            StartCoroutine(Hide(deactivateAfterSplit));
        }

        OnSplitDone.Invoke();
        
        // Play fmod sound
        splitSoundEvent.PlayOneShot(transform);
    }

    [NaughtyAttributes.Button(enabledMode: EButtonEnableMode.Playmode)]
    public void Split()
    {
        StartCoroutine(SplitCoroutine());
    }

    /// <summary>
    /// Overrides the stored origin before splitting; the override stays for later direction queries
    /// and gizmos.
    /// </summary>
    public void Split(Transform awayFrom)
    {
        this.awayFrom = awayFrom;
        Split();
    }

    /// <summary>
    /// Schedules the split after delay seconds; if a split already happened, the later call exits
    /// at the guard.
    /// </summary>
    public void Split(float delay)
    {
        StartCoroutine(ExplodeIn(delay));
    }

    private IEnumerator ExplodeIn(float time)
    {
        yield return new WaitForSeconds(time);
        Split();
    }

    /// <summary>
    /// Used by deactivateAfterSplit; deactivating the object also stops its running coroutines.
    /// </summary>
    public IEnumerator Hide(float time)
    {
        yield return new WaitForSeconds(time);
        gameObject.SetActive(false);
    }

    #endregion Methods
}
