/*
 * Moves this object onto the main camera's position every LateUpdate, in edit mode as well as in
 * play mode.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[ExecuteAlways]
public class InfinteCameraBackground : MonoBehaviour
{
    private GameObject mainCamera;
    private void Awake()
    {
        mainCamera = Camera.main.gameObject;
    }

    public void LateUpdate()
    {
        transform.position = mainCamera.transform.position + new Vector3(0,0, 0);
    }
}
