/*
 * Breaks one shell piece per Hit, working backward from the end of the list and playing break
 * particles at each piece. Restore re-enables every piece and fades it in from transparent over
 * half a second.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DV.Utils;

public class JimShell : MonoBehaviour
{
    public List<SpriteRenderer> pieces;
    /// <summary>
    /// The count is fixed at 10 whatever the list length. The first Hit hides pieces[9] and the
    /// tenth hides pieces[0].
    /// </summary>
    int piecesLeft = 10;
    public ParticleSystem BreakParticles;
    public MechanicPunch punchOnHit;
    public HitVisualFeedback feedback;

    public void Hit()
    {
        punchOnHit.PunchPosition();
        feedback.RunFeedback();

        // Once every piece is gone, hits still punch and show feedback but break nothing.
        if (piecesLeft <= 0)
        {
            return;
        }

        BreakParticles.transform.position = pieces[piecesLeft - 1].transform.position;
        BreakParticles.Play();
        pieces[piecesLeft - 1].enabled = false;
        piecesLeft -= 1;
    }

    public void Restore()
    {
        piecesLeft = 10;
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].enabled = true;
            pieces[i].color = pieces[i].color.withAlpha(0);
            pieces[i].DOFade(1, 0.5f);
        }
    }
}
