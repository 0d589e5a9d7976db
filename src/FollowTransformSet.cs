/*
 * In LateUpdate, copies the chosen axes of the first transform from a transform set, or else from
 * a GameObject set, with no offset. The object stays put when neither set yields one.
 */
using DV.Sets;

using UnityEngine;

public class FollowTransformSet : MonoBehaviour
{
    public TransformRuntimeSet Follow;
    public GameObjectRuntimeSet FollowGO;

    public bool FollowX;
    public bool FollowY;
    public bool FollowZ;



    private void Awake()
    {
    }

    void LateUpdate()
    {
        Vector3 pos = transform.position;

        Transform follow = null;
        // The transform set takes priority whenever it is assigned, even if it is empty.
        if (Follow != null)
        {
            follow = Follow.getOne();
        }
        else if (FollowGO != null)
        {
            GameObject g = FollowGO.getOne();
            if (g != null)
            {
                follow = g.transform;
            }
            else
            {
                return;
            }
        }


        if (follow == null)
        {
            return;
        }

        transform.position = new Vector3(
            FollowX ? follow.position.x : pos.x,
            FollowY ? follow.position.y : pos.y,
            FollowZ ? follow.position.z : pos.z);

    }
}
