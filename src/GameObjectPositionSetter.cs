/*
 * Moves this object to a transform's world position, ignoring null.
 */
using UnityEngine;

public class GameObjectPositionSetter : MonoBehaviour
{
    public void SetPosition(Transform t)
    {
        if (t != null)
        {
            transform.position = t.position;
        }
    }
}
