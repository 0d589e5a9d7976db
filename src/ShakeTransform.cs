/*
 * Jitters this transform around the position it had when the component was enabled. Enabling it,
 * directly or through StartShake, stores that start position and plays the optional sound. Update
 * ramps intensity up along enterIntesity and then holds it at one. After EndShake it ramps along
 * exitIntesity and then disables itself, and OnDisable restores the start position and stops the
 * sound. The local flag selects local or world space for storing, moving and restoring alike.
 */
using UnityEngine;
using UnityEngine.Assertions;
using NaughtyAttributes;
using FMODUnity;
/// <summary>
/// Simply shakes the transform that the script is attached to.
/// </summary>
public class ShakeTransform : MonoBehaviour
{
    public float shakeSpeed = 1f;
    [Range(0f, 1f)] public float randomness = 0.5f;

    [Range(0f, 5f)] public float intensityX = 1.0f;
    [Range(0f, 5f)] public float intensityY = 1.0f;
    [Range(0f, 2f)] public float intensityMultiplier = 1.0f;

    public float enterTime = 1f;
    public float exitTime = 1f;

    public bool local;

    public AnimationCurve enterIntesity;      // An animiation curve to control the shake intensity change while entering the shake state 
    public AnimationCurve exitIntesity;      // An animiation curve to control the shake intensity change while Exiting the shake state 
    public EventReference shakeSound; 

    private Vector3 startPos;
    private float currentIntensity;

    private float shakeStartTime;
    private float shakeEndTime;

    private float displacement = 0;
    private bool ending;

    FMODEventPlayer soundPlayer;

    #region Methods

    void Awake()
    {
        // Random phase offset so several shakers do not move in step.
        displacement = Random.value * 1000;

        if (!shakeSound.IsNull)
        {
            soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
        }
    }

    public void StartShake()
    {
        // If the component was disabled, enabling it runs OnEnable, which records the start
        // position; if it was already enabled, only the timing restarts.
        enabled = true;
        ending = false;
        shakeStartTime = Time.time;
    }

    private System.Collections.IEnumerator ShakeForCoroutine(float time)
    {
        StartShake();
        yield return new WaitForSeconds(time);
        EndShake();
    }

    public void ShakeFor(float time)
    {
        // A coroutine cannot start on an inactive object, so the request is dropped instead.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ShakeForCoroutine(time));
        }
    }

    [ContextMenu("End Shake")]
    public void EndShake()
    {
        // Keeps a shake that is not running from being marked as ending.
        if (!enabled)
        {
            return;
        }

        ending = true;
        shakeEndTime = Time.time;
    }

    void OnEnable()
    {
        if(soundPlayer != null)
        {
            soundPlayer.Play(shakeSound,transform);
        }

        ending = false;
        shakeStartTime = Time.time;
        startPos = local ? transform.localPosition : transform.position;
    }

    void Start()
    {
    }

    void OnDisable()
    {
        if (soundPlayer != null)
        {
            soundPlayer.Stop(shakeSound);
        }

        if (local)
        {
            transform.localPosition = startPos;
        }
        else
        {
            transform.position = startPos;
        }
    }

    void Update()
    {
        float timePassed = Time.time - shakeStartTime;
        currentIntensity = 1;

        if (ending)
        {
            // Exit progress: with exitTime 1, half a second after EndShake the curve is evaluated
            // at 0.5; at 1 or more the component disables itself and Update stops.
            float percent = (Time.time - shakeEndTime) / (exitTime);

            if (percent < 1)
            {
                currentIntensity = exitIntesity.Evaluate(percent);
            }
            else
            {
                enabled = false;
                return;
            }
        }
        else if (timePassed < enterTime)
        {
            // We are Inside the Entering Duration
            float percent = timePassed / (enterTime);

            currentIntensity = enterIntesity.Evaluate(percent);
        }

        // Calculate Shake position
        float x = (Time.time + displacement) * shakeSpeed;
        // randomness blends Perlin noise with a sine/cosine circle: 0 gives a pure circular sway,
        // 1 pure noise. Perlin values fall roughly in 0..1, so noisy shakes lean toward positive
        // offsets.
        float y = randomness * Mathf.PerlinNoise(x, 1) + (1 - randomness) * Mathf.Sin(x);       
        float z = randomness * Mathf.PerlinNoise(1, x) + (1 - randomness) * Mathf.Cos(x);     


        // Apply Shake position
        Vector3 newPos = startPos + new Vector3(y * intensityX * currentIntensity * intensityMultiplier, z * intensityY * currentIntensity * intensityMultiplier);
        // The offset is recomputed from startPos each frame rather than accumulated, so the shake
        // never drifts.
        if (local)
        {
            transform.localPosition = newPos;
        }
        else
        {
            transform.position = newPos;
        }
    }

    #endregion Methods
}
