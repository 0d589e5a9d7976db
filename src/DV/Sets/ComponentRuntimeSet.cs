using UnityEngine;

namespace DV.Sets
{
    /// <summary>
    /// Asset holding the live Components registered in it.
    /// </summary>
    [CreateAssetMenu(fileName = "New Component Set", menuName = "Runtime Set/Component Set")]
    public class ComponentRuntimeSet : RuntimeSet<Component>
    {
    }
}
