/*
 * Pushes the assigned Rigidbody2D along the transform's normalized forward vector, as a continuous
 * force or an instant impulse.
 */
using UnityEngine;

public class Rigidbody2DController : MonoBehaviour
{
    public Rigidbody2D body;

    public void AddForce(float force)
    {
        body.AddForce(transform.forward.normalized * force, ForceMode2D.Force);
    }
    
    public void AddImpulse(float force)
    {
        body.AddForce(transform.forward.normalized * force, ForceMode2D.Impulse);
    }
}
