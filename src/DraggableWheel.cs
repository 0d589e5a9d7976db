/*
 * Spins this transform about Z so it looks like a wheel rolling. The speed comes from rgbd2D's
 * velocity, or from the change in position per frame when there is no body. The update runs in
 * FixedUpdate or in Update, depending on isFixedUpdate. Only the horizontal or the vertical axis
 * is used, and speeds beyond Limit in each direction start their own particle system and the
 * shared sound.
 */
using System;
using UnityEngine;

public class DraggableWheel : MonoBehaviour
{

    public Rigidbody2D rgbd2D;
    public ParticleSystem leftDown;
    public ParticleSystem rightUp;

    /// <summary>
    /// Rolling radius in world units. A smaller radius spins faster for the same speed.
    /// </summary>
    public float radius = 2.35f;
    public FMODUnity.EventReference particlesSound;

    [Range(0, 10)]
    public float Limit = 3f;
    [Space]
    public bool flip;
    public bool isFixedUpdate;
    public bool Horizontal = true;
    /// <summary>
    /// Set in Start and used only when rgbd2D is null, to derive velocity from movement between
    /// calls.
    /// </summary>
    private Vector3 lastPosition;

    private FMODEventPlayer soundPlayer;

    void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
    }

    void Start()
    {
        lastPosition = transform.position;
    }

    void FixedUpdate()
    {
        if (isFixedUpdate)
        {
            UpdateRotation();
        }
    }

    void UpdateRotation()
    {
        Vector2 velocity = Vector2.zero;
        if (rgbd2D != null)
        {
            velocity = rgbd2D.velocity;
        }
        else
        {
            // The delta is divided by Time.deltaTime, which also gives the fixed step inside
            // FixedUpdate, so the result is in units per second.
            velocity = (transform.position - lastPosition) / Time.deltaTime;
            lastPosition = transform.position;
        }
        if (flip)
        {
            velocity *= -1;
        }
        int direction;
        if (Horizontal)
        {
            // Negative speed gives +1 (counterclockwise in Rotate), and positive speed gives -1,
            // so the wheel turns the way it travels.
            direction = velocity.x < 0 ? 1 : -1;
            // Clearing the other axis makes velocity.magnitude below equal the speed along the
            // chosen axis only.
            velocity.y = 0;
            if (rightUp != null)
            {
                // For example, with Limit 3, velocity.x of -4 starts rightUp. It stops once the
                // speed is back within -3.
                if (velocity.x < -Limit)
                {
                    if (!rightUp.isPlaying)
                    {
                        rightUp.Play();
                        soundPlayer.Play(particlesSound, transform);
                    }
                }
                else if (rightUp.isPlaying)
                {
                    rightUp.Stop();
                    // Both particle systems share one particlesSound, so stopping either one
                    // silences it even if the other is still playing.
                    soundPlayer.Stop(particlesSound);
                }
            }
            if (leftDown != null)
            {
                if (velocity.x > Limit)
                {
                    if (!leftDown.isPlaying)
                    {
                        leftDown.Play();
                        soundPlayer.Play(particlesSound, transform);
                    }
                }
                else if (leftDown.isPlaying)
                {
                    leftDown.Stop();
                    soundPlayer.Stop(particlesSound);
                }
            }
        }
        else
        {
            direction = velocity.y < 0 ? 1 : -1;
            velocity.x = 0;
            if (rightUp != null)
            {
                if (velocity.y < -Limit)
                {
                    if (!rightUp.isPlaying)
                    {
                        rightUp.Play();
                        soundPlayer.Play(particlesSound, transform);
                    }
                }
                else if (rightUp.isPlaying)
                {
                    rightUp.Stop();
                    soundPlayer.Stop(particlesSound);
                }
            }
            if (leftDown != null)
            {
                if (velocity.y > Limit)
                {
                    if (!leftDown.isPlaying)
                    {
                        leftDown.Play();
                        soundPlayer.Play(particlesSound, transform);
                    }
                }
                else if (leftDown.isPlaying)
                {
                    leftDown.Stop();
                    soundPlayer.Stop(particlesSound);
                }
            }
        }
        // Distance this frame divided by radius gives radians, converted to degrees. For example,
        // 2.35 units/s over 0.02 s on radius 2.35 is 0.02 rad, about 1.15°.
        float angle = ((velocity.magnitude * Time.deltaTime) / radius) * Mathf.Rad2Deg * direction;
        // A zero deltaTime with no movement makes 0/0 in the position-delta path, which gives NaN.
        if (float.IsNaN(angle))
        {
            angle = 0f;
        }
        transform.Rotate(0, 0, angle);
    }

    void Update()
    {
        if (!isFixedUpdate)
        {
            UpdateRotation();
        }
    }
}
