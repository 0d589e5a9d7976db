using UnityEngine;

namespace DV.Sets
{
    /// <summary>
    /// Asset holding the live GameObjects registered in it.
    /// </summary>
    [CreateAssetMenu(fileName = "New GameObject Set", menuName = "Runtime Set/GameObject Set")]
    public class GameObjectRuntimeSet : RuntimeSet<GameObject>
    {
    }
}
