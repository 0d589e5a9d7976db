/*
 * Every ChangeEvery real-time seconds, gives a UI image a random z rotation and a random sprite
 * from the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CanvasImageRotator : MonoBehaviour
{
    public RectTransform ImageRect;
    public Image Image;

    public List<Sprite> sprites;

    public float ChangeEvery = 0.2f;

    void OnEnable()
    {
        StartCoroutine(ChangeCoroutine());
    }

    public IEnumerator ChangeCoroutine()
    {
        // The wait is built once, so a change to ChangeEvery only takes effect when the coroutine
        // is restarted. Real time keeps it running when the time scale is zero.
        var wait = new WaitForSecondsRealtime(ChangeEvery);
        // The loop ends once the component is disabled, and OnEnable starts it again.
        while (enabled)
        {
            yield return wait;
            Change();
        }
    }

    void Change()
    {
        var rotation = ImageRect.rotation.eulerAngles;
        rotation.z = Random.value * 360;
        ImageRect.rotation = Quaternion.Euler(rotation);

        Image.sprite = sprites[Random.Range(0, sprites.Count)];
    }
}
