/*
 * On Awake, reads the build platform and switches the listed GameObjects on or off for it.
 * Windows, Linux and OSX share the PC lists, and any other platform changes nothing. The disable
 * list is applied before the enable list, so an object in both lists ends up active.
 */
using System.Collections.Generic;
using DV.Utils;
using UnityEngine;

public class PlatformDependantEnabling : MonoBehaviour
{
	[Header("PC")]
	public List<GameObject> DisableOnPC;

	public List<GameObject> EnableOnPC;

	[Header("Switch")]
	public List<GameObject> DisableOnSwitch;

	public List<GameObject> EnableOnSwitch;

	[Header("PlayStation")]
	public List<GameObject> DisableOnPlayStation;

	public List<GameObject> EnableOnPlayStation;

	private void Awake()
	{
		switch (SingletonScriptableObject<BuildGameManager>.Instance.Platform)
		{
		case BuildGameManager.PlatformTypes.Switch:
			SetEnabledTo(DisableOnSwitch, active: false);
			SetEnabledTo(EnableOnSwitch, active: true);
			break;
		case BuildGameManager.PlatformTypes.PlayStation:
			SetEnabledTo(DisableOnPlayStation, active: false);
			SetEnabledTo(EnableOnPlayStation, active: true);
			break;
		case BuildGameManager.PlatformTypes.Windows:
		case BuildGameManager.PlatformTypes.Linux:
		case BuildGameManager.PlatformTypes.OSX:
			SetEnabledTo(DisableOnPC, active: false);
			SetEnabledTo(EnableOnPC, active: true);
			break;
		}
	}

	private void SetEnabledTo(List<GameObject> gameObjects, bool active)
	{
		// A null list throws here, so an unused platform's lists must still exist, even if they
		// are empty.
		for (int i = 0; i < gameObjects.Count; i++)
		{
			gameObjects[i].SetActive(active);
		}
	}
}
