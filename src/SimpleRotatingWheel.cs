/*
 * Spins the object about its local z axis by the distance it moved along one world axis each
 * frame, divided by radius, like a rolling wheel.
 */
using UnityEngine;

public class SimpleRotatingWheel : MonoBehaviour
{
    public float radius = 2.35f;
    public bool Horizontal = true;
    public bool flip = false;

    private Vector3 lastPosition;
    void Start()
    {
        lastPosition = transform.position;
    }

    private void UpdateRotation()
    {
        // Dividing by deltaTime here and multiplying by it again below gives the frame's
        // displacement.
        var dif = (Vector2)(transform.position - lastPosition) / Time.deltaTime;
        lastPosition = transform.position;

        if(flip)
        {
            dif *= -1;
        }

        float finalMul;
        if(!Horizontal)
        {
            // Spin direction is the opposite of the sign of the motion along the chosen axis; flip
            // reverses it.
            finalMul = dif.y < 0 ? 1 : -1;

            dif.x = 0;
        }
        else
        {
            finalMul = dif.x < 0 ? 1 : -1;

            dif.y = 0;
        }

        // Angle in degrees equals distance divided by radius. For example, a horizontal move of
        // 0.5 with radius 2.35 gives 0.2128 rad, about 12.19 degrees, applied as -12.19 when
        // moving right.
        float rotation = dif.magnitude * Time.deltaTime / (radius) * Mathf.Rad2Deg * finalMul;

        // A frame with zero deltaTime yields NaN, which is replaced by no rotation.
        if(float.IsNaN(rotation))
        {
            rotation = 0;
        }

        transform.Rotate(0, 0, rotation);
    }
    void LateUpdate()
    {
        UpdateRotation();
    }
}
