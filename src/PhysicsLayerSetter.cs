/*
 * Moves this GameObject to the layer whose name LayerMask.NameToLayer resolves.
 */
using UnityEngine;

public class PhysicsLayerSetter : MonoBehaviour
{
	public void SetLayer(string layer)
	{
		base.gameObject.layer = LayerMask.NameToLayer(layer);
	}
}
