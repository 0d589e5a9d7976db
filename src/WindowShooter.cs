using UnityEngine;

public class WindowShooter : MonoBehaviour
{
    public ProjectileShooter shooter;

    public float distance = 14;
    public float shootsSpeed = 14;

    float lastShootReference;

    /// <summary>
    /// float.MinValue marks "never shot", so the first Update fires at once.
    /// </summary>
    private void Awake()
    {
        lastShootReference = float.MinValue;
    }

    void Update()
    {
        if (lastShootReference == float.MinValue)
        {
            lastShootReference = transform.position.x;
            shooter.ShootRandomTransform();
        }
        else if (transform.position.x - lastShootReference > distance)
        {
            lastShootReference = transform.position.x;
            shooter.ShootRandomTransform();
        }
        else
        {
            // The reference falls behind at shootsSpeed, so shots also come with time when
            // standing still; at 14 and distance 14, about one per second at rest.
            lastShootReference -= shootsSpeed * Time.deltaTime;
        }
    }
}
