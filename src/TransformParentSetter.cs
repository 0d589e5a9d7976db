/*
 * Reparents this object to parent at the lifecycle moment chosen in the inspector, optionally
 * zeroing its local position.
 */
using UnityEngine;

public class TransformParentSetter : MonoBehaviour
{
    /// <summary>
    /// Script means that no callback reparents, so setParent must be called from elsewhere.
    /// </summary>
    public enum Moment{ Awake,Start,OnEnable,Script}
    public Transform parent;
    public Moment moment;
    public bool resetLocalPosition;

    void Awake()
    {
        if (moment == Moment.Awake)
        {
            setParent();
        }
    }
    void Start()
    {
        if (moment == Moment.Start)
        {
            setParent();
        }
    }

    private void OnEnable()
    {
        if (moment == Moment.OnEnable)
        {
            setParent();
        }
    }

    public void setParent()
    {
        // Assigning parent keeps the world position, so resetLocalPosition then moves the object
        // onto the new parent's origin.
        transform.parent = parent;
        if (resetLocalPosition)
        {
            transform.localPosition = Vector3.zero;
        }
    }

    public void setParent(Transform t)
    {
        transform.parent = t;
        if (resetLocalPosition)
        {
            transform.localPosition = Vector3.zero;
        }

    }

}
