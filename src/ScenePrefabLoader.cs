/*
 * On Awake, instantiates every listed prefab as a child of this object, as a child of its parent,
 * or at the scene root, as SetAs selects.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenePrefabLoader : MonoBehaviour
{
    public enum Hierarchy
    {
        None,
        Sibling,
        Child
    }

    public Hierarchy SetAs = Hierarchy.Sibling;
    public List<GameObject> prefabs;

    private void Awake()
    {
        if (prefabs != null)
        {
            for (int i = 0; i < prefabs.Count; i++)
            {
                switch (SetAs)
                {
                    case Hierarchy.Child:
                        Instantiate(prefabs[i], transform);
                        break;
                    case Hierarchy.Sibling:
                        // When this object has no parent, the siblings are created at the scene
                        // root.
                        Instantiate(prefabs[i], transform.parent);
                        break;

                    case Hierarchy.None:
                        Instantiate(prefabs[i]);
                        break;
                }
            }
        }
    }
}
