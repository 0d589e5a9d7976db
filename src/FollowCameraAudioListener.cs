/*
 * Moves this audio listener each LateUpdate to the x and y of the first transform in a runtime
 * set, keeping its own z. It also publishes the listener and two distances as statics for other
 * code.
 */
using FMODUnity;
using DV.Sets;

using UnityEngine;

public class FollowCameraAudioListener : MonoBehaviour
{
    public TransformRuntimeSet Follow;
    [System.NonSerialized]
    public static StudioListener MainListener;
    [System.NonSerialized]
    public static float minDistance;
    [System.NonSerialized]
    public static float maxDistance;

    Transform lastCameraTransform;
    Camera lastCamera;
    private void Awake()
    {
        MainListener = GetComponent<StudioListener>();
    }
    private void LateUpdate()
    {
        Vector3 orginalPos = transform.position;
        Transform t = Follow.getOne();

        if (t == null)
        {
            return;
        }

        if (lastCameraTransform != t)
        {
            lastCameraTransform = t;
            lastCamera = t.GetComponent<Camera>();
        }

        transform.position = new Vector3(t.position.x, t.position.y, orginalPos.z);
        // Half the width visible at the camera's depth for a 16:9 view. For example, a z of -10
        // and a 60° field of view give about 10.26, and maxDistance adds 15 to that.
        minDistance = 2f * Mathf.Abs(t.position.z) * Mathf.Tan((lastCamera.fieldOfView * 0.5f) * Mathf.Deg2Rad) * (16f / 9f) / 2f;
        maxDistance = minDistance + 15;
    }
}
