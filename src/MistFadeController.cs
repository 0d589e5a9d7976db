/*
 * Checks every 0.33 s, starting only after the first wait, until the main camera is within
 * minDistance of this sprite along z. It then fades the sprite to fully transparent over 1 s.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MistFadeController : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    public float minDistance = 12f;
    
    private IEnumerator Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        do
        {
            yield return new WaitForSeconds(.33f);
        } while (Mathf.Abs(transform.position.z - Camera.main.transform.position.z) >= minDistance);
        spriteRenderer.DOFade(0.0f, 1f);
    }
}
