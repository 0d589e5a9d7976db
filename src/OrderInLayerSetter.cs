/// <summary>
/// An empty MonoBehaviour that also runs in edit mode, with no behaviour.
/// </summary>
[UnityEngine.ExecuteInEditMode]
public class OrderInLayerSetter : UnityEngine.MonoBehaviour
{
}
