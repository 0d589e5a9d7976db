/*
 * Keeps a child item hidden until the owner dies or Drop is called. It then places the item one
 * unit above the owner, pushed sideways away from the harm, shows it and detaches it from its
 * parent.
 */
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemInteractable item;
    public bool dropOnDead = true;
    public float separationFromHarm;

    Dead2D deadState;


    void Awake()
    {
        if (dropOnDead)
        {
            // Looked up only when dropOnDead is set. If no Dead2D child exists, nothing
            // subscribes, and only Drop releases the item.
            deadState = GetComponentInChildren<Dead2D>();
        }
        item.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        if (dropOnDead && deadState != null)
        {
            deadState.onDead += OnDead;
        }
    }

    void OnDisable()
    {
        if (dropOnDead && deadState != null)
        {
            deadState.onDead -= OnDead;
        }
    }

    void OnDead(Harm2D harm)
    {
        DropFromHarm(harm);
    }

    void DropFromHarm(Harm2D harm)
    {
        Vector3 separation = Vector3.up * 1;
        if (harm != null)
        {
            // Example: owner at x=3 and harm at x=1 gives right. With separationFromHarm 2, the
            // item lands at the owner's position plus (2,1,0).
            Vector2 direction = transform.position.x > harm.transform.position.x ? Vector2.right : -Vector2.right;
            separation += (Vector3)direction * separationFromHarm;
        }
        item.transform.position = transform.position + separation;
        item.gameObject.SetActive(true);
        // Unparenting after positioning keeps the world position just set.
        item.gameObject.transform.parent = null;
    }

    public void Drop()
    {
        DropFromHarm(null);
    }
}
