/*
 * Runs one blade hazard: an indicator of back sprites, particles and a looping sound shows normal,
 * anticipation or attack color, while the attack fires the projectile shooter, pokes the blade out
 * and back, or slides it with a speed-based tween. Public methods start coroutines that time each
 * phase, and the counters moveIndex and lastReturnIndex act as tokens so an older coroutine does
 * not reset the indicator after a newer action began. Awake can borrow indicator parts from other
 * shooters and saves an anchor that restores the blade's pose on enable. The static referenceX
 * feeds a comparer ordering shooters by horizontal distance.
 */
using DG.Tweening;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static BladeShooter;
using UnityEngine.Rendering;

public class BladeShooter : MonoBehaviour, IComparer<BladeShooter>
{
    public SpriteRenderer back;
    public SpriteRenderer backExtra;
    public ProjectileShooter shooter;
    public Transform pokeBlade;
    public Collider2D HarmCollider;
    public ParticleSystem anticipationParticles;
    public ParticleSystem anticipationParticlesExtra;
    public SpriteRenderer bladeReanderer;
    public Color normalColor = Color.black;
    public Color anticipationColor = Color.white;
    public Color attackColor = Color.red;
    public BladeType currentBlade;
    public bool enableSounds = true;
    /// <summary>
    /// Shooters whose back sprite and anticipation particles this one takes over in Awake, read in
    /// pairs.
    /// </summary>
    public List<BladeShooter> getBackFrom;


    public bool allowSkipSounds;

    public EventReference anticipationSound;
    public Transform soundSource;
    FMODEventPlayer soundPlayer;

    Transform originalTransform;
    int moveIndex;
    int lastReturnIndex;

