using UnityEngine;

namespace DV.Utils
{
    /// <summary>
    /// Hidden object kept across scene loads on which the prefab pools run their delayed claims.
    /// </summary>
    [DisallowMultipleComponent]
    public class PrefabPoolRunner : MonoBehaviour
    {
    }
}
