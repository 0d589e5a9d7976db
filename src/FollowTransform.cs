/*
 * Keeps this object at the offset from Follow that it had in Awake, on the chosen axes only. For
 * example, with Follow at x 5 and this object at x 3, it stays 2 units behind, so Follow moving to
 * 10 puts it at 8.
 */
using DV.Sets;

using UnityEngine;

public class FollowTransform : MonoBehaviour
{
    public Transform Follow;
    public bool FollowX;
    public bool FollowY;
    public bool FollowZ;

    private float offsetX;
    private float offsetY;
    private float offsetZ;

    private void Awake()
    {
        offsetX = Follow.position.x - transform.position.x;
        offsetY = Follow.position.y - transform.position.y;
        offsetZ = Follow.position.z - transform.position.z;
    }

    void Update()
    {
        Vector3 pos = transform.position;

        transform.position = new Vector3(FollowX ? Follow.transform.position.x - offsetX : pos.x, FollowY ? Follow.transform.position.y - offsetY : pos.y, FollowZ ? Follow.transform.position.z - offsetZ : pos.z);
        
    }
}
