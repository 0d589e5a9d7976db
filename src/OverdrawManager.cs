/*
 * On Awake, applies the build's ZTest mode. Disabled deactivates this object. Magenta and
 * Transparent give every active MeshRenderer on it and its children one shared global material, on
 * the first sorting layer.
 */
using DV.Utils;
using System.Collections.Generic;
using UnityEngine;

public class OverdrawManager : MonoBehaviour
{
	private List<MeshRenderer> childRenderers = new List<MeshRenderer>(10);

	protected void Awake()
	{
		switch (SingletonScriptableObject<BuildGameManager>.Instance.ZTest)
		{
		case BuildGameManager.ZTestMode.Disabled:
			base.gameObject.SetActive(value: false);
			break;
		case BuildGameManager.ZTestMode.Magenta:
			setRendererState(GlobalMaterials.Instance.ZWriteOnlyDebug);
			break;
		case BuildGameManager.ZTestMode.Transparent:
			setRendererState(GlobalMaterials.Instance.ZWriteOnly);
			break;
		}
	}

	private void setRendererState(Material material)
	{
		base.gameObject.GetComponentsInChildren(includeInactive: false, childRenderers);
		for (int i = 0; i < childRenderers.Count; i++)
		{
			childRenderers[i].sharedMaterial = material;
			childRenderers[i].sortingLayerID = SortingLayer.layers[0].id;
			// -32768 is the lowest value the 16-bit sorting order allows, so these renderers sort
			// before every other renderer on that layer.
			childRenderers[i].sortingOrder = -32768;
		}
	}
}
