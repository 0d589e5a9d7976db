/*
 * Applies a set layer and active state to this object, to its descendants including inactive ones,
 * or to another object or a collider's object.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectValueSetter : MonoBehaviour
{
    [Layer]
    public int Layer;
    public bool Active = false;

    /// <summary>
    /// A static list reused by every instance; GetComponentsInChildren also returns this object's
    /// own transform, so it is set twice.
    /// </summary>
    static List<Transform> buffer = new List<Transform>();

    public void SetValuesSelf(bool includeChilds = false)
    {
        setActualValues(gameObject);

        if (!includeChilds)
        {
            return;
        }

        buffer.Clear();
        GetComponentsInChildren(true, buffer);
        for (int i = 0; i < buffer.Count; i++)
        {
            setActualValues(buffer[i].gameObject);
        }
    }

    public void SetValuesOther(GameObject go)
    {
        setActualValues(go);
    }

    public void SetValuesOther(Collider2D collider)
    {
        setActualValues(collider.gameObject);
    }


    /// <summary>
    /// Null objects are skipped.
    /// </summary>
    private void setActualValues(GameObject go)
    {
        if (go != null)
        {
            go.layer = Layer;
            go.SetActive(Active);
        }
    }
}