    protected void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
        soundPlayer.allowSkipSounds = allowSkipSounds;
        // Steps two entries at a time and overwrites on every pair, so the last pair wins; with
        // three entries, back comes from entry 2 while backExtra keeps entry 1's. An empty list
        // keeps the assigned fields.
        for (int i = 0; i < getBackFrom.Count; i += 2)
        {
            back = getBackFrom[i].back;
            anticipationParticles = getBackFrom[i].anticipationParticles;
            if(i + 1 < getBackFrom.Count)
            {
                backExtra = getBackFrom[i+1].back;
                anticipationParticlesExtra = getBackFrom[i+1].anticipationParticles;
            }
        }
        // Runs after the sound player is added because IndleIndicator stops the sound through it.
        IndleIndicator();
        // The anchor shares the blade's parent and copies its world pose and local scale, so
        // OnEnable can undo any offset left by relative moves before the object was disabled.
        originalTransform = new GameObject("Blade Anchor").transform;
        originalTransform.parent = pokeBlade.parent;
        originalTransform.SetPositionAndRotation(pokeBlade.transform.position,pokeBlade.transform.rotation);
        originalTransform.localScale = pokeBlade.transform.localScale;
    }

    protected void OnEnable()
    {
        pokeBlade.transform.localScale = originalTransform.localScale;
        pokeBlade.transform.SetPositionAndRotation(originalTransform.position, originalTransform.rotation);
    }

    protected void OnDisable()
    {
        IndleIndicator();
    }

    public void SetBlade(BladeType blade)
    {
        currentBlade = blade;
        // Picks one sprite uniformly; the int overload of Random.Range excludes its upper bound.
        bladeReanderer.sprite = currentBlade.options[UnityEngine.Random.Range(0, currentBlade.options.Count)];
        if (currentBlade.canFlipArbitrarely)
        {
            bladeReanderer.flipX  = UnityEngine.Random.value > 0.5f;
        }
    }

    public void SetFacing(bool right)
    {
        bladeReanderer.flipX = right;
    }

    public void Shoot(float anticipation)
    {
        StartCoroutine(ShootCoroutine(anticipation));
    }
    public void Poke(float anticipation, float size, float speed)
    {
        StartCoroutine(PokeCoroutine(anticipation, size, speed));
    }

    public void Anticipate()
    {
        // Bumping the token makes a pending Return from an earlier attack skip its reset, so it
        // won't clear this new anticipation.
        lastReturnIndex++;
        if (enableSounds)
            soundPlayer.Play(anticipationSound, soundSource);
        if (back != null)
            back.color = anticipationColor;
        if (backExtra != null)
            backExtra.color = anticipationColor;
        if (anticipationParticles != null)
            anticipationParticles.Play();
        if (anticipationParticlesExtra != null)
            anticipationParticlesExtra.Play();
    }

    public void IndleIndicator()
    {
        if (enableSounds)
            soundPlayer.Stop(anticipationSound);
        if (back != null)
            back.color = normalColor;
        if (backExtra != null)
            backExtra.color = normalColor;
        if (anticipationParticles != null)
            anticipationParticles.Stop();
        if (anticipationParticlesExtra != null)
            anticipationParticlesExtra.Stop();
    }

    public void AttackIndicator()
    {
        if (enableSounds)
            soundPlayer.Stop(anticipationSound);
        if (back != null)
            back.color = attackColor;
        if (backExtra != null)
            backExtra.color = attackColor;
        if (anticipationParticles != null)
            anticipationParticles.Stop();
        if (anticipationParticlesExtra != null)
            anticipationParticlesExtra.Stop();
    }

    public void RemoveAnticipation()
    {
        IndleIndicator();
    }

    public void Hide(float size)
    {
        // A zero-duration relative tween pushes the blade by size at once, and the collider is
        // switched off.
        pokeBlade.DOLocalMoveY(size, 0).SetRelative(true);
        if(HarmCollider!=null)
            HarmCollider.enabled = false;
    }
    public IEnumerator Show(float size)
    {
        if (enableSounds)
            FMODExtensions.PlayOneShot(currentBlade.pokeSound, soundSource);
        pokeBlade.DOLocalMoveY(size, 0.5f).SetRelative(true);
        // The collider is enabled only after the 0.5 s slide, so the blade harms only once fully
        // out; being an IEnumerator, this runs only when started as a coroutine.
        yield return new WaitForSeconds(0.5f);
        if (HarmCollider != null)
            HarmCollider.enabled = true;
    }

    public void ShootAnticipated(float anticipation)
    {
        StartCoroutine(AnticipateShootCoroutine(anticipation));
    }

    IEnumerator AnticipateShootCoroutine(float anticipation)
    {
        Anticipate();
        yield return new WaitForSeconds(anticipation);
        Shoot();
    }

    public void Shoot()
    {
        AttackIndicator();
        shooter.Shoot();
        StartCoroutine(Return());
    }

    public void Poke(float size = 4.2f, float speed = 1)
    {
        AttackIndicator();
        // PokeInOutCoroutine and Return run side by side, so Return's 0.5 s timer starts with the
        // poke, not after it.
        StartCoroutine(PokeInOutCoroutine(size, speed));
        StartCoroutine(Return());
    }

    IEnumerator PokeInOutCoroutine(float size, float speed)
    {
        if (enableSounds)
            FMODExtensions.PlayOneShot(currentBlade.pokeSound, soundSource);
        pokeBlade.DOLocalMoveY(size, 0.225f*(1f/speed)).SetRelative(true);
        // Waits slightly longer than the out tween (0.23 vs 0.225, both divided by speed) before
        // pulling back by the same amount; at speed 2 the blade goes out in 0.1125 s, waits 0.115
        // s and returns in 0.075 s.
        yield return new WaitForSeconds(0.23f * (1f / speed));
        RemoveAnticipation();
        pokeBlade.DOLocalMoveY(-size, 0.15f * (1f / speed)).SetRelative(true);
    }

    public static float referenceX;
    public void Move(float size = 9, float speed = 1, Ease ease = Ease.Linear)
    {
        StartCoroutine(MoveCoroutine(size, speed, ease));
    }

    /// <summary>
    /// Explicit interface implementation, reached only through an IComparer&lt;BladeShooter&gt;
    /// reference; orders by absolute distance to referenceX, e.g. referenceX 0 with x at -3 and y
    /// at 2 compares 3 to 2, so y sorts first.
    /// </summary>
    int IComparer<BladeShooter>.Compare(BladeShooter x, BladeShooter y)
    {
        return Mathf.Abs(referenceX-x.transform.position.x).CompareTo(Mathf.Abs(referenceX - y.transform.position.x));
    }

    IEnumerator MoveCoroutine(float size = 9, float speed = 1, Ease ease = Ease.Linear)
    {
        moveIndex++;
        int currentIndex = moveIndex;
        AttackIndicator();
        // Stops any earlier blade tween so successive slides don't stack.
        pokeBlade.DOKill();
        if (enableSounds)
            soundPlayer.Play(currentBlade.pokeSound, soundSource,false,new FMODEvent.ParamReferece[] {
                new FMODEvent.ParamReferece() { 
                    // The sign of size tells the sound which way the blade travels.
                    Name = "SwordDirection",
                    ValueFloat = Mathf.Sign(size)
                } });
        // Speed-based means speed is units per second, so the wait below matches the tween length:
        // size 9 at speed 3 takes 3 s.
        pokeBlade.DOLocalMoveY(size, speed).SetEase(ease).SetSpeedBased(true).SetRelative(true);
        yield return new WaitForSeconds(Mathf.Abs(size) / speed);
        if (enableSounds)
            soundPlayer.Stop(currentBlade.pokeSound);
        // Only the most recent move resets the indicator; an older one finishing late leaves it
        // alone.
        if (currentIndex == moveIndex)
            IndleIndicator();
    }

    public void PokeDash(float size = 4.2f)
    {
        AttackIndicator();
        StartCoroutine(PokeInOutDash(size));
        StartCoroutine(Return());
    }

    IEnumerator PokeInOutDash(float size)
    {
        if (enableSounds)
            FMODExtensions.PlayOneShot(currentBlade.pokeSound, soundSource);
        // Quick thrust out in 0.05 s, held until 0.1 s, then back over 0.15 s.
        pokeBlade.DOLocalMoveY(size, 0.05f).SetRelative(true);
        yield return new WaitForSeconds(0.1f);
        pokeBlade.DOLocalMoveY(-size, 0.15f).SetRelative(true);
    }

    IEnumerator PokeCoroutine(float anticipation, float size, float speed)
    {
        Anticipate();
        yield return new WaitForSeconds(anticipation);
        AttackIndicator();
        // Yielding a nested enumerator runs it to completion inside this coroutine before Return
        // starts.
        yield return PokeInOutCoroutine(size, speed);
        yield return Return();
    }

    IEnumerator ShootCoroutine(float anticipation)
    {
        Anticipate();
        yield return new WaitForSeconds(anticipation);
        AttackIndicator();
        shooter.Shoot();
        yield return Return();
    }

    IEnumerator Return()
    {
        lastReturnIndex++;
        int index = lastReturnIndex;
        // Half-second grace before the indicator clears; a later Return or Anticipate changes the
        // token and cancels this reset.
        yield return new WaitForSeconds(0.5f);
        if (index == lastReturnIndex)
            RemoveAnticipation();
    }
}
