/*
 * Shows or hides a room's cover by fading a list of sprite and sprite-shape renderers and toggling
 * particle systems. Awake records each renderer's starting alpha by index. ExitRoom fades back to
 * those values, plays the particles and raises OnShown, while EnterRoom fades to zero, stops
 * emission and raises OnHiden. The one-argument wrappers pick the default fade time or an instant
 * change and also enter or exit the virtual camera. SkipFades turns every public method into a
 * no-op.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.U2D;

public class RoomCover : MonoBehaviour
{
    public List<Renderer> Sprites;
    public List<ParticleSystem> Particles;
    public VirtualCameraHandler VCamera;
    /// <summary>
    /// Filled in Awake in the same order as Sprites, so Sprites must be collected before Awake for
    /// the indexes to line up; renderers of other kinds record 1.
    /// </summary>
    private List<float> startAlpha;

    [Button(typeof(RoomCover), nameof(CollectChildRenderers), "Collect Child Renderers")]
    public float fadeTime = 0.75f;

    public UnityEvent OnHiden;
    public UnityEvent OnShown;

    [HideInInspector]
    public bool SkipFades;
    
    void Awake()
    {
        startAlpha = new List<float>(Sprites.Count);
        for (int i = 0; i < Sprites.Count; i++)
        {
            if (Sprites[i] is SpriteRenderer)
            {
                startAlpha.Add((Sprites[i] as SpriteRenderer).color.a);
            } 
            else if (Sprites[i] is SpriteShapeRenderer)
            {
                startAlpha.Add((Sprites[i] as SpriteShapeRenderer).color.a);
            }
            else
            {
                startAlpha.Add(1f);
            }
        }
    }

    public void CollectChildRenderers()
    {
        Sprites.Clear();
        GetComponentsInChildren(Sprites);
    }

    public void ExitRoom(float delay)
    {
        if (SkipFades)
            return;

        ExitRoom(-1, delay);

        if (VCamera != null)
        {
            VCamera.Exit();
        }
    }

    public void EnterRoom(float delay)
    {
        if (SkipFades)
            return;

        EnterRoom(-1, delay);

        if (VCamera != null)
        {
            VCamera.Enter();
        }
    }

    public void ExitRoomInstant(float delay)
    {
        if (SkipFades)
            return;

        ExitRoom(0, delay);

        if (VCamera != null)
        {
            VCamera.Exit();
        }
    }

    public void EnterRoomInstant(float delay)
    {
        if (SkipFades)
            return;

        EnterRoom(0, delay);
        
        if (VCamera != null)
        {
            VCamera.Enter();
        }
    }

    /// <summary>
    /// A call with one float argument resolves to the delay-only overload above, not to this one; a
    /// time of -1 falls back to fadeTime.
    /// </summary>
    public void ExitRoom(float time = -1, float delay = 0)
    {
        if (SkipFades)
            return;

        if (time < 0) time = fadeTime;
        for(int i = 0; i < Sprites.Count; i++)
        {
            // Killing existing tweens first keeps a fade in the opposite direction from running
            // alongside this one.
            Sprites[i].DOKill();

            if (Sprites[i] is SpriteRenderer)
            {
                SpriteRenderer spriteRenderer = (SpriteRenderer)Sprites[i];

                // A time of 0 sets the alpha at once, and the delay is then ignored.
                if (time == 0) { spriteRenderer.color = spriteRenderer.color.withAlpha(startAlpha[i]); }
                else spriteRenderer.DOFade(startAlpha[i], time).SetDelay(delay);
            } 
            else if (Sprites[i] is SpriteShapeRenderer)
            {
                SpriteShapeRenderer shape = (SpriteShapeRenderer)Sprites[i];

                if (time == 0) {shape.color = shape.color.withAlpha(startAlpha[i]); }
                else DOTween.To(()=> shape.color.a, (a) => {shape.color = shape.color.withAlpha(a); }, startAlpha[i], time).SetDelay(delay).SetTarget(shape);
            }
        }

        for (int i = 0; i < Particles.Count; i++)
        {
            Particles[i].Play();
        }
        
        OnShown.Invoke();
    }

    public void EnterRoom(float time = -1, float delay = 0)
    {
        if (SkipFades)
            return;

        if (time < 0) time = fadeTime;
        for (int i = 0; i < Sprites.Count; i++)
        {
            Sprites[i].DOKill();
            if (Sprites[i] is SpriteRenderer)
            {
                SpriteRenderer spriteRenderer = (SpriteRenderer)Sprites[i];

                if (time == 0) { spriteRenderer.color = spriteRenderer.color.withAlpha(0); }
                else spriteRenderer.DOFade(0, time).SetDelay(delay);
            }
            else if (Sprites[i] is SpriteShapeRenderer)
            {
                SpriteShapeRenderer shape = (SpriteShapeRenderer)Sprites[i];

                if (time == 0) { shape.color = shape.color.withAlpha(0); }
                else DOTween.To(() => shape.color.a, (a) => { shape.color = shape.color.withAlpha(a); }, 0, time).SetDelay(delay).SetTarget(shape);
            }
        }

        for (int i = 0; i < Particles.Count; i++)
        {
            // StopEmitting lets live particles finish rather than clearing them, and true includes
            // child systems.
            Particles[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        OnHiden.Invoke();
    }
}
