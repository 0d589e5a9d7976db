/*
 * Each physics step pushes the rigidbody along x by the active global wind's force at its
 * position, scaled by WindInfluence. For example, a force of 4 with an influence of 0.5 adds 2 to
 * the right.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class WindRigidbodyIncluencer : MonoBehaviour
{
    public float WindInfluence = 1;

    Rigidbody2D body;

    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        Wind wind = Wind.Instance;

        if (wind != null && wind.active)
        {
            body.AddForce(wind.getWindForce(transform.position.x) * Vector2.right * WindInfluence);
        }
    }
}
