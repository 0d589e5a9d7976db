using UnityEngine;

namespace DV.Sets
{
    /// <summary>
    /// Asset holding the live Transforms registered in it.
    /// </summary>
    [CreateAssetMenu(fileName = "New Transform Set", menuName = "Runtime Set/Transform Set")]
    public class TransformRuntimeSet : RuntimeSet<Transform>
    {
    }
}
