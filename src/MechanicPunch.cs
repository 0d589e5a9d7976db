/*
 * Plays a DOTween punch on this transform, either in position or in rotation, scaled by punchScale
 * and aimed by direction, and plays punchParticles if one is set. Both methods show as inspector
 * buttons that are enabled only in play mode.
 */
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

public class MechanicPunch : MonoBehaviour
{
    #region INSPECTOR

    public enum Direction
    {
        Horizontal,
        Vertical
    }
    public Direction direction = Direction.Vertical;

    [Range(-10f,10f)]
    public float punchScale = 1f;

    [Range(0f, 5f)]
    public float punchDuration = 0.25f;

    public ParticleSystem punchParticles;

    #endregion

    private void Awake()
    {
    }

    [NaughtyAttributes.Button(null, EButtonEnableMode.Playmode)]
    public void PunchPosition()
    {
        var dir = Vector3.zero;
        switch(direction)
        {
            case Direction.Horizontal:
                dir = Vector3.right;
                break;
            case Direction.Vertical:
            default:
                dir = Vector3.up;
                break;
        }

        // Amplitude is 0.1 × punchScale units, so punchScale 1 moves the transform 0.1 units and a
        // negative scale punches the opposite way. It uses 15 vibrations and elasticity 0.5.
        transform.DOPunchPosition(dir * 0.1f * punchScale, punchDuration, 15, 0.5f, false)
            .SetRelative()
            .SetEase(Ease.Linear);
        if (punchParticles != null)
        {
            punchParticles.Play();
        }


    }

    [NaughtyAttributes.Button(null, EButtonEnableMode.Playmode)]
    public void PunchRotation()
    {
        var dir = Vector3.zero;
        switch (direction)
        {
            case Direction.Horizontal:
                dir = new Vector3(0f,0f,1f);
                break;
            case Direction.Vertical:
            default:
                dir = new Vector3(0f, 0f, -1f);
                break;
        }

        // Rotates 2.3° × punchScale around z, with the sign set by direction, over a fixed 0.25 s
        // instead of punchDuration.
        transform.DOPunchRotation(dir*2.3f * punchScale, 0.25f, 15, 0.5f)
            .SetRelative()
            .SetEase(Ease.Linear);
        if (punchParticles != null)
        {
            punchParticles.Play();
        }
    }
}
