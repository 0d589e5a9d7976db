/*
 * Applies an animation event's string parameter as the sprite's sorting layer name and its int
 * parameter as the sorting order.
 */
using UnityEngine;
using DV.Events;

public class SpriteRendererSortingListener : MonoBehaviour
{
    public AnimationGameEvent SortingEvent;
    private SpriteRenderer spriteRenderer;

    private void Awake()
    {
        // The renderer is cached in Awake, so it exists before Start registers the listener.
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        SortingEvent.AddListener(this, onSortingEvent);
    }

    public bool onSortingEvent(Context ctx, AnimationEvent e)
    {
        spriteRenderer.sortingLayerName = e.stringParameter;
        spriteRenderer.sortingOrder = e.intParameter;
        return false;
    }
}
