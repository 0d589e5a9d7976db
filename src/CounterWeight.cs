/*
 * Each LateUpdate, moves this object by the Reference's displacement since Start times scale; for
 * example, scale -1 mirrors the motion.
 */
using UnityEngine;

public class CounterWeight : MonoBehaviour
{
    public Transform Reference;
    public float scale = 1;

    Vector3 startPosition;
    Vector3 referenceStartPosition;
    void Start()
    {
        startPosition = transform.position;
        referenceStartPosition = Reference.position;
    }

    void LateUpdate()
    {
        transform.position = startPosition + (scale * (Reference.position - referenceStartPosition));
    }
}
