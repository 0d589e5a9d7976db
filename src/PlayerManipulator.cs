/*
 * Acts on the one actor the runtime set returns: deactivates it, or passes the direction to its
 * ForceForward. It does nothing when the set returns null.
 */
using UnityEngine;

public class PlayerManipulator : MonoBehaviour
{
	public CharacterActorRuntimeSet players;

	public void DisableCurrentPlayer()
	{
		Lightbug.CharacterControllerPro.Core.CharacterActor one = players.getOne();
		if (one != null)
		{
			one.gameObject.SetActive(false);
		}
	}

	public void ForceForward(bool right)
	{
		Lightbug.CharacterControllerPro.Core.CharacterActor one = players.getOne();
		if (one != null)
		{
			one.ForceForward(right);
		}
	}
}
